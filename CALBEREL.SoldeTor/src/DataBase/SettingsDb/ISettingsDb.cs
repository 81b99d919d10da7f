namespace CALBEREL.SoldeTor.DataBase.SettingsDb
{
    /// <summary>
    /// Typed key–value settings store. Reads never throw and fall back to the given default. Writes
    /// replace any earlier value for the same key and report no failure. A value that cannot be
    /// read back as the requested type also yields the default.
    /// </summary>
    public interface ISettingsDb : IDataBase
    {
        /// <summary>
        ///     Gets the value.
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="key">The key.</param>
        /// <returns>
        ///     The <see cref="T" />. Value or defaultvalue
        /// </returns>
        T GetValue<T>(T defaultValue, string key);

        /// <summary>
        ///     Gets the value.
        /// </summary>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="key">The key.</param>
        /// <returns>
        ///     The <see cref="string" />. Value or defaultvalue
        /// </returns>
        string GetValue(string defaultValue, string key);

        /// <summary>
        ///     Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        void SetValue(string value, string key);


        /// <summary>
        /// Set the value
        /// </summary>
        /// <typeparam name="T">Generic</typeparam>
        /// <param name="valueNew"> the new value </param>
        /// <param name="key"> EntryKey</param>
        void SetValue<T>(T valueNew, string key);
    }
}
