/*
 * Wraps one static SQLite connection shared by every instance: GetConnection builds a new wrapper
 * on each call, but only the first one opens the connection. Most calls run under the static Lock,
 * which DatabaseTransaction holds from BEGIN until Dispose and the Evaluate extensions take while
 * reading queries, so one thread uses the connection at a time. Save inserts or updates a dual-key
 * record after DualKeyHelper prepares it, then publishes a type-specific message through the
 * MvvmCross messenger, at once or, inside a transaction, after DatabaseTransaction.Commit calls
 * TriggerDeferedPostSaveSignals.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Linq.Expressions;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Extensions;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;

using Ixnovik.Core.Messages;

namespace Ixnovik.Core.DataModel {
	public class IxnovikDatabase : IDisposable {
		/// <summary>
		/// Monitor locks are reentrant, so the thread holding this through an open
		/// DatabaseTransaction can still call the locked methods below, while other threads wait
		/// until that transaction is disposed.
		/// </summary>
		internal static object Lock { get; } = new object ();

		public const string DATABASE_FILENAME = "ixnovik.db";
		public class Int {
			public int Id { get; set; }
		}

		/// <summary>
		/// Static, so every wrapper instance and every transaction works on this one connection.
		/// </summary>
		internal static SQLiteConnection _connection;

		/// <summary>
		/// Resolves the file store on each call and places the file under its native path for ".";
		/// the wrapper is new each time, but the connection behind it is shared.
		/// </summary>
		public static IxnovikDatabase GetConnection () {
			var fileStore = Mvx.Resolve<IMvxFileStore>();
			var path = fileStore.PathCombine (fileStore.NativePath ("."), DATABASE_FILENAME);
			return new IxnovikDatabase (path);
		}

		/// <summary>
		/// Kept per instance: Save on this instance defers here, and only a transaction begun from
		/// this instance publishes the list on Commit; a rollback in Dispose leaves entries in
		/// place until the next Commit.
		/// </summary>
		private List<Tuple<object, bool>> deferedPostSaveSignals = new List<Tuple<object, bool>> ();

		IxnovikDatabase (string databaseFileName) {
			Initialize (databaseFileName);
		}

		void Initialize (string databaseFileName) {
			// The ?? keeps an existing connection, so the file name matters only the first time; a
			// later call with another path still gets the first database.
			_connection = _connection ?? new SQLiteConnection (new SQLiteConnectionString (databaseFileName, false, null));
		}

		public string DatabasePath {
			get {
				return _connection.DatabasePath;
			}
		}

		public bool IsInTransaction {
			get {
				return _connection.IsInTransaction;
			}
		}

		/// <summary>
		/// These settings live on the shared connection and so change it for every wrapper.
		/// </summary>
		public bool TimeExecution {
			get {
				return _connection.TimeExecution;
			}
			set {
				_connection.TimeExecution = value;
			}
		}

		public bool Trace {
			get {
				return _connection.Trace;
			}
			set {
				_connection.Trace = value;
			}
		}

		/// <summary>
		/// Blocks until the lock is free and keeps it until the transaction is disposed, so the
		/// caller must dispose it, normally with using, and Commit before that or the work is
		/// rolled back.
		/// </summary>
		public DatabaseTransaction BeginTransaction () {
			return new DatabaseTransaction (this, _connection);
		}

		/// <summary>
		/// Only building the command is locked; running it later happens outside the lock.
		/// </summary>
		public SQLiteCommand CreateCommand (string cmdText, params object[] ps) {
			lock ( Lock ) {
				return _connection.CreateCommand (cmdText, ps);
			}
		}

		public CreateTableResult CreateTable<T> () {
			lock ( Lock ) {
				return _connection.CreateTable<T> ();
			}
		}

		/// <summary>
		/// The lock covers only creating the lazy sequence; rows are read when it is enumerated,
		/// which is locked only through Evaluate.
		/// </summary>
		public IEnumerable<object> DeferredQuery (TableMapping map, string query, params object[] args) {
			lock ( Lock ) {
				return _connection.DeferredQuery (map, query, args);
			}
		}

		public IEnumerable<T> DeferredQuery<T> (string query, params object[] args) where T : new() {
			lock ( Lock ) {
				return _connection.DeferredQuery<T> (query, args);
			}
		}

		public int Delete (object objectToDelete) {
			lock ( Lock ) {
				return _connection.Delete (objectToDelete);
			}
		}
		public int Delete<T> (object primaryKey) {
			lock ( Lock ) {
				return _connection.Delete<T> (primaryKey);
			}

		}
		/// <summary>
		/// Truncates a table.
		/// </summary>
		/// <param name="tableName">Table name.</param>
		public int DeleteAll (string tableName) {
			lock ( Lock ) {
				// Doubles any double quote inside the name so it stays one quoted identifier, e.g.
				// My"T becomes "My""T".
				return _connection.Execute (string.Format ("DELETE FROM \"{0}\"", tableName?.Replace ("\"", "\"\"")));
			}
		}
		public int DropTable<T> () {
			lock ( Lock ) {
				return _connection.DropTable<T> ();
			}
		}

		/// <summary>
		/// Thread-safe version of SQLiteConnection.Execute
		/// </summary>
		/// <param name="query"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		public int Execute (string query, params object[] args) {
			lock ( Lock ) {
				return _connection.Execute (query, args);
			}
		}

		/// <summary>
		/// Thread-safe version of SQLiteConnection.ExecuteScalar
		/// </summary>
		/// <param name="query"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		public T ExecuteScalar<T> (string query, params object[] args) {
			lock ( Lock ) {
				return _connection.ExecuteScalar<T> (query, args);
			}
		}

		/// <summary>
		/// Use with caution. If the T item also has a dual primary key, it may 
		/// replace the object that exists in memory.
		/// </summary>
		public T Find<T> (object pk) where T : new () {
			lock ( Lock ) {
				return _connection.Find<T> (pk);
			}
		}

		public object Find (object pk, TableMapping map) {
			lock ( Lock ) {
				return _connection.Find (pk, map);
			}
		}

		public TableMapping GetMapping (Type type) {
			return _connection.GetMapping (type);
		}

		public int Insert (object obj, string extra) {
			lock ( Lock ) {
				return _connection.Insert (obj, extra);
			}
		}

		public int Insert (object obj, string extra, Type objType) {
			lock ( Lock ) {
				return _connection.Insert (obj, extra, objType);
			}
		}

		public int Insert (object obj, Type objType) {
			lock ( Lock ) {
				return _connection.Insert (obj, objType);
			}
		}

		public int Insert (object obj) {
			lock ( Lock ) {
				return _connection.Insert (obj);
			}
		}

		/// <summary>
		/// The lock is held for the whole batch, including the transaction InsertAll opens when
		/// beginTransaction is true.
		/// </summary>
		public int InsertAll (IEnumerable objects, bool beginTransaction = true) {
			lock ( Lock ) {
				return _connection.InsertAll (objects, beginTransaction);
			}
		}

		public int Update (object obj, Type objType) {
			lock ( Lock ) {
				return _connection.Update (obj, objType);
			}
		}

		public int Update (object obj) {
			lock ( Lock ) {
				return _connection.Update (obj);
			}
		}

		/// <summary>
		/// Use with caution. If type T has a dual primary key and it's being replaced,
		/// it may replace existing references in memory.
		/// </summary>
		public List<T> Query<T> (string query, params object[] args) where T : new () {
			lock ( Lock ) {
				return _connection.Query<T> (query, args);
			}
		}

		public List<object> Query (TableMapping map, string query, params object[] args) {
			lock ( Lock ) {
				return _connection.Query (map, query, args);
			}
		}

		[Obsolete]
		public void RunInTransaction (Action action) {
			throw new NotSupportedException ("Do not use RunInTransaction method, instead use BeginTransaction");
		}

		/// <summary>
		/// WARNING: Use this object to filter stuff but don't use it to execute linq evaluations in the UI thread as there's no locking, instead use
		/// Query, Count, Find and such or the self-contained Evaluate, EvaluateOne, EvaluateLastOne
		/// </summary>
		public TableQuery<T> Table<T> () where T : new () {
			return _connection.Table<T> ();
		}

		public T GetWithChildren<T> (object pk) where T : new () {
			lock ( Lock ) {
				return _connection.GetWithChildren<T> (pk);
			}
		}

		/// <summary>
		/// The ref is never reassigned; related rows are loaded into the object passed in.
		/// </summary>
		public void GetChildren<T> (ref T element) where T : new () {
			lock ( Lock ) {
				_connection.GetChildren (element);
			}
		}

		public void GetChild<T> (ref T element, string relationshipProperty) {
			lock ( Lock ) {
				_connection.GetChild (element, relationshipProperty);
			}
		}

		public void GetChild<T> (ref T element, PropertyInfo relationshipProperty) {
			lock ( Lock ) {
				_connection.GetChild (element, relationshipProperty);
			}
		}

		/// <summary>
		/// Uses sqlite-net Get, which throws when no row has that key, unlike GetByGlobalId, which
		/// returns default.
		/// </summary>
		public T GetByLocalId<T> (int LocalId) where T : IDualPrimaryKey, new () {
			lock ( Lock ) {
				return _connection.Get<T> (LocalId);
			}
		}

		/// <summary>
		/// Filters on GlobalId without the lock and takes it only in EvaluateOne; if rows share a
		/// GlobalId, the first one read is returned.
		/// </summary>
		public T GetByGlobalId<T> (int GlobalId) where T : IDualPrimaryKey, new () {
			var q = Table<T> ();
			var e = q.Where (element => element.GlobalId == GlobalId);
			return e.EvaluateOne<T> ();
		}

		/// <summary>
		/// Counting runs the query under the lock, which building it through Table&lt;T&gt;() does
		/// not.
		/// </summary>
		public int Count<T> (TableQuery<T> query) where T : IDualPrimaryKey, new () {
			lock ( Lock ) {
				return query.Count ();
			}
		}

		/// <summary>
		/// Inserts when LocalId is below 1, otherwise updates; the dual key is reloaded (doResolve) and
		/// references coupled first so the record in memory matches the stored row.
		/// </summary>
		public void Save (IDualPrimaryKey element, bool doResolve = true) {
			var ele_type = element.GetType ();

			// Skipped when doResolve is false, leaving the keys as the caller set them.
			if ( doResolve )
				DualKeyHelper.ReloadDualPrimaryKey (this, element, ele_type);

			// Couple references in-memory
			DualKeyHelper.CoupleReferencesInMemory (this, element, ele_type);

			bool created;
			// With an auto-increment LocalId such as Goal's, LocalId 0 inserts and sqlite-net
			// writes the new key back into the object; LocalId 5 updates the row with key 5 using
			// the runtime type's mapping.
			if ( element.LocalId < 1 ) {
				Insert (element);
				created = true;
			} else {
				Update (element, ele_type);
				created = false;
			}

			// Publish saved data
			if ( _connection.IsInTransaction )
				DeferPostSave (element, created);
			else
				PostSaveSignal (element, created);
		}

		/// <summary>
		/// Maps the saved object's type to a message; the checks are independent ifs, so the last
		/// match wins, and a type not listed, or an object that is not IDualPrimaryKey, publishes
		/// nothing.
		/// </summary>
		static void PostSaveSignal (object obj, bool created) {
			var elem = obj as IDualPrimaryKey;
			var pub = Mvx.Resolve<IMvxMessenger> ();

			// Now there's a dependency from DataModel on Core.Messages
			MvxMessage msg = null;

			if ( elem is AccountWorkingDay )
				msg = new BaseModelMessage (elem, created);

			if ( elem is Address )
                msg = new BaseModelMessage (elem, created);

			if ( elem is Appointment )
				msg = new AppointmentMessage (elem as Appointment, created);

			if ( elem is Company )
				msg = new CompanyMessage (elem as Company, created);

			if ( elem is CompanyPermission )
				msg = new BaseModelMessage (elem, created);

			if ( elem is Contact )
				msg = new ContactMessage (elem as Contact, created);

			if ( elem is Email )
				msg = new BaseModelMessage (elem, created);

			if ( elem is KeepAliveInfo )
                msg = new BaseModelMessage (elem, created);

			if ( elem is Note )
                msg = new BaseModelMessage (elem, created);

			if ( elem is Opportunity )
				msg = new OpportunityMessage (elem as Opportunity, created);

			if ( elem is OpportunityInvite )
				msg = new OpportunityInviteMessage (elem as OpportunityInvite, created);

			if ( elem is Phone )
                msg = new BaseModelMessage (elem, created);

			if ( elem is PhoneCall )
				msg = new PhoneCallMessage (elem as PhoneCall, created);

			if ( elem is Proposal )
				msg = new ProposalMessage (elem as Proposal, created);

			if ( elem is ProposalAppraisal )
                msg = new BaseModelMessage (elem, created);

			if ( elem is Scheduling )
				msg = new SchedulingMessage (elem as Scheduling, created);

			if ( elem is SendEmail )
                msg = new BaseModelMessage (elem, created);

			if ( elem is Suggestion )
                msg = new BaseModelMessage (elem, created);

            if ( elem is Tag )
                msg = new BaseModelMessage (elem, created);

			if ( elem is TagAttribution )
				msg = new TagAttributionMessage (elem as TagAttribution, created);

			if ( elem is UserBreakInfo )
				msg = new UserBreakInfoMessage (elem as UserBreakInfo, created);

			if ( elem is UserInOfficeEvent )
                msg = new BaseModelMessage (elem, created);

			if ( elem is Visit )
				msg = new VisitMessage (elem as Visit, created);

			if ( elem is CustomFormData )
				msg = new CustomFormDataMessage (elem as CustomFormData, created);

			if ( elem is GoalAttributionStats )
				msg = new GoalAttributionStatsMessage (elem as GoalAttributionStats, created);

			if ( elem is UnlockedAchievement )
				msg = new UnlockedAchievementMessage (elem as UnlockedAchievement, created);

			// Testing
			if ( elem is DummyModel )
				msg = new BaseModelMessage (elem, created);

			if ( msg != null )
				pub.Publish (msg);
		}

		void DeferPostSave (object obj, bool created) {
			deferedPostSaveSignals.Add (new Tuple<object, bool> (obj, created));
		}

		/// <summary>
		/// The finally clears the list even if a subscriber throws, so signals after the failing
		/// one are dropped rather than kept for later.
		/// </summary>
		internal void TriggerDeferedPostSaveSignals () {
			try {
				foreach ( var signal in deferedPostSaveSignals ) {
					PostSaveSignal (signal.Item1, signal.Item2);
				}
			} finally {
				ClearDeferedPostSaveSignals ();
			}
		}

		internal void ClearDeferedPostSaveSignals () {
			deferedPostSaveSignals.Clear ();
		}

		/// <summary>
		/// Takes and releases the lock with an empty body, which only waits for the current holder,
		/// such as an open transaction; the connection stays open.
		/// </summary>
		public void Close () {
			lock ( Lock ) {
			}
		}

		/// <summary>
		/// Empty, so using blocks around GetConnection release nothing and the shared connection
		/// stays open.
		/// </summary>
		public void Dispose () {
		}

	}
}
