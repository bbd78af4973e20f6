/*
 * Process-wide owner of the MQTT service, created lazily under a lock. Callers use it to publish,
 * reconnect or stop. While StayConnected is false, it listens for connection status messages on
 * the thread pool and stops the service once it has been idle past a short deadline. It then
 * raises OnStop so that jobs waiting on it can finish, and the status subscription is disposed
 * when it stops.
 */
using Android.Content;
using Android.OS;
using Android.Util;
using Cirrious.CrossCore;
using Ixnovik.Core;
using Ixnovik.Core.Background;
using Ixnovik.Core.Background.Messages;
using Ixnovik.Core.Shared;
using Cirrious.MvvmCross.Plugins.Messenger;
using System;
using System.Threading.Tasks;

namespace Ixnovik.Android.Services.JobServices
{
    public partial class MqttServiceTask
	{

		private static object SingletonLock = new object();
		private static MqttServiceTask _instance;

		private const string LogTag = "MqttServiceTask";

		private DateTime ConnectionStopTime;
		private IMqttService Service;
		private Task ServiceThread;
		/// <summary>
		/// Grace period after the last busy status before an idle service may be stopped.
		/// </summary>
		private static readonly TimeSpan IdleTimeLimit = TimeSpan.FromSeconds(3);
		private IMvxMessenger Messenger;
		private MvxSubscriptionToken ConnectionStatusSubscriptionToken;


		public static MqttServiceTask Instance
		{
			get
			{
				// The lock makes concurrent first calls share one instance.
				lock (SingletonLock)
				{
					if (_instance == null)
					{
						_instance = new MqttServiceTask();
					}
					return _instance;
				}
			}
		}

		public event EventHandler OnStop;

		public bool StayConnected
		{
			get; set;
		}

		private MqttServiceTask()
		{

		}

		internal bool IsRunning
		{
			get
			{
				// Counts as running only when the task and the service are both set and the
				// service reports itself running.
				return ServiceThread != null && Service != null && Service.IsRunning;
			}
		}

		private bool IsInitialSyncComplete
		{
			get
			{
				return IxnovikInfo.GetSetting<bool>("initial_sync_complete");
			}
		}

		internal void PublishNow()
		{
			// Reconnects first so the publish has a live connection.
			if (!Service.IsConnected)
			{
				Service.ReconnectNow();
			}

			Service.PublishNow();
		}

		internal void ConnectNow()
		{
			Service.ReconnectNow();
		}

		public void SyncNow()
		{
			if (!Service.IsConnected)
			{
				Service.ReconnectNow();
			}

			Service.PublishNow();
		}

		internal void StopNow()
		{
			Service.Stop();
		}

		internal void UpdateConnectionStopTime()
		{
			// Gives another 3 seconds from now before an idle status can stop the service.
			ConnectionStopTime = DateTime.Now + IdleTimeLimit;
		}


		private void RegisterMqttConnectionStatusReceiver()
		{
			if (Cirrious.CrossCore.Mvx.CanResolve<IMvxMessenger>())
			{
				Messenger = Cirrious.CrossCore.Mvx.Resolve<IMvxMessenger>();
				// The token is kept because disposing it is what unsubscribes, which
				// UnregisterMqttStatusReceiver does.
				ConnectionStatusSubscriptionToken = Messenger.SubscribeOnThreadPoolThread<MqttConnectionStatusMessage>(HandleConnectionStatusMessage);
			}
			else
			{
				Log.Warn(LogTag, "could not resolve broadcastdispatcher");
			}
		}

		private void HandleConnectionStatusMessage(MvxMessage m)
		{
			if (m is MqttConnectionStatusMessage)
			{
				CheckServiceStop(m as MqttConnectionStatusMessage);
			}
		}

		/// <summary>
		/// Each busy Connected status pushes the stop time forward; any other status stops the
		/// service only once that time has passed.
		/// </summary>
		private void CheckServiceStop(MqttConnectionStatusMessage mqttStatus)
		{


			if (!StayConnected)
			{
                Log.Debug(LogTag, "checking is idle");
				Mvx.Trace("MqttService.CheckServiceStop: checking is idle");
				// A busy Connected message at 10 s sets the deadline to 13 s. An idle message at
				// 12 s leaves the service running; one at 14 s stops it. With StayConnected true
				// the check is skipped.
				if (mqttStatus.Status == MqttConnectionStatus.Connected && !mqttStatus.IsIdle)
				{
					ConnectionStopTime = DateTime.Now + IdleTimeLimit;
				}
				else if (DateTime.Now > ConnectionStopTime)
				{
					Stop();
				}
			}
		}

		private void Stop()
		{
			Log.Debug(LogTag, "stopping mqtt service");
			Mvx.Trace("MqttService.Stop: stopping mqtt service");
			// Unsubscribed first so no further status message comes back into Stop.
			UnregisterMqttStatusReceiver();
			Service.Stop();
			try
			{
				if (OnStop != null)
				{
					OnStop(this, EventArgs.Empty);
				}
			}
			catch (Exception e)
			{
				// Exceptions from OnStop handlers are logged here so they do not escape the
				// message thread.
				Log.Error(LogTag, "error calling OnStop: " + e);
			}
		}

		private void UnregisterMqttStatusReceiver()
		{
			if (ConnectionStatusSubscriptionToken != null)
			{
				ConnectionStatusSubscriptionToken.Dispose();
				ConnectionStatusSubscriptionToken = null;
			}
		}

		/// <summary>
		/// Spells out a task status for logging; a value outside the listed cases returns a
		/// fallback marker.
		/// </summary>
		private string TaskStatusName(global::System.Threading.Tasks.TaskStatus status)
		{
			switch (status)
			{
				case System.Threading.Tasks.TaskStatus.Created:
					return "Created";
				case System.Threading.Tasks.TaskStatus.WaitingForActivation:
					return "WaitingForActivation";
				case System.Threading.Tasks.TaskStatus.WaitingToRun:
					return "WaitingToRun";
				case System.Threading.Tasks.TaskStatus.Running:
					return "Running";
				case System.Threading.Tasks.TaskStatus.WaitingForChildrenToComplete:
					return "WaitingForChildrenToComplete";
				case System.Threading.Tasks.TaskStatus.RanToCompletion:
					return "RanToCompletion";
				case System.Threading.Tasks.TaskStatus.Canceled:
					return "Canceled";
				case System.Threading.Tasks.TaskStatus.Faulted:
					return "Faulted";
			}

			return "WTF???";
		}
	}
}
