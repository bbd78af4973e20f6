/*
 * Android service that keeps an MQTT connection through an IMqttService resolved from MvvmCross
 * and stops itself when idle. Start intents carry actions that publish, reconnect, or switch
 * between staying connected and stopping when idle. Each intent pushes the idle deadline ten
 * seconds ahead. Connection status messages arrive on a thread pool thread; unless StayConnected
 * is set, they stop the service once the connection is idle or down past the deadline. Stopping
 * unsubscribes, stops the MQTT service and posts StopSelf to the main thread.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.Background;
using Ixnovik.Core.Background.Messages;
using System;
using System.Threading.Tasks;

namespace Ixnovik.Android
{
	[Service]
	public partial class MqttService : Service
	{
		public const string LogTag = "DroidMqttService";

		public const string PublishNow = "IxnoVik.Android.MqttService.PublishNow";
		public const string ConnectNow = "IxnoVik.Android.MqttService.ConnectNow";
		public const string KeepConnected = "IxnoVik.Android.MqttService.KeepConnected";
		public const string StopWhenIdle = "IxnoVik.Android.MqttService.StopWhenIdle";

		/// <summary>
		/// Time after the last intent or busy status before an idle service may stop.
		/// </summary>
		private static readonly TimeSpan IdleTimeLimit = TimeSpan.FromSeconds (10);

		/// <summary>
		/// Set by KeepConnected and cleared by StopWhenIdle; while true, status messages never stop
		/// the service.
		/// </summary>
		private bool StayConnected;
		/// <summary>
		/// Local-clock time after which an idle or disconnected status triggers Stop.
		/// </summary>
		private DateTime ConnectionStopTime;

		private IMqttService Service;
		private Task ServiceThread;
		private IMvxMessenger Messenger;

		private MvxSubscriptionToken ConnectionStatusSubscriptionToken;

		public override global::Android.OS.IBinder OnBind (global::Android.Content.Intent intent)
		{
			return null;
		}

		public override void OnCreate()
		{
			base.OnCreate();

			Log.Debug (LogTag, "OnCreate: starting service");
			Cirrious.CrossCore.Mvx.Trace ("MqttService.OnCreate: starting service");

			if (IsMvxLoaded)
			{
				StartService ();
			}
			else
			{
				Log.Warn (LogTag, "OnCreate: MVX not loaded yet!");
				Cirrious.CrossCore.Mvx.Trace ("MqttService.OnCreate: MVX not loaded yet!");
			}

			UpdateConnectionStopTime ();
		}

		private string TaskStatusName(TaskStatus status)
		{
			switch (status)
			{
			case TaskStatus.Created:
				return "Created";
			case TaskStatus.WaitingForActivation:
				return "WaitingForActivation";
			case TaskStatus.WaitingToRun:
				return "WaitingToRun";
			case TaskStatus.Running:
				return "Running";
			case TaskStatus.WaitingForChildrenToComplete:
				return "WaitingForChildrenToComplete";
			case TaskStatus.RanToCompletion:
				return "RanToCompletion";
			case TaskStatus.Canceled:
				return "Canceled";
			case TaskStatus.Faulted:
				return "Faulted";
			}

			return "WTF???";
		}

		private void RegisterMqttConnectionStatusReceiver()
		{
			// Keeps the resolved messenger in the field, which IsProperlyStarted requires to be
			// non-null.
			if (Cirrious.CrossCore.Mvx.TryResolve<IMvxMessenger> (out Messenger))
			{
				ConnectionStatusSubscriptionToken = 
					Messenger.SubscribeOnThreadPoolThread<MqttConnectionStatusMessage> (HandleConnectionStatusMessage);
			}
			else
			{
				Log.Warn (LogTag, "could not resolve broadcastdispatcher");
			}
		}

		private void HandleConnectionStatusMessage(MvxMessage m)
		{
			var mqttStatus = m as MqttConnectionStatusMessage;
			if (mqttStatus != null)
			{
				CheckServiceStop (mqttStatus);
			}
		}

		/// <summary>
		/// True only when the MQTT service is running and the status subscription is live. Once
		/// Stop clears the token this is false, so OnDestroy does not stop the MQTT service a
		/// second time.
		/// </summary>
		private bool IsProperlyStarted
		{
			get
			{
				return Service != null && Service.IsRunning 
					&& Messenger != null && ConnectionStatusSubscriptionToken != null;
			}
		}

		private bool IsMvxLoaded
		{
			get
			{
				try
				{
					return Cirrious.CrossCore.Mvx.CanResolve<Mirevo.MvxPlugins.Settings.Interfaces.ISettings> ()
						&& Cirrious.CrossCore.Mvx.CanResolve<IMqttService> ();
				}
				catch (NullReferenceException)
				{
					Log.Debug (LogTag, "Could not check if mvx is loaded");
					return false;
				}
			}
		}

		public override StartCommandResult OnStartCommand(global::Android.Content.Intent intent, StartCommandFlags flags, int startId)
		{
			Log.Debug (LogTag, "OnStartCommand");
			Cirrious.CrossCore.Mvx.Trace ("MqttService.OnStartCommand");

			if (!IsMvxLoaded)
			{
				Log.Warn (LogTag, "MVX not loaded yet.");
				Cirrious.CrossCore.Mvx.Trace ("MqttService.OnStartCommand: MVX not loaded yet.");
				// NotSticky here lets the system drop the service instead of recreating it before
				// MvvmCross is ready.
				return StartCommandResult.NotSticky;
			}

			// Starts the work again when a previous Stop, or a start that skipped it, left the
			// service or subscription missing.
			if (!IsProperlyStarted)
			{
				Log.Warn (LogTag, "triggering MqttService start");
				Cirrious.CrossCore.Mvx.Trace ("MqttService.OnStartCommand: triggering MqttService start");

				StartService ();
			}

			if (intent != null && intent.Action != null)
			{
				Log.Debug (LogTag, "intent received: " + intent.Action);
				Log.Debug (LogTag, "handling intent");

				Cirrious.CrossCore.Mvx.Trace ("MqttService.OnStartCommand: hendling intent: " + intent.Action);

				HandleIntent (intent);
			}
			else
			{
				Log.Debug (LogTag, "no intent or no action");

				Cirrious.CrossCore.Mvx.Trace ("MqttService.OnStartCommand: no intent or no action");
			}

			// Sticky asks Android to recreate the service with a null intent if it is killed; the
			// null check above handles that case.
			return StartCommandResult.Sticky;
		}

		private void HandleIntent(Intent intent)
		{
			UpdateConnectionStopTime ();

			if (intent.Action == PublishNow)
			{
				// Publishing needs a connection, so a disconnected client reconnects first.
				if (!Service.IsConnected)
				{
					Service.ReconnectNow ();
				}
				Service.PublishNow ();
			}
			else if (intent.Action == ConnectNow)
			{
				Service.ReconnectNow ();
			}
			else if (intent.Action == KeepConnected)
			{
				StayConnected = true;
			}
			else if (intent.Action == StopWhenIdle)
			{
				StayConnected = false;
			}
		}

		private void UpdateConnectionStopTime()
		{
			ConnectionStopTime = DateTime.Now + IdleTimeLimit;
		}

		private void CheckServiceStop(MqttConnectionStatusMessage mqttStatus)
		{
			if (!StayConnected)
			{
				Log.Debug (LogTag, "checking is idle");
				Cirrious.CrossCore.Mvx.Trace ("MqttService.CheckServiceStop: checking is idle");

				// Example: an intent at t=0 sets the deadline to t=10s. An idle status at t=4s
				// does nothing, a connected and busy status at t=8s moves the deadline to t=18s,
				// and an idle status at t=19s calls Stop.
				if (mqttStatus.Status == MqttConnectionStatus.Connected &&
				    !mqttStatus.IsIdle)
				{
					ConnectionStopTime = DateTime.Now + IdleTimeLimit;
				}
				else if (DateTime.Now > ConnectionStopTime)
				{
					Stop ();
				}
			}
		}

		private void Stop()
		{
			Log.Debug (LogTag, "stopping mqtt service");
			Cirrious.CrossCore.Mvx.Trace ("MqttService.Stop: stopping mqtt service");
			// Unsubscribing first keeps later status messages from calling Stop again.
			UnregisterMqttStatusReceiver ();

			Service.Stop ();

			// StopSelf is posted to the main looper because Stop runs on the thread pool thread
			// that delivered the status message.
			RunOnMainThread (() => StopSelf ());
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			if (IsProperlyStarted)
			{
				Service.Stop ();
			}

			Log.Debug (LogTag, "mqtt service destroyed");
			Cirrious.CrossCore.Mvx.Error ("MqttService.OnDestroy: mqtt service destroyed");
		}

		private void UnregisterMqttStatusReceiver()
		{
			if (ConnectionStatusSubscriptionToken != null)
			{
				ConnectionStatusSubscriptionToken.Dispose ();
				ConnectionStatusSubscriptionToken = null;
			}
		}

		private void RunOnMainThread(Action action)
		{
			using (Handler h = new Handler (ApplicationContext.MainLooper))
			{
				// Exceptions from the action are logged rather than thrown on the main thread.
				h.Post (() =>
				        {
							try
							{
								action ();
							}
							catch (Exception e)
							{
								global::Android.Util.Log.Error ("AndroidMqttService", "RunOnMainThread unhandled exception: " + e);
								Cirrious.CrossCore.Mvx.Error ("MqttService.RunOnMainThread: unhandled exception: " + e);
							}
				        });
			}
		}
	}
}
