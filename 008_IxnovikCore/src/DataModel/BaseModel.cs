using System;
using CustomForms.Core.Extensions;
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

        public virtual void Save(bool sync = true, bool forceCreate = false)
        {
            ModificationTimestamp = DateTime.Now;

            // Must be worked out before conn.Save assigns LocalId, otherwise a new row would
            // always be queued as an update.
            var isCreate = LocalId == 0 || forceCreate;
            using (var conn = IxnovikDatabase.GetConnection())
            {
                // Row save and queue entry commit together, so a record is never queued without
                // being stored, or stored without being queued when sync is set.
                using (var transaction = conn.BeginTransaction())
                {
                    conn.Save(this);

                    if (sync)
                    {
                        PublishingMessagesQueue.Add(this, isCreate, conn);
                    }
                    transaction.Commit();
                }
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

        public void Sync(IxnovikDatabase conn, bool forceCreate = false)
        {
            // Uses the current LocalId, so a record already saved is queued as an update unless
            // forceCreate is set.
            var isCreate = LocalId == 0 || forceCreate;
            PublishingMessagesQueue.Add(this, isCreate, conn);
        }
    }
}
