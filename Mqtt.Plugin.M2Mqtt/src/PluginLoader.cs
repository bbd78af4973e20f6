namespace Mqtt.Plugin.M2Mqtt
{
    using Cirrious.CrossCore;
    using Cirrious.CrossCore.IoC;
    using Cirrious.CrossCore.Plugins;

    /// <summary>
    /// Loads this plugin's platform-specific part through the MvvmCross plugin manager; the
    /// portable library holds only contracts and options.
    /// </summary>
    public class PluginLoader : Cirrious.CrossCore.Plugins.IMvxPluginLoader
    {
        /// <summary>
        /// The shared loader instance.
        /// </summary>
        public static readonly PluginLoader Instance = new PluginLoader();

        /// <summary>
        /// The ensure loaded.
        /// </summary>
        public void EnsureLoaded()
        {
            Mvx.Resolve<IMvxPluginManager>().EnsurePlatformAdaptionLoaded<PluginLoader>();
        }
    }
}
