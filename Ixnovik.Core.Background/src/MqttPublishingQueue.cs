/*
 * Publishes queued outgoing messages to the MQTT broker and clears entries the broker
 * acknowledges. Publish reads pending queue ids, re-fetches each entry and builds its payload in
 * Prepare, either as plain message text or as an entity re-serialized with current global keys
 * plus a transaction UUID. It then sends the payload and stores the broker message id on the
 * entry. HandleMessagePublished matches that id on acknowledgement and unregisters entries whose
 * model expects no response, while the others wait for the response handled by the receiving pool.
 * Publish keeps an idle event reset while it runs, which WaitStop waits on.
 */
using System;
using Mqtt.Plugin.M2Mqtt;
using Ixnovik.Core.DataModel;
using System.Threading;
using Newtonsoft.Json;
using Ixnovik.Core.Background.Communication.RemoteModels;
using Newtonsoft.Json.Linq;
using Cirrious.CrossCore;
using Ixnovik.Core.DataModel.Serializers;
using SQLite;
using Microsoft.AppCenter.Crashes;
using Ixnovik.Core.DataModel.DataIntegrity;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core.Background
{
	public class MqttPublishingQueue:IDisposable
	{
		/// <summary>
		/// Ties a queue row to its payload text and, for entities, the deserialized object; Object
		/// stays null for plain messages.
		/// </summary>
		class PublishingItem
		{
			public PublishingMessagesQueue Item { get; set; }
			public string Message { get; set; }
            public IDualPrimaryKey Object { get; set; }
		}

	    /// <summary>
	    /// Cap on unacknowledged publishes; with 7 pending in the client, a Publish call sends at
	    /// most 3.
	    /// </summary>
	    private const int MaxPendingPublishes = 10;

		IMqttClient MqttClient;

		public event EventHandler Publishing;

		/// <summary>
		/// Both are passed unchanged to every client publish, so they must be set before Publish
		/// runs.
		/// </summary>
		public byte Qos { get; set; }
		public string Topic { get; set; }

        ManualResetEvent idleEvent = new ManualResetEvent (true);

		public MqttPublishingQueue (IMqttClient mqttClient)
		{
			MqttClient = mqttClient;
			MqttClient.MessagePublished += HandleMessagePublished;
		}
        
		internal void ReloadSettings ()
		{
		}


		public int Publish()
		{
			idleEvent.Reset ();
			try
			{
				var payload = PublishingMessagesQueue.GetItemsIdsToPublish ();

				// Slots left before the client's pending count reaches MaxPendingPublishes; zero
				// or less, or an empty queue, returns 0 without raising Publishing.
				int freeChannels = (MaxPendingPublishes - MqttClient.PendingPublishesCount);

                if (freeChannels < 1 || payload.Count < 1)
                {
                    return 0;
                }

                Publishing?.Invoke(this, EventArgs.Empty);
            
				// Counts only successful sends, so a failed send does not use up a free slot.
				int sentMessages = 0;
				// Last keep-alive sent in this pass; it triggers the retry search after the loop.
				PublishingItem keepAliveItem = null;
          
                foreach (var ids in payload)
                {
                    //we get again because the item may have been removed before we could publish it

                    var item = PublishingMessagesQueue.Get(ids);

                    var preparedItem = Prepare(item);
                    if (preparedItem != null)
                    {
                        try
                        {
                            Send(preparedItem);
                            sentMessages++;
                            if (preparedItem.Object is KeepAliveInfo)
                            {
                                keepAliveItem = preparedItem;
                            }
                        }
                        catch (Exception ex)
                        {
                            Mvx.Error("Could not send message: " + ex.ToString());
                        }

                        // Checked after every prepared entry; with 3 free slots the loop ends
                        // after the third successful send.
                        if ((freeChannels - sentMessages) < 1)
                        {
                            //no more room for messages!
                            break;
                        }
                    }
                }

                SearchRetrials(keepAliveItem);

                return sentMessages;
			}
			finally
			{
				// Every return and every exception sets the event again, otherwise WaitStop would hang.
				idleEvent.Set ();
			}
		}

		private PublishingItem Prepare(PublishingMessagesQueue item)
		{
			PublishingItem preparedItem;
			try 
            {
				if (item.ObjectLocalId == 0 && String.IsNullOrEmpty (item.ObjectClassName)) {
					//Not an entity. It's just a message.
					Mvx.Trace ("MqttPublishingQueue.Prepare - Added entry:{0} payload:{1}", item.Id, item.ObjectState);

					preparedItem = new PublishingItem () { Item = item, Message = item.ObjectState };
				} else {
					Mvx.Trace ("MqttPublishingQueue.Prepare - Added entry:{0} class:{1} localId:{2}", item.Id, item.ObjectClassName, item.ObjectLocalId);

					var remoteModel = GetRemoteModel(item.ObjectClassName);

					var element = JsonEntitySerializer.Deserialize (item.ObjectState, remoteModel.LocalModel);
					if (element == null)
					{
                        Crashes.TrackError(new Exception("Entity was deserialized as null"));
						// A null entity can never be sent, so the entry is dropped rather than
						// retried.
						PublishingMessagesQueue.Unregister (item);
						return null;
					}
                    
					// Loads the current global id and global foreign keys from the database into
					// the entity before serialization.
					FixModel (element);

					// Returning null here keeps the entry queued for a later Publish.
					if (!CanPublish(item, element))
					{
						Mvx.Error ("Entity not valid yet.");
						return null;
					}
						
                    JObject json = remoteModel.Serialize(element);

					// The receiving pool reads this UUID from the echoed model to unregister the
					// entry.
					json.Add ("transaction_uuid", item.TransactionUuid);

					preparedItem = new PublishingItem () { Item = item, Message = json.ToString (Formatting.None), Object = element };
				}
			}
			catch (JsonSerializationException ex)
			{
				Mvx.Error ("MqttPublishingQueue.Prepare - failure preparing object for delivery: " + ex.ToString ());
				Crashes.TrackError (ex);
				preparedItem = null;
			}
			catch (NullReferenceException ex)
			{
				Mvx.Error ("MqttPublishingQueue.Prepare - failure preparing object for delivery: " + ex.ToString ());
				Crashes.TrackError (ex);
				preparedItem = null;
			}
			return preparedItem;
		}

		private void Send (PublishingItem x)
		{
			Mvx.Trace ("MqttPublish - publishing: class:{0} localId:{1}", x.Item.ObjectClassName, x.Item.ObjectLocalId);

			using (var conn = IxnovikDatabase.GetConnection ())
			{
				// HandleMessagePublished finds the row by this id when the client reports the
				// publish.
				ushort messageId = Publish (x.Message);
				x.Item.MessageId = messageId;
				x.Item.WasPublishedToBroker = true;
				x.Item.LastPublishDate = DateTime.Now;

				conn.Update (x.Item);
			}
		}

		private void SearchRetrials(PublishingItem item)
		{
			if (item != null) {
				var keepAliveInfo = item.Object as KeepAliveInfo;
				if (keepAliveInfo != null)
				{
				    Mvx.Trace("MqttPublish - searching retrials");

				    // For a keep-alive timestamp T and period P, entries older than T minus P are
				    // retried.
				    DateTime retrialOlderThan = keepAliveInfo.ModificationTimestamp - Constants.Services.KeepAlivePeriod;
				    PublishingMessagesQueue.RetryOlderEntries (retrialOlderThan);
				}
			}
		}

		#region Serialization

		private IRemoteModel GetRemoteModel(string typeName)
		{
			return RemoteModelSet.Instance.GetByLocalModelTypeName (typeName);
		}

		private void FixModel(IDualPrimaryKey element)
		{
			using (var conn = IxnovikDatabase.GetConnection ()) 
			{
				DualKeyHelper.ReloadGlobalId (conn, element);
				DualKeyHelper.CoupleGlobalForeignKeysInMemory (conn, element);
			}
		}

		#endregion

		public ushort Publish(string message)
		{
			return MqttClient.Publish (Topic, message, Qos);
		}

		private bool CanPublish(PublishingMessagesQueue item, IDualPrimaryKey element)
		{
			// Updates need the server's global id first; creates only need ValidationSet approval.
			if (!item.IsCreating && element.GlobalId == 0)
			{
				Mvx.Trace("Message is Update and Global Id was not received.");
				return false;
			}
			return ValidationSet.Instance.CanPublish(element);
		}

        private void HandleMessagePublished(object sender, MessagePublishedArgs e)
        {
            using (var conn = IxnovikDatabase.GetConnection())
            {
                var queuedMessages = conn.Table<PublishingMessagesQueue>().Where(x => x.MessageId == e.MessageId).Evaluate();
                foreach (var queuedMessage in queuedMessages)
                {
                    Mvx.Trace("MqttPublish - {0} id {1} published w/ msgid {2}", queuedMessage.ObjectClassName, queuedMessage.ObjectLocalId, e.MessageId);

                    // Entries expecting a response stay queued until SaveResponse on the receiving
                    // side unregisters them.
                    if (!IsResponseExpected(queuedMessage.ObjectClassName))
                    {
                        PublishingMessagesQueue.Unregister(queuedMessage);
                    }
                }
            }
        }

		private bool IsResponseExpected(string entityType)
		{
			var remoteModel = RemoteModelSet.Instance.GetByLocalModelTypeName (entityType);
			return remoteModel.ExpectsPublishResponse;
		}

		public void WaitStop()
        {
            // Returns at once when no Publish call is running.
            idleEvent.WaitOne();
		}
     
		public void Dispose()
		{
			MqttClient.MessagePublished -= HandleMessagePublished;
		}
	}
}
