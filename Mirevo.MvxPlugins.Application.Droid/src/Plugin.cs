using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;

namespace Mirevo.MvxPlugins.Application.Droid
{
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            // The device is shared by the application, which reads its id for GenerateAppId.
            var device = new DroidDevice();
            Mvx.RegisterSingleton<IDevice>(device);
            Mvx.RegisterSingleton<IApplication>(new DroidApplication(device));
        }
    }
}
