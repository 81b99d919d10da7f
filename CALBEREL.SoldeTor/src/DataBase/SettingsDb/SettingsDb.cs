/*
 * Persists application settings as key/value strings in a SQLite file under the local
 * application-data folder, exposed through one shared instance. Reads funnel through GetValueStr
 * and writes through the string SetValue, so typed values round-trip as text: ISerializable types
 * as JSON, others via ToString and Convert.ChangeType. Errors are caught and swallowed, so reads
 * fall back to the caller's default.
 */
namespace CALBEREL.SoldeTor.DataBase.SettingsDb
{
    using System;
    using System.IO;
    using System.Linq;

    using CALBEREL.SoldeTor.DataBase.Settings.Tables;

    using Newtonsoft.Json;

    using SQLite;

    public class SettingsDb : DataBase, ISettingsDb
    {
        #region Fields

        private static readonly ISettingsDb instance;

        #endregion

        #region Constructors and Destructors

        static SettingsDb()
        {
            // Runs once, before the class is first used, so every caller shares this one database
            // path.
            instance = new SettingsDb(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Settings.db"));
        }

        private SettingsDb(string path)
            : base(path)
        {
            try
            {
                // An empty column list means the table does not exist yet; any error here is
                // swallowed and the table stays uncreated.
                var columnCount = this.Connection.GetTableInfo(nameof(Setting)).Count;
                if (columnCount.Equals(0))
                {
                    this.Connection.CreateTable<Setting>();
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Public Properties

        public static ISettingsDb Instance => instance;

        #endregion

        #region Public Methods and Operators

        public T GetValue<T>(T defaultValue, string key)
        {
            try
            {
                // Passing an empty default makes a missing key and an empty stored value both
                // return defaultValue.
                string strValue = this.GetValueStr(string.Empty, key);
                if (string.IsNullOrEmpty(strValue))
                {
                    return defaultValue;
                }

                // For example, stored "42" with T int converts to 42; a failed conversion lands in
                // the catch and returns defaultValue.
                if (defaultValue is string || typeof(System.Runtime.Serialization.ISerializable).IsAssignableFrom(typeof(T)) == false)
                {
                    return (T)Convert.ChangeType(strValue, typeof(T));
                }

                return JsonConvert.DeserializeObject<T>(strValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public string GetValue(string defaultValue, string key)
        {
            return this.GetValueStr(defaultValue, key);
        }

        public void SetValue(string value, string key)
        {
            try
            {
                var setting = new Setting { SettingKey = key, SettingValue = value };
                // SettingKey is the primary key, so writing an existing key overwrites its row.
                this.Connection.InsertOrReplace(setting);
            }
            catch (Exception)
            {
            }
        }

        public void SetValue<T>(T valueNew, string key)
        {
            var str = valueNew as string;

            if (str == null)
            {
                // A null valueNew leaves str null.
                str = typeof(System.Runtime.Serialization.ISerializable).IsAssignableFrom(typeof(T)) ? JsonConvert.SerializeObject(valueNew) : valueNew?.ToString();
            }

            try
            {
                SetValue(str, key);
            }
            catch
            {
            }
        }

        #endregion

        #region Methods

        private string GetValueStr(string defaultValue, string key)
        {
            try
            {
                // A missing row, or a row whose value is null, returns defaultValue.
                return (from s in this.Connection.Table<Setting>().Where(s => s.SettingKey.Equals(key)) select s.SettingValue).FirstOrDefault() ?? defaultValue;
            }
            catch (Exception)
            {
            }

            return defaultValue;
        }

        #endregion
    }
}
