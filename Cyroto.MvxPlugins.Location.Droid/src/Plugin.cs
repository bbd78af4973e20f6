/*
 * Registers one RegionManager as the IRegionManager singleton when MvvmCross loads the plugin.
 */
using Cirrious.CrossCore.Plugins;
using Cirrious.CrossCore;
using Cyroto.MvxPlugins.Location.Core;

namespace Cyroto.MvxPlugins.Location.Droid
{
    public class Plugin
        : IMvxPlugin
    {
        public void Load()
        {
            Mvx.RegisterSingleton<IRegionManager>(new RegionManager());
        }
    }
}
