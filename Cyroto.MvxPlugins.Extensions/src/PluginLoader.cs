/*
 * Exposes one shared loader whose EnsureLoaded asks the MvvmCross plugin manager, which must
 * already be registered, to load this plugin's platform part.
 */
namespace Cyroto.MvxPlugins.Extensions
{
    public class PluginLoader : Cirrious.CrossCore.Plugins.IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            Cirrious.CrossCore.Mvx.Resolve<Cirrious.CrossCore.Plugins.IMvxPluginManager>()
                .EnsurePlatformAdaptionLoaded<PluginLoader>();
        }
    }
}
