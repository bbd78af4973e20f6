/*
 * Runs the background connection loop of an MQTT client for the current account, user and device.
 * Each pass first waits while the broker session is not clean or bundle sync is unfinished, then
 * loads user data and configures the client. It then connects with a timeout that grows with
 * failures, subscribes, and publishes queued messages until the link breaks or a stop is asked.
 * Threads talk through the keepRunning and keepPublishing flags and three wait handles, which
 * Stop, SoftStop, ReconnectNow, PublishNow and the client and connectivity events set. Connection
 * status is stored in the "connection_status" setting and broadcast through the messenger;
 * MqttSessionCleanService reads that setting.
 */
using Mirevo.MvxPlugins.Application;
using Mirevo.MvxPlugins.Connectivity;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.Background.Communication;
using Ixnovik.Core.Background.Communication.Backup;
using Ixnovik.Core.Background.Communication.RemoteModels;
using Ixnovik.Core.Background.Helpers;
using Ixnovik.Core.Background.Messages;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Mqtt.Plugin.M2Mqtt;
using Mqtt.Plugin.M2Mqtt.Persistence;
using Newtonsoft.Json.Linq;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixnovik.Core.Background
{
	public class MqttService : IMqttService, IDisposable
	{
		private static readonly byte QOS = 1;
		/// <summary>
		/// Wait after a publish pass that sent nothing and left nothing pending; publishEvent can
		/// cut it short.
		/// </summary>
		private static readonly TimeSpan EmptyQueuePublishDelay = TimeSpan.FromMinutes (1);

		private static readonly TimeSpan PublishDelay = TimeSpan.FromSeconds (1);

		private static readonly TimeSpan BaseReconnectionWait = TimeSpan.FromSeconds (1.35);

		private static readonly TimeSpan MaxReconnectionWait = TimeSpan.FromSeconds (60);

		private static readonly TimeSpan SyncWait = TimeSpan.FromSeconds (5);

		public static readonly TimeSpan ConnectTimeoutMax = TimeSpan.FromSeconds (20);
		public static readonly TimeSpan KeepAliveInterval = TimeSpan.FromSeconds (90);

		/// <summary>
		/// Idle threshold: with no pending publishes, more than 2s since the last send or receive
		/// makes the client count as idle.
		/// </summary>
		public static readonly TimeSpan SyncActivityTimeout = TimeSpan.FromSeconds (2);

		protected bool SessionIsClean
		{
			get { return IxnovikInfo.GetSetting<bool> ("session_is_clean"); }
		}

		protected bool BundleSyncComplete
		{
			get { return IxnovikInfo.GetSetting<bool> ("bundle_sync_complete"); }
		}

		protected string AccountId;
		protected string UserId;
		protected string DeviceId;
		protected string UserName;
		protected IMqttClient client;
		public bool IsConnected { get; private set; }

		bool keepRunning = true;
		bool keepPublishing = true;
		/// <summary>
		/// Set by ReconnectNow and Stop to end a ReconnectionWait early; it is reset at the start
		/// of each wait.
		/// </summary>
		ManualResetEvent reconnectEvent = new ManualResetEvent (false);
		AutoResetEvent publishEvent = new AutoResetEvent (false);
		/// <summary>
		/// Starts signalled, so Stop does not block before the first Run; Run resets it and sets it
		/// again in its finally block.
		/// </summary>
		ManualResetEvent stoppedEvent = new ManualResetEvent (true);

		private MqttConnectionStatus ConnectionStatus { get; set; }

		private bool MqttClientIsIdle { get; set; }

		/// <summary>
		/// Environment.TickCount in milliseconds at the last publish or receive, compared in
		/// CheckIsIdle.
		/// </summary>
		private int LastActivityTime { get; set; }

		TimeSpan PublishDebounceDelay = TimeSpan.FromSeconds(3);
		IConnectivity Connectivity;

		public MqttMessageReceivingPool receivingPool;
		protected MqttPublishingQueue publishingQueue;
		private int connectionFailureCount;

		private MqttClientLogger CurrentThreadLog = new MqttClientLogger();
		public IEnumerable<string> GetCurrentThreadLog() {
			return CurrentThreadLog.Log.AsEnumerable ();
		}
		private void TraceThreadState(string message)
		{
			TraceThreadState (CurrentThreadLog.Log, message);
		}

		private void TraceThreadState(InMemoryLog stateTrace, string message)
		{
		}

		private Debouncer debouncedPublish;

		private bool LoadUserData()
		{
			AccountId = IxnovikInfo.GetSetting<string> ("account_id");
			UserId = IxnovikInfo.GetSetting<string> ("user_id");
			UserName = IxnovikInfo.GetSetting<string> ("username");
			DeviceId = IxnovikInfo.DeviceId;
			return UserDataLoaded;
		}

		private bool UserDataLoaded {
			get {
				return !String.IsNullOrEmpty (AccountId)
					&& !String.IsNullOrEmpty (UserId)
					&& !String.IsNullOrEmpty (UserName);
			}
		}

		public bool IsRunning {
			get { return isRunning; }
		}

		IMvxMessenger Messenger;
		MvxSubscriptionToken StatusRequestSubscriptionToken;

		/// <summary>
		/// Hooks the client, connectivity and queue events before any Run. Publish requests are
		/// routed through a Debouncer, so PublishNow sets publishEvent only through it, with a 3s
		/// delay.
		/// </summary>
		public MqttService(IMqttClient client, IConnectivity connectivity, IMvxMessenger messenger)
		{
			this.client = client;
			this.client.ConnectionTimeout += HandleConnectionTimeout;
			this.client.Idle += HandleIdle;

			Connectivity = connectivity;
			Connectivity.ConnectionEstablished += HandleConnectionEstablished;
			Connectivity.ConnectionLost += HandleConnectionLost;

			receivingPool = new MqttMessageReceivingPool (client);
			publishingQueue = new MqttPublishingQueue (client) {Qos = QOS};
			publishingQueue.Publishing += HandlePublishing;

			receivingPool.OnMessageReceived += HandleOnMessageReceived;

			debouncedPublish = new Debouncer (() => {
				Mvx.Trace("MqttService.Debouncer.PublishEvent.Set()");
				publishEvent.Set ();
			}, PublishDebounceDelay);

			Messenger = messenger;
			bindStatusRequestReceiver ();
		}

		bool isRunning;

		/// <summary>
		/// Blocking entry point. Under runLock, a second concurrent call only warns and returns.
		/// The log is created before the lock so the "Starting" entry lands in the new log before
		/// it replaces the old one.
		/// </summary>
		public void Run ()
		{
			var InitialThreadState = new InMemoryLog ();
			TraceThreadState (InitialThreadState, "Starting");
			lock (runLock) {
				if (isRunning) {
					Mvx.Warning ("MqttService - not allowed to run two threads of mqtt service");
					return;
				}
				isRunning = true;
				stoppedEvent.Reset ();
			}
			try {
				CurrentThreadLog.Clear ();
				CurrentThreadLog.Log = InitialThreadState;	// Since the loggers do not get the log as a parameter...

				Run_ ();
			} catch (Exception e) {
				Crashes.TrackError (e);
			} finally {
				// Set first, so a Stop waiting on it can go on as soon as the loop has left.
				stoppedEvent.Set ();
				isRunning = false;
				TraceThreadState ("Stopping");
				StoreConnectionStatus (MqttConnectionStatus.Disconnected);
			}
		}


		/// <summary>
		/// Each pass takes one of three branches. In the first two, continue still runs the finally
		/// block (disconnect, status Disconnected) but skips the trailing ReconnectionWait. The
		/// user-data branch therefore waits explicitly. The sync branch returns only once both
		/// waits finish or keepRunning turns false.
		/// </summary>
		void Run_()
		{
			StoreConnectionStatus (MqttConnectionStatus.Disconnected);
			keepRunning = true;
			while (keepRunning) {
				TraceThreadState ("Connection loop");
				Mvx.Trace ("MqttService: keep running...");
				try {
					IsConnected = false;
					// Session cleanup or bundle sync is pending, so pending publishes are saved to
					// the backup before waiting; PublishLostMessages sends them again after the
					// next connect.
					if (IsSyncing) {
						TraceThreadState ("Waiting initial sync");
						StoreBufferedMessages ();
						WaitSessionCleanup ();
						WaitBundleSetup ();
						continue;
					} else if (!UserDataLoaded) {
						TraceThreadState ("Waiting user data load");
						LoadUserData ();
						SetupClient ();
						ReconnectionWait ();
						continue;
					} else {
						StoreConnectionStatus (MqttConnectionStatus.Connecting);
						TraceThreadState ("Connecting");
						if (Connect ()) {
							IsConnected = true;
							TraceThreadState ("Connected");
							StoreConnectionStatus (MqttConnectionStatus.Connected);
							connectionFailureCount = 0;
							PublishMessagesLoop ();
						}
					}
				} catch (NotConnectedException e) {
					Mvx.Warning ("MqttService.Run WARNING: not connected " + e.ToString ());
					Crashes.TrackError (e);   // Avoids ending the loop
				} catch (Exception e) {
					Mvx.Error ("MqttClient.Run ERROR: " + e.ToString ());
					Crashes.TrackError (e);
				} finally {
					TraceThreadState ("Disconnecting...");
					DisconnectClient ();
					StoreConnectionStatus (MqttConnectionStatus.Disconnected);
					IsConnected = false;
				}

				// Back off after a failed connect or a finished publish loop, unless Stop has been
				// called.
				if (keepRunning)
					ReconnectionWait();
			}
		}

		bool IsSyncing
		{
			// True until both the "session_is_clean" and "bundle_sync_complete" settings are true.
			get { return (!SessionIsClean || !BundleSyncComplete); }
		}

		/// <summary>
		/// Logistic backoff, limit / (1 + e^(-0.5·(n-8))) with a 60s limit, where n is the failure
		/// count before the increment. For n=0 this is about 1.1s, for n=8 it is 30s, and for n=16
		/// about 58.9s. ReconnectNow sets n back to 0.
		/// </summary>
		void ReconnectionWait()
		{
			reconnectEvent.Reset ();

			var k = -0.5;
			var x0 = 8;
			var limit = MaxReconnectionWait.TotalSeconds;
			var sec = limit / (1 + Math.Exp(k*(connectionFailureCount - x0)));

			Mvx.Trace("MqttService: Waiting {0}s", sec);
			TraceThreadState(string.Format("Reconnection wait: {0}s", sec));
			connectionFailureCount++;
			reconnectEvent.WaitOne (TimeSpan.FromSeconds (sec));
		}

		/// <summary>
		/// Same logistic shape, with a 20s ceiling. For n=0 it is about 6.2s, for n=3 it is 10s,
		/// and for n=10 about 17.4s, so early tries fail fast and later ones wait longer.
		/// </summary>
		void SetConnectionTimeout()
		{
			var k = -0.27;
			var x0 = 3;
			var delayMaxSeconds = ConnectTimeoutMax.TotalSeconds;
			var sec = delayMaxSeconds / (1 + Math.Exp(k*(connectionFailureCount - x0)));
			Mvx.Trace ("Connection timeout: {0}s", sec);
			client.ClientOptions.ConnectTimeout = TimeSpan.FromSeconds (sec);
		}

		public void ReconnectNow()
		{
			connectionFailureCount = 0;
			reconnectEvent.Set ();
		}

		string DeviceTopicName
		{
			get { return AccountId + "/control/data/device/" + DeviceId; }
		}

		/// <summary>
		/// Needs user data to be loaded first, because the publish topic is built from AccountId
		/// and DeviceId.
		/// </summary>
		void SetupClient ()
		{
			SetupClient (client);
			client.Log = CurrentThreadLog;
			publishingQueue.Topic = DeviceTopicName;
		}

		/// <summary>
		/// Shared with MqttSessionCleanService, which then overrides CleanSession and
		/// PublishAfterSubscription. The persistence folder must exist before the client stores
		/// in-flight messages there. CleanSession=false keeps the broker session across reconnects.
		/// </summary>
		internal static void SetupClient(IMqttClient client) {
			var fileStore = Mvx.Resolve<IMvxFileStore> ();
			var persistenceFolder = fileStore.NativePath ("mqttpersist");
			fileStore.EnsureFolderExists (persistenceFolder);

			client.ClientOptions = new MqttClientOptions {
				ConnectTimeout = ConnectTimeoutMax,
				KeepAliveInterval = KeepAliveInterval,
				Persistence = new FilePersistenceOptions{StoragePath = persistenceFolder},
				PublishAfterSubscription = true,
				DebugLogEnabled = false
			};

			client.ConnectOptions = new MqttConnectionOptions {
				BrokerAddress = "broker.example",
				BrokerPort = Constants.MQTT.PORT,
				CleanSession = false,
				ClientId = IxnovikInfo.DeviceId,
				UserName = IxnovikInfo.ApiUserName,
				Password = IxnovikInfo.ApiKey,
				Secure = true
			};
		}

		/// <summary>
		/// Returns false on timeout, refusal, connection errors and subscribe timeout, and Run_
		/// then backs off. Any other exception reaches Run_'s catch. The calls after subscribing
		/// need a live connection, because they publish.
		/// </summary>
		internal bool Connect()
		{
			SetConnectionTimeout ();
			try {
				client.Connect ();
			} catch (ConnectionTimeoutException) {
				Mvx.Warning ("MqttService.Connect - connection timeout");
				return false;
			} catch (ConnectionRefusedException e) {
				Mvx.Warning ("MqttService.Connect - " + e.Message);
				return false;
			} catch (ConnectionException e) {
				if (e.Message.Contains ("Could not resolve host")) {
					Mvx.Warning ("MqttService.Connect - Could not resolve host");
				} else {
					Mvx.Warning ("MqttService.Connect - error connecting to broker: " + e.ToString ());
				}
				Crashes.TrackError (e);
				return false;
			}

			try {
				SubscribeTopics ();
			} catch (TimeoutException) {
				Mvx.Warning ("MqttService.Connect - Could not subscribe to topics");
				return false;
			}
			RegisterDevice ();
			PublishLostMessages ();
			RequestSettingsValues ();
			ReloadSettings ();
			return true;
		}

		/// <summary>
		/// All four topics use QoS 1. MqttSessionCleanService unsubscribes the first three;
		/// "control/system/#" is not in its list.
		/// </summary>
		void SubscribeTopics ()
		{
			TraceThreadState("Subscribing topics");
			var topics = new [] {
				AccountId + "/data/#",
				AccountId + "/control/user/" + UserId,
				AccountId + "/control/devices/" + DeviceId,
				"control/system/#"
			};
			var qosLevels = new [] {QOS, QOS, QOS, QOS};
			client.Subscribe (topics, qosLevels);
		}

		void ReloadSettings ()
		{
			publishingQueue.ReloadSettings ();
			receivingPool.ReloadSettings ();
		}

		/// <summary>
		/// publishEvent is reset first, so a signal left from before this connection does not cut
		/// the first wait short. The loop leaves when the client drops, reports errors, or the
		/// session is marked not clean; in that last case Run_ disconnects and the next pass takes
		/// the sync branch.
		/// </summary>
		void PublishMessagesLoop ()
		{
			publishEvent.Reset();
			keepPublishing = true;
			while (keepRunning && keepPublishing) {
				TraceThreadState ("Publish loop");
				if (!client.IsConnected || client.AnyErrors || !SessionIsClean) {
					TraceThreadState ("Publish loop canceled");
					return;
				}
				PublishMessages ();
			}
			TraceThreadState ("Publish loop stopped");
		}

		/// <summary>
		/// While messages go out or stay pending, the queue is polled every second. Otherwise the
		/// loop checks idleness and sleeps up to a minute. PublishNow, SoftStop, Stop and
		/// connection timeouts all end the wait early through publishEvent.
		/// </summary>
		void PublishMessages ()
		{
			TraceThreadState("Publishing...");
			var published = publishingQueue.Publish ();
			if (published > 0 || client.PendingPublishesCount > 0)
			{
				TraceThreadState (string.Format ("Published {0} messages - waiting {1}s", published, PublishDelay.TotalSeconds));
				if (!MqttClientIsIdle)
				{
					MqttClientIsIdle = false;
					BroadcastConnectionStatus (messageSent: false);
				}
				publishEvent.WaitOne (PublishDelay);
			} else {
				TraceThreadState (string.Format ("Published NO message - waiting {0}s", EmptyQueuePublishDelay.TotalSeconds));
				CheckIsIdle ();
				publishEvent.WaitOne (EmptyQueuePublishDelay);
			}
		}

		public void PublishNow ()
		{
			debouncedPublish.Set ();
		}

		/// <summary>
		/// Ends only the publish loop; Run_ then disconnects, backs off and reconnects, unlike
		/// Stop.
		/// </summary>
		public void SoftStop()
		{
			keepPublishing = false;
			publishEvent.Set ();
		}

		/// <summary>
		/// The stored setting is what MqttSessionCleanService uses to decide when it may start.
		/// </summary>
		private void StoreConnectionStatus(MqttConnectionStatus status)
		{
			ConnectionStatus = status;
			IxnovikInfo.SetSetting<int> ("connection_status", (int)status);
			BroadcastConnectionStatus (messageSent: false);
		}

		private void BroadcastConnectionStatus(bool messageSent = false, bool messageReceived = false)
		{
			// A just-sent or just-received message always reports not idle, whatever the current
			// flag says.
			var isIdle = (messageSent || messageReceived) ? false : MqttClientIsIdle;
			Messenger.Publish (new MqttConnectionStatusMessage(this) {
				Status = ConnectionStatus,
				IsIdle = isIdle,
				MessageSent = messageSent,
				MessageReceived = messageReceived
			});
		}

		void HandleConnectionStatusRequest (MvxMessage obj)
		{
			CheckIsIdle ();
			BroadcastConnectionStatus (messageSent: false);
		}

		/// <summary>
		/// Example: LastActivityTime 10000 and TickCount 12500 give 2500ms, which is over 2000, so
		/// with no pending publishes the client becomes idle.
		/// </summary>
		private void CheckIsIdle()
		{
			if (!MqttClientIsIdle)
				if (Environment.TickCount - LastActivityTime > SyncActivityTimeout.TotalMilliseconds && client.PendingPublishesCount == 0)
					MqttClientIsIdle = true;
		}

		private void bindStatusRequestReceiver()
		{
			StatusRequestSubscriptionToken = Messenger.SubscribeOnThreadPoolThread<MqttConnectionStatusRequestMessage> (HandleConnectionStatusRequest);
		}

		private void unbindStatusRequestReceiver()
		{
			if (StatusRequestSubscriptionToken != null) {
				StatusRequestSubscriptionToken.Dispose ();
				StatusRequestSubscriptionToken = null;
			}
		}

		/// <summary>
		/// Each incoming message marks activity and asks for a debounced publish pass.
		/// </summary>
		private void HandleOnMessageReceived (string message)
		{
			MqttClientIsIdle = false;
			LastActivityTime = Environment.TickCount;
			BroadcastConnectionStatus (messageReceived: true);

			PublishNow();
		}

		private void HandleConnectionTimeout(object sender, EventArgs e)
		{
			publishEvent.Set ();
		}

		private void HandlePublishing(object sender, EventArgs e)
		{
			MqttClientIsIdle = false;
			LastActivityTime = Environment.TickCount;
			BroadcastConnectionStatus (messageSent: true);
		}

		private void HandleIdle(object sender, EventArgs e)
		{
			MqttClientIsIdle = client.PendingPublishesCount == 0;
			BroadcastConnectionStatus (messageSent: false);
			// The pending message queue may have remained as 'publishing' because of a crash while it happened
			// PendingPublishesCount should be 0. If not, RetryOlderEntries will fix it.
			if (PublishingMessagesQueue.Count > 0) {
				PublishingMessagesQueue.RetryOlderEntries (DateTime.Now - Constants.Services.KeepAlivePeriod);
				PublishNow ();
			}
		}

		/// <summary>
		/// Network came back, so the backoff is skipped and retries restart from the shortest wait.
		/// </summary>
		void HandleConnectionEstablished (object sender, EventArgs e)
		{
			ReconnectNow ();
		}

		void HandleConnectionLost (object sender, EventArgs e)
		{
			SoftStop ();
		}

		/// <summary>
		/// Errors are only reported, so Run_'s finally block cannot throw and end the loop.
		/// </summary>
		void DisconnectClient ()
		{
			try {
				client.Disconnect ();
			} catch (Exception e) {
				Crashes.TrackError (e);
			}
		}

		/// <summary>
		/// Wakes both waits so the loop sees the cleared flags at once. Sleep calls in the sync
		/// waits are not woken; keepRunning is checked after each 5s wait. Once the loop has ended,
		/// the queue and pool are waited on.
		/// </summary>
		public void Stop()
		{
			keepPublishing = false;
			keepRunning = false;
			reconnectEvent.Set ();
			publishEvent.Set ();
			if (isRunning) {
				stoppedEvent.WaitOne ();
			}
			publishingQueue.WaitStop ();
			receivingPool.WaitStop ();
		}

		/// <summary>
		/// Stop runs first, so the loop has ended before the queue and pool it uses are disposed.
		/// </summary>
		public void Dispose()
		{
			Stop ();
			publishingQueue.Dispose ();
			receivingPool.Dispose ();
			unbindStatusRequestReceiver ();
		}

		/// <summary>
		/// Without user data there is nothing to store. Pending publishes are put at the front of
		/// the backup file, ahead of what it already holds.
		/// </summary>
		void StoreBufferedMessages ()
		{
			if (!UserDataLoaded)
				return;
			var backup = new MessageQueueBackup ();
			var messagesToStore = client.GetPendingPublishes ();
			messagesToStore.Reverse ();
			foreach (var message in messagesToStore) {
				backup.InsertAtBeginning (message);
			}
			backup.Save ();
		}

		void WaitSessionCleanup()
		{
			StoreConnectionStatus (MqttConnectionStatus.WaitingSessionCleanup);
			while (keepRunning && !SessionIsClean)
			{
				Sleep(SyncWait);
			}
		}

		void WaitBundleSetup()
		{
			while (keepRunning && !BundleSyncComplete)
			{
				Sleep(SyncWait);
			}
		}

		public string UserTopicName
		{
			get { return AccountId + "/control/data/user/" + UserId; }
		}

		/// <summary>
		/// Only sent until remote settings have arrived once. It goes straight through the client,
		/// not through the publishing queue.
		/// </summary>
		void RequestSettingsValues ()
		{
			if (IxnovikSettings.DidReceiveRemoteSettings)
				return;
			TraceThreadState ("Requesting remote settings");
			var settingsPayload = new JObject ();
			settingsPayload ["message_type"] = "APP_SETTINGS_REQUEST";
			client.Publish (DeviceTopicName, settingsPayload.ToString (), QOS);
		}

		/// <summary>
		/// The flag is cleared only after Publish returns, so an exception leaves it set and the
		/// registration is tried again on the next connect.
		/// </summary>
		void RegisterDevice ()
		{
			if (IxnovikInfo.DeviceInfoUpdated) {
				var deviceRegistration = CreateDeviceRegistrationObject ();
				var serializedDeviceRegistration = RemoteModelSet.Instance.Get<Device> ().Serialize (deviceRegistration);
				client.Publish (UserTopicName, serializedDeviceRegistration.ToString (), QOS);
				IxnovikInfo.DeviceInfoUpdated = false;
			}
		}

		private Device CreateDeviceRegistrationObject ()
		{
			// int.Parse throws if UserId is not numeric; the exception reaches Run_'s catch.
			var userId = int.Parse (UserId);
			var deviceId = DeviceId;
			var mobileId = MobileId;

			var device = Mvx.Resolve <IDevice>();
			var app = Mvx.Resolve <IApplication>();

			return new Device {
				GlobalId = mobileId,
				CreationAt = IxnovikInfo.DeviceInfoLastSync,
				GlobalUserId = userId,
				DeviceId = deviceId,
				AppVersion = app.VersionName,
				AppBuild = app.VersionCode,
				Os = device.Platform,
				OsVersion = device.OsVersion
			};
		}

		/// <summary>
		/// 0 when the "mobile_id" setting is missing or not an integer.
		/// </summary>
		static int MobileId {
			get {
				var mobileIdStr = IxnovikInfo.GetSetting<string> ("mobile_id");
				int mobileId;
				if (int.TryParse (mobileIdStr, out mobileId))
					return mobileId;
				else
					return 0;
			}
		}

		/// <summary>
		/// Runs on a task so Connect does not wait for the backlog to finish. For three saved
		/// messages, remaining_messages_count goes 3, 2, 1. After each one is queued, it is removed
		/// and the backup is rewritten, so a crash mid-way keeps only the messages not yet queued.
		/// </summary>
		void PublishLostMessages ()
		{
			MessageQueueBackup backup;
			try {
				backup = new MessageQueueBackup ();
			} catch (Exception e) {
				Mvx.Error ("Error when loading lost messages: " + e.ToString ());
				return;
			}
			if (String.IsNullOrEmpty (backup.TextContent))
				return;

			TraceThreadState("Publishing lost messages");
			Task.Factory.StartNew (delegate {
				try {
					var lostMessages = JArray.Parse (backup.TextContent);
					var remainingMessages = JArray.Parse (backup.TextContent);
					foreach (var lostMessage in lostMessages) {
						var context = new JObject ();
						context ["message_type"] = new JValue ("STORE_LOST_MESSAGE");
						context ["remaining_messages_count"] = remainingMessages.Count;
						context ["message"] = lostMessage.ToString ();
						publishingQueue.Publish (context.ToString());
						remainingMessages.ElementAt (0).Remove ();
						backup.ReplaceContent (remainingMessages);
					}
					backup.ClearContent ();
				} catch (Exception e) {
					Mvx.Error ("Error when sending lost messages: " + e.ToString ());
				}
			});
		}

		object runLock = new object ();

		ManualResetEvent _sleep = new ManualResetEvent(false);

		void Sleep(TimeSpan delay)
		{
			_sleep.WaitOne(delay);
		}
	}
}
