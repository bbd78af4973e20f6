using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using CustomForms.Core.Extensions;
using Ixnovik.Core.DataModel.DataIntegrity;
using SQLite;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
    /// <summary>
    /// Base for every stored record: each row carries a local autoincrement key and a separate
    /// global id, and is soft-deleted through WasDeleted rather than removed.
    /// </summary>
    public class BaseModel : IDualPrimaryKey, IDataModelField
    {
        [PrimaryKey, AutoIncrement]
        public int LocalId { get; set; }

        [Indexed]
        public int GlobalId { get; set; }

        [ForeignKey(typeof(Account))]
        public int LocalAccountId { get; set; }

        [Indexed]
        public int GlobalAccountId { get; set; }

        [ManyToOne("LocalAccountId")]
        public Account Account { get; set; }

        public DateTime ModificationTimestamp { get; set; }

        [Indexed]
        public bool WasDeleted { get; set; }

        /// <summary>
        /// Computed from the publishing queue on each read, so it is excluded from the table, the
        /// serializer and JSON output.
        /// </summary>
        [Ignore]
        [IgnoreSerialization]
        [JsonIgnore]
        public bool IsSynchronized => !PublishingMessagesQueue.IsAwaiting(this);

        object IDataModelField.Id => GlobalId;

        public BaseModel()
        {
            WasDeleted = false;
            ModificationTimestamp = DateTime.Now;
        }

        public override bool Equals(object obj)
        {
            // Anything that is not a BaseModel is compared as a global id, so a record equals 5
            // when its GlobalId is 5; Convert.ToInt32 throws on values it cannot convert.
            if (!(obj is BaseModel)) return GlobalId == Convert.ToInt32(obj);
            return base.Equals(obj);
        }

        /// <summary>
        /// sync and publish both queue the record for the server; notify raises its saved message;
        /// overrideChanged stamps the modification time; doResolve reloads its dual key from the
        /// stored row; saveChildren first saves the unsaved rows it points at and afterwards the
        /// unsaved rows pointing at it. Save never starts the sync itself (autoSync): callers do,
        /// through SyncService.PublishNow, once their saves are done.
        /// </summary>
        public virtual void Save(bool sync = true, bool forceCreate = false, bool saveChildren = false, bool doResolve = true,
            bool autoSync = false, bool publish = true, bool notify = true, bool overrideChanged = true)
        {
            if (overrideChanged)
                ModificationTimestamp = DateTime.Now;
            sync = sync && publish;
            if (saveChildren)
                SaveRelated(sync, parents: true);

            // Must be worked out before conn.Save assigns LocalId, otherwise a new row would
            // always be queued as an update.
            var isCreate = LocalId == 0 || forceCreate;
            using (var conn = IxnovikDatabase.GetConnection())
            {
                // Row save and queue entry commit together, so a record is never queued without
                // being stored, or stored without being queued when sync is set.
                using (var transaction = conn.BeginTransaction())
                {
                    conn.Save(this, doResolve);

                    if (sync)
                    {
                        PublishingMessagesQueue.Add(this, isCreate, conn);
                    }
                    if (!notify)
                        conn.ClearDeferedPostSaveSignals();
                    transaction.Commit();
                }
            }
            if (saveChildren)
                SaveRelated(sync, parents: false);
        }

        /// <summary>
        /// Saves the related records not stored yet: the ones this record points at (parents), or
        /// the ones loaded in its other relationship properties.
        /// </summary>
        void SaveRelated(bool sync, bool parents)
        {
            var parentNames = DependencySet.Instance.GetByReferencingModel(GetType()).Select(d => d.ForeignObjectProperty?.Name).ToList();
            foreach (var property in GetType().GetRuntimeProperties())
            {
                if (parentNames.Contains(property.Name) != parents || !(property.IsDefined(typeof(ManyToOneAttribute))
                    || property.IsDefined(typeof(OneToOneAttribute)) || property.IsDefined(typeof(OneToManyAttribute))))
                    continue;
                var value = property.GetValue(this);
                foreach (var related in (value as IEnumerable)?.OfType<BaseModel>() ?? new[] { value as BaseModel })
                    if (related != null && related.LocalId == 0)
                        related.Save(sync);
            }
        }

        public virtual void Delete(IxnovikDatabase conn)
        {
            conn.Delete(this);
        }

        public void Sync(bool forceCreate = false)
        {
            using (var conn = IxnovikDatabase.GetConnection())
            {
                Sync(conn, forceCreate);
            }
        }

        /// <summary>
        /// Queues only this record: a visit's appointment is not queued with it, whether or not it
        /// was persisted (appointmentPersisted).
        /// </summary>
        public void Sync(IxnovikDatabase conn, bool forceCreate = false, bool appointmentPersisted = false)
        {
            // Uses the current LocalId, so a record already saved is queued as an update unless
            // forceCreate is set.
            var isCreate = LocalId == 0 || forceCreate;
            PublishingMessagesQueue.Add(this, isCreate, conn);
        }
    }
}
