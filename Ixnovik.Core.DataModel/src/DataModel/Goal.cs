/*
 * Minimal goal record holding only the local auto-increment key and an indexed global id.
 */
using SQLiteNetExtensions.Attributes;
using SQLite;

namespace Ixnovik.Core.DataModel {
	public class Goal : IDualPrimaryKey {
		public Goal () {
		}

		[PrimaryKey, AutoIncrement]
		public int LocalId { get; set; }

		[Indexed]
		public int GlobalId { get; set; }
	}
}
