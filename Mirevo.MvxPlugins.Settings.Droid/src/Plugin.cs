/*
 * Registers one Settings instance as the ISettings singleton, so every resolver shares its lock.
 */
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Mirevo.MvxPlugins.Settings.Interfaces;

namespace Mirevo.MvxPlugins.Settings.Droid
{
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            Mvx.RegisterSingleton<ISettings>(new Settings());
        }
    }
}
