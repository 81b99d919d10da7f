/*
 * SQLite row pairing a unique key with its stored string value.
 */
namespace CALBEREL.SoldeTor.DataBase.Settings.Tables
{
    using SQLite;

    public class Setting
    {
        #region Public Properties

        [PrimaryKey]
        public string SettingKey { get; set; }

        public string SettingValue { get; set; }

        #endregion
    }
}
