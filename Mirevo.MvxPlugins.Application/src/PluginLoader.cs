/*
 * Exposes one shared loader whose EnsureLoaded resolves the MvvmCross plugin manager and asks it
 * to load this plugin's platform-specific adaptation.
 */
namespace Mirevo.MvxPlugins.Application
{
    using Cirrious.CrossCore;
    using Cirrious.CrossCore.Plugins;

    public class PluginLoader
        : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            var manager = Mvx.Resolve<IMvxPluginManager>();
            manager.EnsurePlatformAdaptionLoaded<PluginLoader>();
        }
    }
}
