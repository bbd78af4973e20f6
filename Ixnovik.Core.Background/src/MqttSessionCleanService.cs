/*
 * Drops the device's persistent broker session. It connects once with the clean-session flag,
 * unsubscribes the account, user and device topics, and sets "session_is_clean". A single instance
 * does this. It waits until MqttService reports WaitingSessionCleanup, or reports Disconnected
 * while not running, and keeps asking the service to SoftStop until then. On success it calls
 * ReconnectNow on the service. SetNotClean clears the flag, which makes MqttService leave its
 * publish loop and wait here.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Ixnovik.Core.Shared;
using Mqtt.Plugin.M2Mqtt;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixnovik.Core.Background
{
	public class MqttSessionCleanService
	{
		static object singletonLock = new object();
		static MqttSessionCleanService _instance;

		private static readonly TimeSpan ReconnectionWait = TimeSpan.FromSeconds(3);

		protected string AccountId;
		protected string UserId;
		protected string DeviceId;
		protected string UserName;
		protected IMqttClient client;

		public static void SetNotClean ()
		{
			IxnovikInfo.SetSetting<bool> ("session_is_clean", false);
		}

		/// <summary>
		/// If another thread is already running the cleanup, Run returns at once and WaitFinish
		/// blocks until that run sets finishedEvent.
		/// </summary>
		public static void RunSynchronous ()
		{
			var bus = Instance;
			bus.Run ();
			bus.WaitFinish ();
		}

		public static void RunAsync ()
		{
			Task.Factory.StartNew(Instance.Run);
		}

		private bool MqttServiceRunning
		{
			get { return Mvx.GetSingleton<IMqttService> ().IsRunning; }
		}

	    private bool CanStartCleaningup
		{
		    get {
                // On detached panel initialization, the setting may not be available, demanding for an alternative way to detect session cleanup need.
                MqttConnectionStatus status = (MqttConnectionStatus) IxnovikInfo.GetSetting<int>("connection_status");
                return status == MqttConnectionStatus.WaitingSessionCleanup || (status == MqttConnectionStatus.Disconnected && !MqttServiceRunning);
			}
		}

		AutoResetEvent dummyEvent = new AutoResetEvent (false);
		ManualResetEvent finishedEvent = new ManualResetEvent (false);
		bool isRunning = false;
		object runLock = new object ();

		/// <summary>
		/// Created lazily under singletonLock, so concurrent first calls share one instance.
		/// </summary>
		private static MqttSessionCleanService Instance {
			get {
				lock (singletonLock) {
					if (_instance == null) {
						_instance = new MqttSessionCleanService ();
					}
				}
				return _instance;
			}
		}

		private MqttSessionCleanService () { }

		/// <summary>
		/// DeviceId is read only when the other three fields are present.
		/// </summary>
		private void LoadUserData()
		{
			AccountId = IxnovikInfo.GetSetting<string> ("account_id");
			UserId = IxnovikInfo.GetSetting<string> ("user_id");
			UserName = IxnovikInfo.GetSetting<string> ("username");
			if (UserDataLoaded) {
				DeviceId = IxnovikInfo.DeviceId;
			}
		}

		private bool UserDataLoaded {
			get {
				return !String.IsNullOrEmpty (AccountId)
					&& !String.IsNullOrEmpty (UserId)
					&& !String.IsNullOrEmpty (UserName);
			}
		}

		public void Run()
		{
			lock (runLock) {
				if (isRunning)
					return;
				// Reset inside the lock, so a WaitFinish that follows an early return still waits
				// for the running cleanup.
				finishedEvent.Reset ();
				isRunning = true;
			}

			try {
				Run_ ();
			} catch (Exception e) {
				Mvx.Error ("Failed cleaning the broker Session: " + e.ToString ());
			} finally {
				lock (runLock) {
					isRunning = false;
				}
				finishedEvent.Set ();
			}
		}

		/// <summary>
		/// Loops every 3s until a cleanup succeeds, with no other exit. If the session is already
		/// clean, nothing runs and ReconnectNow is not called.
		/// </summary>
		void Run_ ()
		{
			if (IxnovikInfo.GetSetting<bool> ("session_is_clean")) {
				Mvx.Trace("Session is already clean.");
				return;
			}

			while (true) {
				if (!CanStartCleaningup) {
					RequestMqttServiceStop ();
					dummyEvent.WaitOne (ReconnectionWait);
					continue;
				}

				if (!UserDataLoaded) {
					LoadUserData ();
					SetupClient ();
				}

				// When user data is still missing, short-circuiting skips CleanSession, and the
				// loop disconnects and retries.
				if (UserDataLoaded && CleanSession()) {
					break;
				}
				SafeDisconnect ();
				dummyEvent.WaitOne (ReconnectionWait);
			}

            Mvx.Trace("Session CLEANED.");
			Mvx.GetSingleton<IMqttService> ().ReconnectNow ();
		}

		private void RequestMqttServiceStop ()
		{
			Mvx.GetSingleton<IMqttService> ().SoftStop ();
		}

		/// <summary>
		/// Uses the same options as MqttService, but CleanSession=true makes the broker throw away
		/// the stored session. PublishAfterSubscription is turned off for this short connection.
		/// </summary>
		void SetupClient () {
			client = Mvx.Resolve<IMqttClient>();
			MqttService.SetupClient (client);
			client.ClientOptions.PublishAfterSubscription = false;
			client.ConnectOptions.CleanSession = true;
		}

		/// <summary>
		/// The session is marked clean only if connect, unsubscribe and disconnect all succeed; any
		/// exception means another try after 3s.
		/// </summary>
		private bool CleanSession () {

            Mvx.Trace("Cleaning mqtt session...");

			try
			{
				client.Connect ();
				UnsubscribeTopics ();
				client.Disconnect ();
			} catch (Exception e) {
				Mvx.Error("Could not clean the session. Scheduling retrial. " + e.ToString());
				return false;
			}
			IxnovikInfo.SetSetting<bool> ("session_is_clean", true);
			return true;
		}

		void UnsubscribeTopics () {
			var topics = new [] {
				AccountId + "/data/#",
				AccountId + "/control/user/" + UserId,
				AccountId + "/control/devices/" + DeviceId
			};
			client.Unsubscribe (topics);          
		}

		/// <summary>
		/// Errors are logged, so a failed disconnect does not stop the retry loop.
		/// </summary>
		void SafeDisconnect ()
		{
			try
			{
				client.Disconnect ();
			} catch (Exception e) {
				Mvx.Warning("MqttSessionCleanService.SafeDisconnect - Error disconnecting client. " + e.ToString());
			}
		}

		internal void WaitFinish()
		{
			finishedEvent.WaitOne ();
		}
	}
}
