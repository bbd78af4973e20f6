using System.Threading.Tasks;
using Cirrious.CrossCore;
using Ixnovik.Core.Background;

namespace Ixnovik.Android.Services.JobServices
{
	public partial class MqttServiceTask
	{
		/// <summary>
		/// Starts the core broker service's connection loop on its own thread and follows its
		/// connection status; the idle deadline counts from here.
		/// </summary>
		internal void StartService()
		{
			Service = Mvx.Resolve<IMqttService>();
			UpdateConnectionStopTime();

			// A restart replaces the earlier subscription rather than adding a second one.
			UnregisterMqttStatusReceiver();
			RegisterMqttConnectionStatusReceiver();

			// Run blocks for as long as the connection loop lasts.
			ServiceThread = Task.Factory.StartNew(Service.Run, TaskCreationOptions.LongRunning);

			Mvx.Trace("MqttServiceTask.StartService: service thread " + TaskStatusName(ServiceThread.Status));
		}
	}
}
