/*
 * Checks the app settings layer over an in-memory store registered as ISettings. Before
 * SetDefaultValues nothing counts as initialized; afterwards the defaults read back. Changed
 * values, whether parsed from text or given typed, replace them, and a key that is not a known
 * setting is not stored by ChangeSetting.
 */
using System;
using System.Collections.Generic;
using Cirrious.CrossCore;
using Ixnovik.Core.Shared;
using Mirevo.MvxPlugins.Settings.Interfaces;
using Xunit;

namespace Ixnovik.Tests.DataModel
{
    [Collection("Database")]
    public class SettingsTests
    {
        /// <summary>The settings store the app's host hands in, kept in memory.</summary>
        class MemorySettings : ISettings
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();
            /// <summary>
            /// GetValue casts the stored object to T, so reading a key as a different type than was
            /// written throws InvalidCastException.
            /// </summary>
            public T GetValue<T>(string key, T defaultValue) => values.TryGetValue(key, out var v) ? (T)v : defaultValue;
            public void AddOrUpdateValue<T>(string key, T value) => values[key] = value;
            public bool Contains(string key) => values.ContainsKey(key);
            public void ClearAllValues() => values.Clear();
        }

        [Fact]
        public void The_defaults_are_set_once_and_a_changed_setting_reads_back()
        {
            Mvx.RegisterSingleton<ISettings>(new MemorySettings());
            Assert.False(IxnovikSettings.IsInitialized);

            IxnovikSettings.SetDefaultValues();
            Assert.True(IxnovikSettings.IsInitialized);
            Assert.Equal((100, 2000), (IxnovikInfo.AppointmentAutoStartDistance, IxnovikInfo.AppointmentAutoStopDistance));
            Assert.Equal(100, IxnovikInfo.GetSetting<int>("quit_office_distance"));
            Assert.Equal(TimeSpan.FromMinutes(15), IxnovikInfo.GetKeepAlivePeriod());

            // keepalive_default_period is in minutes: "20" reads back as a twenty-minute
            // keep-alive period.
            IxnovikSettings.ParseAndChangeSetting("keepalive_default_period", "20");
            IxnovikSettings.ChangeSetting("appointment_auto_stop_distance", 1500);
            IxnovikSettings.ChangeSetting("not_a_setting", 3);
            Assert.Equal(TimeSpan.FromMinutes(20), IxnovikInfo.GetKeepAlivePeriod());
            Assert.Equal(1500, IxnovikInfo.AppointmentAutoStopDistance);
            Assert.False(IxnovikInfo.ContainsSetting("not_a_setting"));
        }
    }
}
