using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;

namespace Mirevo.MvxPlugins.Connectivity.Droid
{
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            // One watcher for the app: it registers its receiver once.
            Mvx.RegisterSingleton<IConnectivity>(new Connectivity());
        }
    }
}
