using System.Threading.Tasks;
using Android.Util;
using Ixnovik.Core.Background;

namespace Ixnovik.Android
{
	public partial class MqttService
	{
		/// <summary>
		/// Starts the core broker service's connection loop on its own thread and follows its
		/// connection status, which decides when the idle service stops.
		/// </summary>
		private void StartService()
		{
			Service = Cirrious.CrossCore.Mvx.Resolve<IMqttService> ();

			// A restart replaces the earlier subscription rather than adding a second one.
			UnregisterMqttStatusReceiver ();
			RegisterMqttConnectionStatusReceiver ();

			// Run blocks for as long as the connection loop lasts.
			ServiceThread = Task.Factory.StartNew (Service.Run, TaskCreationOptions.LongRunning);

			Log.Debug (LogTag, "service thread: " + TaskStatusName (ServiceThread.Status));
			Cirrious.CrossCore.Mvx.Trace ("MqttService.StartService: service thread " + TaskStatusName (ServiceThread.Status));
		}
	}
}
