using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;

namespace Mqtt.Plugin.M2Mqtt.Droid
{
	public class Plugin : IMvxPlugin
	{
		/// <summary>
		/// Registers MvxDroidMqttClient as the IMqttClient implementation, a new client for each
		/// resolve: the MQTT service and the session cleaner each set up and connect their own.
		/// </summary>
		public void Load ()
		{
			Mvx.RegisterType<IMqttClient, MvxDroidMqttClient>();
		}
	}
}
