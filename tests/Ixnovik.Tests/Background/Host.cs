using System.Collections.Generic;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Localization;
using Cirrious.MvvmCross.Plugins.JsonLocalisation;
using Ixnovik.Core.Shared;
using Mirevo.MvxPlugins.Settings.Interfaces;

namespace Ixnovik.Tests.Background
{
    /// <summary>
    /// What the app's host hands in before sync and gamification run: settings kept in memory, the
    /// texts the bundle loader shows, and a signed-in user on this device with a clean session.
    /// </summary>
    static class Host
    {
        public const string DeviceId = "dev-1";

        class MemorySettings : ISettings
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();
            public T GetValue<T>(string key, T defaultValue) => values.TryGetValue(key, out var v) ? (T)v : defaultValue;
            public void AddOrUpdateValue<T>(string key, T value) => values[key] = value;
            public bool Contains(string key) => values.ContainsKey(key);
            public void ClearAllValues() => values.Clear();
        }

        public static void SignIn(int accountId, int userId)
        {
            Mvx.RegisterSingleton<ISettings>(new MemorySettings());
            IxnovikInfo.DeviceId = DeviceId;
            IxnovikInfo.SetSetting("account_id", accountId.ToString());
            IxnovikInfo.SetSetting("user_id", userId.ToString());
            IxnovikInfo.SetSetting("session_is_clean", true);

            var texts = new MvxDictionaryTextProvider();
            texts.AddOrReplace("Ixnovik", "strings", "culture_info_name", "en-US");
            Mvx.RegisterSingleton<IMvxTextProvider>(texts);
        }
    }
}
