using System;
using System.Threading;
using SQLite;

namespace Ixnovik.Core.DataModel {
	public class DatabaseTransaction : IDisposable {
		IxnovikDatabase Db;

		SQLiteConnection Connection { get; set; }
		bool Commited { get; set; }
		bool lockTaken;

		internal DatabaseTransaction (IxnovikDatabase db, SQLiteConnection connection) {
			Db = db;
			Connection = connection;
			// Lock taken before BEGIN so no other thread can use the shared connection
			// mid-transaction; released in Dispose, or at once when BEGIN fails.
			Monitor.Enter (IxnovikDatabase.Lock, ref lockTaken);
			try {
				Connection.BeginTransaction ();
			} catch {
				if ( lockTaken ) {
					Monitor.Exit (IxnovikDatabase.Lock);
					lockTaken = false;
				}
				throw;
			}
			Commited = false;
		}

		/// <summary>
		/// Deferred save signals fire after the commit succeeds; a second Commit throws.
		/// </summary>
		public void Commit () {
			if ( Commited )
				throw new InvalidOperationException ("Transaction is already commited");
			Connection.Commit ();
			Commited = true;

			// Trigger PostSave messages
			Db.TriggerDeferedPostSaveSignals ();
		}

		/// <summary>
		/// Dispose without Commit rolls back and drops nothing from the signal queue; the lock is
		/// released even when rollback throws.
		/// </summary>
		public void Dispose () {
			try {
				if ( !Commited )
					Connection.Rollback ();
			} finally {
				if ( lockTaken ) {
					Monitor.Exit (IxnovikDatabase.Lock);
				}
			}
		}
	}
}
