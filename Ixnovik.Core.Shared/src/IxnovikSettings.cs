/*
 * Keeps a registry of settings items, each tied to one key in the settings store through
 * IxnovikInfo. The list is built lazily on first access. SetDefaultValues writes each item's
 * default and then raises the initialized flag. ParseAndChangeSetting and ChangeSetting find an
 * item by key and write through it; unknown keys are skipped with a warning. Each item class
 * converts the incoming value to its own type before storing it.
 */
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using System.Linq;

namespace Ixnovik.Core.Shared
{
    /// <summary>
    /// Registry of settings that may be changed by key; keys not in the list are rejected with a
    /// warning.
    /// </summary>
    public class IxnovikSettings
    {
        /// <summary>
        /// Reads false until SetDefaultValues has run, because a missing key yields default(bool);
        /// the private setter leaves SetDefaultValues as the only writer in this class.
        /// </summary>
        public static bool IsInitialized {
            get {
                return IxnovikInfo.GetSetting<bool>("using_ixnovik_settings");
            }
            private set
            {
                IxnovikInfo.SetSetting<bool>("using_ixnovik_settings", value);
            }
        }
        /// <summary>
        /// A stored flag that reads false when never written; this class only exposes it and never
        /// changes it itself.
        /// </summary>
        public static bool DidReceiveRemoteSettings {
            get {
                return IxnovikInfo.GetSetting<bool>("settings_received_from_server");
            }
            set {
                IxnovikInfo.SetSetting<bool>("settings_received_from_server", value);
            }
        }
        /// <summary>
        /// This list instance is also the lock object for the lazy build, so it must never be
        /// reassigned.
        /// </summary>
        static List<IIxnovikSettingsItem> _settingsOptions = new List<IIxnovikSettingsItem>();
        static List<IIxnovikSettingsItem> SettingsOptions {
            get {
                // Lazily fills the list under a lock so concurrent first reads do not add the
                // entries twice.
                lock (_settingsOptions)
                {
                    // An empty list means "not built yet", so the build runs only while the list
                    // is still empty.
                    if (_settingsOptions.Count == 0)
                    {
                        BuildSettingsOptionsList();
                    }
                }
                return _settingsOptions;
            }
        }
        /// <summary>
        /// Must run only from SettingsOptions while the list is empty; each key is added once, so
        /// lookups by key find a single item.
        /// </summary>
        private static void BuildSettingsOptionsList()
        {
            // The keep-alive defaults here must match the fallbacks used in
            // IxnovikInfo.GetKeepAlivePeriod (15, 5, 120 minutes).
            _settingsOptions.Add(new IxnovikIntegerSetting("appointment_auto_start_distance", Constants.Geolocation.APPOINTMENT_AUTO_START_DISTANCE_DEFAULT_VALUE));
            _settingsOptions.Add(new IxnovikIntegerSetting("appointment_auto_stop_distance", Constants.Geolocation.APPOINTMENT_AUTO_STOP_DISTANCE_DEFAULT_VALUE));
            _settingsOptions.Add(new IxnovikIntegerSetting("enter_office_distance", Constants.Geolocation.ENTER_OFFICE_DISTANCE_DEFAULT_VALUE));
            _settingsOptions.Add(new IxnovikIntegerSetting("quit_office_distance", Constants.Geolocation.QUIT_OFFICE_DISTANCE_DEFAULT_VALUE));
            _settingsOptions.Add(new IxnovikIntegerSetting("keepalive_default_period", Constants.KeepAlive.DEFAULT_PERIOD_DEFAULT_VALUE));
            _settingsOptions.Add(new IxnovikIntegerSetting("keepalive_short_period", Constants.KeepAlive.SHORT_PERIOD_DEFAULT_VALUE));
            _settingsOptions.Add(new IxnovikIntegerSetting("keepalive_long_period", Constants.KeepAlive.LONG_PERIOD_DEFAULT_VALUE));
        }
        /// <summary>
        /// Overwrites every listed setting with its default, including values received earlier,
        /// then marks the store as initialized.
        /// </summary>
        public static void SetDefaultValues()
        {
            foreach (var option in SettingsOptions)
            {
                option.SetDefault();
            }
            IsInitialized = true;
        }
        public static void ParseAndChangeSetting(string key, string value)
        {
            // Keys are compared with string ==, which is exact and case-sensitive, so
            // "Keepalive_long_period" would be rejected.
            var option = SettingsOptions.FirstOrDefault(x => x.Key == key);
            if (option == null)
            {
                // Rejection only logs a warning and returns; the method is void, so callers cannot
                // tell that nothing was stored.
                Cirrious.CrossCore.Mvx.Warning("Tried to change a disallowed on inexistent setting: " + key);
                return;
            }
            // The value is parsed by the item's type, so a malformed value throws from here.
            option.ParseAndSetValue(value);
        }
        public static void ChangeSetting(string key, object value)
        {
            var option = SettingsOptions.FirstOrDefault(x => x.Key == key);
            if (option == null)
            {
                Cirrious.CrossCore.Mvx.Warning("Tried to change a disallowed on inexistent setting: " + key);
                return;
            }
            // The value must already have the item's exact type, because the item casts it
            // directly.
            option.SetValue(value);
        }
    }
    /// <summary>
    /// Wraps one int setting. GetValue returns 0 for a key that was never written, not
    /// DefaultValue, until SetDefault has stored the default.
    /// </summary>
    class IxnovikIntegerSetting : IIxnovikSettingsItem
    {
        string _key;
        int DefaultValue;
        public string Key
        {
            get
            {
                return _key;
            }
        }
        public IxnovikIntegerSetting(string key, int defaultValue)
        {
            _key = key;
            DefaultValue = defaultValue;
        }
        public object GetValue()
        {
            return IxnovikInfo.GetSetting<int>(Key);
        }
        public void SetValue(object value)
        {
            // Unboxing needs a boxed int; passing a long, a double or a string such as "5" throws
            // InvalidCastException.
            IxnovikInfo.SetSetting<int>(Key, (int)value);
        }
        public void ParseAndSetValue(string value)
        {
            // int.Parse throws on non-numeric input; the stored value is left unchanged.
            IxnovikInfo.SetSetting<int>(Key, int.Parse(value));
        }
        public void SetDefault()
        {
            // Overwrites any existing value, so a value received earlier is lost when
            // SetDefaultValues runs.
            IxnovikInfo.SetSetting(Key, DefaultValue);
        }
    }
    /// <summary>
    /// String counterpart of the integer item: an unwritten key reads as null, and ParseAndSetValue
    /// stores the text unchanged without validating it.
    /// </summary>
    class IxnovikStringSetting : IIxnovikSettingsItem
    {
        string _key;
        string DefaultValue;
        public string Key
        {
            get
            {
                return _key;
            }
        }
        public IxnovikStringSetting(string key, string defaultValue)
        {
            _key = key;
            DefaultValue = defaultValue;
        }
        public object GetValue()
        {
            return IxnovikInfo.GetSetting<string>(Key);
        }
        public void SetValue(object value)
        {
            IxnovikInfo.SetSetting<string>(Key, (string)value);
        }
        public void ParseAndSetValue(string value)
        {
            IxnovikInfo.SetSetting<string>(Key, value);
        }
        public void SetDefault()
        {
            IxnovikInfo.SetSetting<string>(Key, DefaultValue);
        }
    }
    /// <summary>
    /// Boolean counterpart of the integer item; an unwritten key reads as false rather than
    /// DefaultValue.
    /// </summary>
    class IxnovikBooleanSetting : IIxnovikSettingsItem
    {
        string _key;
        bool DefaultValue;
        public string Key
        {
            get
            {
                return _key;
            }
        }
        public IxnovikBooleanSetting(string key, bool defaultValue)
        {
            _key = key;
            DefaultValue = defaultValue;
        }
        public object GetValue()
        {
            return IxnovikInfo.GetSetting<bool>(Key);
        }
        public void SetValue(object value)
        {
            IxnovikInfo.SetSetting<bool>(Key, (bool)value);
        }
        public void ParseAndSetValue(string value)
        {
            // bool.Parse accepts "true" or "false" in any letter case, with surrounding
            // whitespace; "1" or "yes" throws FormatException and nothing is stored.
            IxnovikInfo.SetSetting<bool>(Key, bool.Parse(value));
        }
        public void SetDefault()
        {
            IxnovikInfo.SetSetting<bool>(Key, DefaultValue);
        }
    }
}
