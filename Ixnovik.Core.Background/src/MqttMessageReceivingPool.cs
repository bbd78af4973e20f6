/*
 * Turns incoming MQTT payloads into local database writes and setting changes. The constructor
 * subscribes to the client's MessageReceived event. Each payload goes through Receive, which
 * parses the JSON and dispatches on "message_type" to model saving, resync, key coupling or
 * settings. Model saves run under a lock inside a database transaction. A save whose sender is
 * this device completes its publishing-queue entry instead of storing the model as new data.
 * OnMessageReceived fires for every payload, OnModelReceived only for models from other devices,
 * and Dispose detaches from the client.
 */
using System;
using System.Linq;
using Mqtt.Plugin.M2Mqtt;
using Ixnovik.Core.DataModel;
using Newtonsoft.Json.Linq;
using Cirrious.CrossCore;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using Ixnovik.Core.Background.Communication.RemoteModels;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core.Background
{
    public class MqttMessageReceivingPool:IDisposable
	{
		public event Action<string> OnMessageReceived;
		public event Action<IDualPrimaryKey> OnModelReceived;

		IMqttClient MqttClient;

        string _currentDeviceId;
        /// <summary>
        /// Caches the id once it is non-empty; while IxnovikInfo yields null or empty, each read
        /// asks again.
        /// </summary>
        string CurrentDeviceId {
            get {
                if (string.IsNullOrEmpty(_currentDeviceId))
                {
                    _currentDeviceId = IxnovikInfo.DeviceId;
                }

                return _currentDeviceId;
            }
        }

        /// <summary>
        /// Read on every message; when it is false, Receive drops each non-empty payload without
        /// parsing it.
        /// </summary>
        protected bool SessionIsClean
        {
            get
            {
                return IxnovikInfo.GetSetting<bool>("session_is_clean");
            }
        }

        public MqttMessageReceivingPool (IMqttClient mqttClient)
		{
			MqttClient = mqttClient;
			MqttClient.MessageReceived += MessageReceived;
		}
        
		internal void ReloadSettings()
		{
		}

		private void OnReceived(string message)
		{
			OnMessageReceived?.Invoke(message);
		}
        
		/// <summary>
		/// Exceptions from Receive are logged and tracked but not rethrown, and the finally block
		/// still raises OnMessageReceived with the raw payload.
		/// </summary>
		private void MessageReceived(object sender, MessageReceivedArgs e)
		{
			Mvx.Trace ("MqttService.MessageReceived");
			try
			{
				Receive(e.Message, e.IsDuplicate);
			}
			catch(Exception ex) 
			{
				Mvx.Error("Error receiving message: "+ex.ToString());
				Crashes.TrackError (ex);
			} finally {
				OnReceived (e.Message);
			}
		}
		
		public void Receive(string message, bool isDuplicate)
		{
			if (string.IsNullOrEmpty (message))
			{
				throw new Exception ("Payload is empty");
			}
			if (!SessionIsClean) {
				return;
			}

			var jsonMessage = JObject.Parse (message);
			string messageType = jsonMessage.Value<string> ("message_type");

			if (messageType == MqttMessageType.MODEL_SAVE) {
				SaveModel(jsonMessage, isDuplicate);
			} else if (messageType == MqttMessageType.MODEL_RESYNC) {
				var resync = new ModelResync ();
				resync.Run (jsonMessage);
			} else if (messageType == MqttMessageType.COUPLE_DPK) {
				CoupleDualPrimaryKey(jsonMessage);
			} else if (messageType == MqttMessageType.CHANGE_SETTINGS)
			{
				SaveSettings((JObject)jsonMessage ["settings"]);
			} else if (messageType == MqttMessageType.CHANGE_ACCOUNT_SETTINGS) {
				// Account settings arrive as a model payload under "settings" and go through the
				// same parse, duplicate check and save path as MODEL_SAVE.
				SaveModel((JObject)jsonMessage ["settings"], isDuplicate);
			}
			else {
				Mvx.Error ("Unknown message type: {0}", messageType);
			}
		}

		/// <summary>
		/// Applies the properties one by one; an exception stops the loop, keeps the keys already
		/// applied and leaves DidReceiveRemoteSettings unset.
		/// </summary>
		private void SaveSettings(JObject settings)
		{
			try
			{
				foreach (var key in settings.Properties().Select (p => p.Name))
				{
					IxnovikSettings.ParseAndChangeSetting (key, settings [key].ToString ());
				}
				IxnovikSettings.DidReceiveRemoteSettings = true;

				Mvx.Trace ("SETTINGS received from server.");
			}
			catch (Exception ex)
			{
				Mvx.Error ("Error saving received settings: {0}", ex.ToString());
			}
		}

		/// <summary>
		/// Serializes SaveModel calls so concurrent callbacks cannot interleave a duplicate check
		/// with a write.
		/// </summary>
		object threadLock = new object();
        private void SaveModel(JObject json, bool isDuplicate)
		{
			lock (threadLock) {
                var deviceId = json.Value<string>("sender");

                Mvx.Trace("MqttReceive.ParseModel: receiving {0} gid:{1}", json.GetString("model"), json.GetString("pk"));

				var entity = ParseModel (json);
				if (!(entity is IDualPrimaryKey)) {
					throw new InvalidOperationException ("MqttReceive.SaveModel: Received a message of a unexpected type: " + (entity.GetType ().FullName));
				}
				var dpk = (IDualPrimaryKey)entity;
				// The lookup runs only for broker redeliveries; a stored row with the same
				// GlobalId and ModificationTimestamp means this version is already saved.
				if (isDuplicate && dpk is BaseModel && WasAlreadyReceived((BaseModel)dpk)) {
					Mvx.Trace("MqttReceive.SaveModel: Skipping duplicate message.");
					return;
				}

                Save(dpk, deviceId, json.Value<string>("transaction_uuid"));

                if (OnModelReceived != null && deviceId != CurrentDeviceId)
				{
                    OnModelReceived(dpk);
				}
			}
		}

        private object ParseModel(JObject json)
        {
            var remoteModelName = json.GetString("model");
            var remoteModel = RemoteModelSet.Instance.GetByRemoteModelName (remoteModelName);
            return remoteModel.Deserialize (json);
        }

		/// <summary>
		/// A message from this device is treated as the response to its own publish and is handled
		/// only when both keys are set, e.g. LocalId 5 and GlobalId 120. A model from any other
		/// sender is saved and references to it are coupled. Commit comes last, so a failing step
		/// leaves the transaction uncommitted.
		/// </summary>
		private void Save(IDualPrimaryKey entity, string deviceId, string transactionUuid)
        {
			using (var conn = IxnovikDatabase.GetConnection()) 
            {
				using (var trans = conn.BeginTransaction ())
                {
					if (deviceId == CurrentDeviceId)
                    {
						if (entity.LocalId > 0 && entity.GlobalId > 0)
						{
							SaveResponse (entity, transactionUuid, conn);
						}
					} else {
						conn.Save (entity);

                        DualKeyHelper.CoupleEntitiesReferencingTo(conn, entity);
                    }

					trans.Commit ();
				}
			}

		}

		/// <summary>
		/// Runs on the caller's connection and transaction in this order: store the global id,
		/// remove the queue entry matching the transaction UUID, relink rows referencing the
		/// entity, then delete it if ShouldDelete says so.
		/// </summary>
		private void SaveResponse(IDualPrimaryKey entity, string transactionUuid, IxnovikDatabase conn)
		{


			DualKeyHelper.UpdateGlobalId(entity, conn);

			UnregisterQueueEntry (entity, transactionUuid, conn);


			DualKeyHelper.CoupleEntitiesReferencingTo (conn, entity);

            if (entity is BaseModel && ShouldDelete(entity))
            {
                (entity as BaseModel).Delete(conn);
            }
		}

        bool ShouldDelete(IDualPrimaryKey entity)
        {
            if (entity is CustomFormDataMedia) return true;

            return false;
        }

		private void UnregisterQueueEntry(IDualPrimaryKey entity, string transactionUuid, IxnovikDatabase conn)
		{
			var queueEntry = PublishingMessagesQueue.Unregister (entity, transactionUuid, conn);
			if (queueEntry != null) 
			{
				PublishingMessagesQueue.RetryPriorEntries (queueEntry, conn);
			}
		}

		/// <summary>
		/// Opens its own connection outside the save transaction and takes the table name from the
		/// mapping of the runtime type.
		/// </summary>
		private bool WasAlreadyReceived(BaseModel entity)
		{
			using (var conn = IxnovikDatabase.GetConnection ()) 
			{
				string tableName = conn.GetMapping(entity.GetType ()).TableName;
				string query = string.Format ("select count(*) from {0} where GlobalId = ? and ModificationTimestamp = ? ", tableName);
				var count = conn.ExecuteScalar<int> (query, entity.GlobalId, entity.ModificationTimestamp);

				return (count > 0);
			}
		}

        /// <summary>
        /// Both ids must be at least 1, so internal_id 0 throws before any database work; every
        /// exception is tracked with the compact request JSON and not rethrown.
        /// </summary>
        private void CoupleDualPrimaryKey(JObject json)
        {
            try
            {
                var remoteModel = RemoteModelSet.Instance.GetByRemoteModelName(json.Value<string>("model"));
                var localId = json.Value<int>("internal_id");
                var globalId = json.Value<int>("global_id");

                if (localId < 1)
                {
                    throw new ArgumentException("local id should be gt 0");
                }
                if (globalId < 1)
                {
                    throw new ArgumentException("global id should be gt 0");
                }

                Mvx.Trace("Coupling {0} {1} {2}", remoteModel.RemoteModelName, localId, globalId);

                DualKeyHelper.UpdateGlobalId(remoteModel.LocalModel, localId, globalId);
                DualKeyHelper.CoupleEntitiesReferencingTo(remoteModel.LocalModel, localId);
            }
            catch (Exception ex)
            {
                var extra = new Dictionary<string, string>();
                extra["ModelResync"] = "Couple DPK failed";
                extra["request"] = json.ToString(Newtonsoft.Json.Formatting.None);
                Crashes.TrackError(ex, extra);
            }
        }

		public void WaitStop()
        {
            
		}
        
		public void Dispose()
		{
			// Removes only this pool's handler; the client itself is left as is.
			MqttClient.MessageReceived -= MessageReceived;
		}
	}
}
