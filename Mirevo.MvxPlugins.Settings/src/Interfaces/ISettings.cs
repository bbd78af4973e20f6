namespace Mirevo.MvxPlugins.Settings.Interfaces
{
    /// <summary>
    /// The app's key/value settings store; the platform plugin keeps the values across runs.
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// The value stored under key, or defaultValue when the key has never been set.
        /// </summary>
        T GetValue<T>(string key, T defaultValue);

        void AddOrUpdateValue<T>(string key, T value);

        bool Contains(string key);

        void ClearAllValues();
    }
}
