/*
 * Points the Android data directory at a temporary folder, saves values of several types through
 * the settings plugin, then loads the plugin again as a new instance and reads them back. The
 * finally block restores the data directory and any settings instance registered before, so later
 * tests in the shared container see what they saw, and deletes the folder.
 */
using System;
using System.IO;
using Android.Content;
using Cirrious.CrossCore;
using Mirevo.MvxPlugins.Settings.Interfaces;
using Xunit;

namespace Ixnovik.Tests.Plugins
{
    [Collection("Database")]
    public class SettingsPluginTests
    {
        [Fact]
        public void Settings_keep_their_values_across_a_new_instance()
        {
            var folder = Path.Combine(Path.GetTempPath(), "ixnovik-settings-" + Guid.NewGuid().ToString("N"));
            var previous = Context.DataDirectory;
            ISettings previousSettings;
            // Saved because the loads below register a new ISettings in its place.
            Mvx.TryResolve(out previousSettings);
            Context.DataDirectory = folder;
            try
            {
                var settings = PluginTests.Load<Mirevo.MvxPlugins.Settings.PluginLoader, ISettings>();
                settings.AddOrUpdateValue("user_id", 42);
                settings.AddOrUpdateValue("username", "ana");
                settings.AddOrUpdateValue("latitude", -22.905);
                settings.AddOrUpdateValue("initial_sync_complete", true);
                // A null value must leave the key absent, as the Contains check below expects.
                settings.AddOrUpdateValue<string>("apikey", null);

                // As a new process: the preferences are read again from the app's data folder.
                Context.DataDirectory = folder;
                var again = PluginTests.Load<Mirevo.MvxPlugins.Settings.PluginLoader, ISettings>();
                Assert.NotSame(settings, again);
                Assert.Equal(42, again.GetValue("user_id", 0));
                Assert.Equal("ana", again.GetValue<string>("username", null));
                Assert.Equal(-22.905, again.GetValue("latitude", 0.0));
                Assert.True(again.GetValue("initial_sync_complete", false));
                Assert.False(again.Contains("apikey"));
                // A key never stored gives back the default passed in.
                Assert.Equal("none", again.GetValue("account_id", "none"));

                again.ClearAllValues();
                // ClearAllValues removes stored keys, not only those added in this test.
                Assert.False(again.Contains("user_id"));
            }
            finally
            {
                Context.DataDirectory = previous;
                // Re-registered only when one existed before; otherwise the test's instance stays
                // in the container.
                if (previousSettings != null)
                    Mvx.RegisterSingleton(previousSettings);
                Directory.Delete(folder, true);
            }
        }
    }
}
