/*
 * Keeps an outbox of entity snapshots awaiting publication: Add serializes an entity to JSON and
 * inserts a row with a fresh transaction GUID and the publish flag cleared. Readers take the
 * oldest unpublished row per entity, then remove rows through Unregister. The Retry methods clear
 * WasPublishedToBroker so published rows are offered again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Plugins.File;
using Ixnovik.Core.DataModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Ixnovik.Core.DataModel.Serializers;

namespace Ixnovik.Core.DataModel
{
    public class PublishingMessagesQueue
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int ObjectLocalId { get; set; }
        public string ObjectClassName { get; set; }
        public bool IsCreating { get; set; }
        public string ObjectState { get; set; }

        public int MessageId { get; set; }

        public string TransactionUuid {get; set; }

        public bool WasPublishedToBroker { get; set; }
        public DateTime LastPublishDate { get; set; }

        /// <summary>
        /// Rows inserted through Add keep MessageId -1, since its object initializer runs after
        /// this constructor and does not set it.
        /// </summary>
        public PublishingMessagesQueue()
        {
            MessageId = -1;
        }

        public static void Add(IDualPrimaryKey entity, bool isCreating)
        {
            using (var connection = IxnovikDatabase.GetConnection())
            {
                PublishingMessagesQueue.Add (entity, isCreating, connection);
            }
        }

        /// <summary>
        /// Inserts through the caller's connection instead of opening one. Each call gets a new
        /// GUID, so enqueuing the same entity twice gives two distinct rows.
        /// </summary>
        public static void Add(IDualPrimaryKey entity, bool isCreating, IxnovikDatabase conn)
        {
            var serializedEntity = JsonEntitySerializer.Serialize (entity);

            conn.Insert (new PublishingMessagesQueue {
                ObjectLocalId = entity.LocalId,
                ObjectClassName = entity.GetType ().Name,
                IsCreating = isCreating,
                ObjectState = serializedEntity,
                TransactionUuid = Guid.NewGuid().ToString(),
                WasPublishedToBroker = false,
                LastPublishDate = DateTime.MinValue,
            });
        }

        /// <summary>
        /// True when any row matches class, id and create flag, whether or not it has been
        /// published yet.
        /// </summary>
        public static bool IsEnqueued(string className, int localId, bool isCreating)
        {
            using (var connection = IxnovikDatabase.GetConnection())
            {
                var query = "select count(*) from PublishingMessagesQueue where ObjectLocalId = ? and ObjectClassName = ? and IsCreating = ? ";
                return connection.ExecuteScalar<int> (query, localId, className, isCreating) > 0;
            }
        }

		public static bool IsAwaiting(IDualPrimaryKey entity)
		{
			return IsAwaiting (entity.GetType ().Name, entity.LocalId);
		}

		/// <summary>
		/// Like IsEnqueued but ignores IsCreating: any queued row for the entity counts.
		/// </summary>
		public static bool IsAwaiting(String entityClassName, int localId)
		{
			using (var connection = IxnovikDatabase.GetConnection())
			{
				var pending = connection.Table<PublishingMessagesQueue>()
					.Where( b => b.ObjectLocalId == localId && b.ObjectClassName == entityClassName)
					.Evaluate();

				return pending.Count () > 0;
			}
		}

		public static List<PublishingMessagesQueue> GetAwaiting(String entityClassName)
		{
			using (var connection = IxnovikDatabase.GetConnection())
			{
				return connection.Table<PublishingMessagesQueue>()
					.Where( b => b.ObjectClassName == entityClassName)
					.Evaluate();
			}
		}

        /// <summary>
        /// The subquery keeps only the lowest Id per class and local id; the outer filter drops it
        /// if already published. Example: Phone 7 has row 5 marked published and row 9 unpublished;
        /// nothing for Phone 7 is returned until row 5 is unregistered or reset.
        /// </summary>
        public static List<PublishingMessagesQueue> GetItemsToPublish()
        {
            using (var connection = IxnovikDatabase.GetConnection())
            {
                return connection.Query<PublishingMessagesQueue> (@"
                    SELECT * FROM PublishingMessagesQueue
                    WHERE Id in (select min(Id) from PublishingMessagesQueue group by ObjectClassName, ObjectLocalId)
                    AND WasPublishedToBroker = 0
                    ORDER BY Id ASC
                ");
            }
        }

        /// <summary>
        /// Projection with only Id, so GetItemsIdsToPublish reads ids without loading the JSON
        /// snapshots.
        /// </summary>
        public class IdOnlyEntry {
            public int Id {get; set;}
        }

        /// <summary>
        /// Same selection and order as GetItemsToPublish; pair each id with Get to load rows one by
        /// one.
        /// </summary>
        public static List<IdOnlyEntry> GetItemsIdsToPublish()
        {
            using (var connection = IxnovikDatabase.GetConnection())
            {
                return connection.Query<IdOnlyEntry> (@"
                    SELECT Id FROM PublishingMessagesQueue
                    WHERE Id in (select min(Id) from PublishingMessagesQueue group by ObjectClassName, ObjectLocalId)
                    AND WasPublishedToBroker = 0
                    ORDER BY Id ASC
                ");
            }
        }

        /// <summary>
        /// Returns null when the row has been removed since its id was read.
        /// </summary>
        public static PublishingMessagesQueue Get(IdOnlyEntry entry)
        {
            using (var connection = IxnovikDatabase.GetConnection())
            {
                return connection.Table<PublishingMessagesQueue>()
                  .Where (b => b.Id == entry.Id)
                  .Evaluate ().FirstOrDefault ();
            }
        }

        public static void Unregister(PublishingMessagesQueue q)
        {
            using (var connection = IxnovikDatabase.GetConnection())
            {
                connection.Delete (q);
            }
        }

        /// <summary>
        /// Matches class, local id and transaction GUID, so only that exact snapshot is removed and
        /// newer rows for the entity stay queued. Returns the match, or null.
        /// </summary>
        public static PublishingMessagesQueue Unregister(IDualPrimaryKey entity, string transactionUuid, IxnovikDatabase conn)
        {
            var entityClassName = entity.GetType ().Name;
            var q = conn.Table<PublishingMessagesQueue>()
              .Where (b => b.ObjectLocalId == entity.LocalId && b.ObjectClassName == entityClassName && b.TransactionUuid == transactionUuid)
              .EvaluateOne ();
                
            if (q != null && q.Id > 0) {
                conn.Delete (q);
            }

            return q;
        }

        /// <summary>
        /// Clears the published flag on every row with a lower Id than q, across all entities.
        /// Example: q.Id 12 with rows 4 and 10 published resets both.
        /// </summary>
        public static void RetryPriorEntries(PublishingMessagesQueue q, IxnovikDatabase conn)
        {
            var retriedCount = conn.Execute ("UPDATE PublishingMessagesQueue SET WasPublishedToBroker = 0 WHERE Id < ? AND WasPublishedToBroker = 1", q.Id);
            if (retriedCount > 0) {
                Mvx.Trace("Will retry {0} messages", retriedCount);
            }
        }

        /// <summary>
        /// Resets published rows last published before priorTo, or with no date; newer ones keep
        /// waiting.
        /// </summary>
        public static void RetryOlderEntries(DateTime priorTo)
        {
            using (var connection = IxnovikDatabase.GetConnection())
            {
                var retriedCount = connection.Execute ("UPDATE PublishingMessagesQueue SET WasPublishedToBroker = 0 WHERE (LastPublishDate IS NULL OR LastPublishDate < ?) AND WasPublishedToBroker = 1", priorTo);
                if (retriedCount > 0) {
                    Mvx.Trace("Will retry {0} messages", retriedCount);
                }
            }
        }

        public static void RetryAll()
        {
            using (var connection = IxnovikDatabase.GetConnection())
            {
                var retriedCount = connection.Execute ("UPDATE PublishingMessagesQueue SET WasPublishedToBroker = 0 WHERE WasPublishedToBroker = 1");
                if (retriedCount > 0) {
                    Mvx.Trace("Will retry {0} messages", retriedCount);
                }
            }
        }

		public static long Count {
			get {
				using (var connection = IxnovikDatabase.GetConnection()) {
					return connection.ExecuteScalar<long>("SELECT COUNT(*) FROM PublishingMessagesQueue");
				}
			}
		}
    }

}
