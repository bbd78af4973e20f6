/*
 * Prepares the publishing queue for transaction-based sync in two passes: Purge deletes rows that
 * have a MessageId but no TransactionUuid, then Migrate gives each row lacking both a new
 * TransactionUuid and marks it unpublished.
 */
using Ixnovik.Core.DataModel;

namespace Ixnovik.Core.Migrations
{
	public class Mg007SyncTransactions : IDbMigration
	{
		public void Run (Ixnovik.Core.DataModel.IxnovikDatabase conn)
		{
			Purge(conn);
			Migrate(conn);
		}

		private void Purge(IxnovikDatabase conn)
		{
			conn.Execute("DELETE FROM PublishingMessagesQueue WHERE MessageId IS NOT NULL AND TransactionUuid IS NULL");
		}

		private void Migrate(IxnovikDatabase conn)
		{
			var records = conn.Query<PublishingMessagesQueue>("SELECT * FROM PublishingMessagesQueue WHERE MessageId IS NULL AND TransactionUuid IS NULL");

			foreach(var record in records)
			{
				// Each row gets its own freshly generated GUID string.
				conn.Execute("UPDATE PublishingMessagesQueue SET TransactionUuid = ?, WasPublishedToBroker = ? WHERE Id = ?", new object[]{ System.Guid.NewGuid().ToString(), false, record.Id });
			}
		}
	}
}
