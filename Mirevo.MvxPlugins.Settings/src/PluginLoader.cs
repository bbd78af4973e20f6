using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;

namespace Mirevo.MvxPlugins.Settings
{
    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            var manager = Mvx.Resolve<IMvxPluginManager>();
            // Loads the platform-specific settings store keyed on this loader type.
            manager.EnsurePlatformAdaptionLoaded<PluginLoader>();
        }
    }
}
