/*
 * Loads this plugin through MvvmCross: the shared Instance resolves the plugin manager and asks it
 * to load the platform-specific adaptation.
 */
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;

namespace Cyroto.MvxPlugins.Location
{
    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            var manager = Mvx.Resolve<IMvxPluginManager>();
            manager.EnsurePlatformAdaptionLoaded<PluginLoader>();
        }
    }
}
