/*
 * Loads this plugin's platform-specific adaptation through MvvmCross, using a shared singleton
 * instance of the loader.
 */
using Cirrious.CrossCore.Plugins;

namespace Cyroto.MvxPlugins.UI
{
    public class PluginLoader : IMvxPluginLoader
    {
        public void EnsureLoaded()
        {
            // Resolution goes through the Mvx IoC container, so it must already be set up.
            var plugins = Cirrious.CrossCore.Mvx.Resolve<IMvxPluginManager>();
            plugins.EnsurePlatformAdaptionLoaded<PluginLoader>();
        }

        public static readonly PluginLoader Instance = new PluginLoader();
    }
}
