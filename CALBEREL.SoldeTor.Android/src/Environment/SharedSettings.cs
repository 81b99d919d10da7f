/*
 * Persists bool, float, int and string values in a private Android SharedPreferences file,
 * prefixing each key with "SharedSettings." to keep them apart from other entries there. GetValue
 * returns the stored value, or default(T) when the key is missing, and throws for any other type.
 * SetValue logs instead of throwing, even for unsupported types, and commits the editor in its
 * finally block. Both methods open the preferences on each call and dispose them at the end.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Logging;

namespace CALBEREL.SoldeTor.Android.Environment
{
    public class SharedSettings : ISharedSettings
    {
        /// <summary>
        /// Example: GetValue&lt;int&gt;("Volume") reads the entry SharedSettings.Volume and returns
        /// 0 if it is absent; for string the missing case gives null.
        /// </summary>
        public T GetValue<T>(string key)
        {
            // Nicht alle Datentypen sind möglich bzw. es wurden bisher nur ein paar implementiert ...
            if (typeof(T).Equals(typeof(bool)) || typeof(T).Equals(typeof(float)) ||
                typeof(T).Equals(typeof(int)) || typeof(T).Equals(typeof(string)))
            {
                ISharedPreferences sharedPreferences = null;
                try
                {
                    if ((sharedPreferences = Application.Context.GetSharedPreferences("SharedPreferences", FileCreationMode.Private)) != null)
                    {
                        // Der angegeben Key in den Application-Einstellungen ist lokal zu dieser DLL/Klasse sonst
                        // besteht die Gefahr, dass ein mit einem anderen Wert überschrieben wird ...
                        key = $"SharedSettings.{key}";

                        // If the stored entry's type differs from T, Android's typed getters throw
                        // ClassCastException, which this method does not catch.
                        if (sharedPreferences.Contains(key))
                        {
                            if (typeof(T).Equals(typeof(bool)))
                            {
                                // The cast through object unboxes to T; it is valid because T was
                                // checked to be exactly this type.
                                return (T)(object)sharedPreferences.GetBoolean(key, false);
                            }
                            else if (typeof(T).Equals(typeof(float)))
                            {
                                return (T)(object)sharedPreferences.GetFloat(key, default(float));
                            }
                            else if (typeof(T).Equals(typeof(int)))
                            {
                                return (T)(object)sharedPreferences.GetInt(key, default(int));
                            }
                            else
                            {
                                return (T)(object)sharedPreferences.GetString(key, null);
                            }
                        }
                    }
                }
                finally
                {
                    try
                    {
                        if (sharedPreferences != null)
                        {
                            // Errors while disposing are swallowed, so they cannot replace the
                            // returned value or an exception from the try block.
                            sharedPreferences.Dispose();
                        }
                    }
                    catch { }
                }
            }
            else
            {
                // Thrown for an unsupported T before any preferences are opened.
                throw new Exception("Type parameter is unsupported.");
            }

            return default(T);
        }

        /// <summary>
        /// Accepts the same four types as GetValue but checks the runtime value, so a null of any
        /// type, including a null string, counts as unsupported and is only logged.
        /// </summary>
        public void SetValue<T>(string key, T value)
        {
            ISharedPreferencesEditor sharedPreferenceEditor = null;
            ISharedPreferences sharedPreferences = null;
            try
            {
                if (!(value is bool || value is float || value is int || value is string))
                {
                    throw new ArgumentException("Parameter is of unsupported type.", nameof(value));
                }

                if ((sharedPreferences = Application.Context.GetSharedPreferences("SharedPreferences", FileCreationMode.Private)) != null)
                {
                    // The editor gathers the change until Commit in the finally block writes it
                    // synchronously.
                    if ((sharedPreferenceEditor = sharedPreferences.Edit()) != null)
                    {
                        // Der angegeben Key in den Application-Einstellungen ist lokal zu dieser DLL/Klasse sonst
                        // besteht die Gefahr, dass ein mit einem anderen Wert überschrieben wird ...
                        key = $"SharedSettings.{key}";

                        if (value is bool)
                        {
                            sharedPreferenceEditor.PutBoolean(key, Convert.ToBoolean(value));
                        }
                        else if (value is float)
                        {
                            // Converting to double and casting back to float keeps the original
                            // float value.
                            sharedPreferenceEditor.PutFloat(key, (float)Convert.ToDouble(value));
                        }
                        else if (value is int)
                        {
                            sharedPreferenceEditor.PutInt(key, Convert.ToInt32(value));
                        }
                        else if (value is String)
                        {
                            sharedPreferenceEditor.PutString(key, Convert.ToString(value));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Depending on where the failure happened, the logged key may already carry the
                // prefix.
                LogUncategorized.Instance.Write(() => $"SharedSettings.SetValue: failed to update shared preferences. value = [{value}], key = [{key}]", exception);
            }
            finally
            {
                try
                {
                    if (sharedPreferenceEditor != null)
                    {
                        // Commit runs even after an error in the try block, so a value already put
                        // on the editor is still written.
                        sharedPreferenceEditor.Commit();
                    }
                }
                catch (Exception exception)
                {
                    LogUncategorized.Instance.Write(() => $"SharedSettings.SetValue: failed to commit shared preferences. value = [{value}], key = [{key}]", exception);
                }

                try
                {
                    if (sharedPreferenceEditor != null)
                    {
                        // Each disposal has its own try, so a failure in one still lets the other
                        // run.
                        sharedPreferenceEditor.Dispose();
                    }
                }
                catch { }

                try
                {
                    if (sharedPreferences != null)
                    {
                        sharedPreferences.Dispose();
                    }
                }
                catch { }
            }
        }
    }
}
