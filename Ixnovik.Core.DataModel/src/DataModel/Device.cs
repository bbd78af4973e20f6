/*
 * Model of a device: its owning user by local and global id, app version and build, operating
 * system and version, and creation time.
 */
using System;
using SQLiteNetExtensions.Attributes;
using SQLite;

namespace Ixnovik.Core.DataModel {
	public class Device : BaseModel {

		// Foreign keys

		public int LocalUserId { get; set; }

		public int GlobalUserId { get; set; }

		public User User { get; set; }

		// Own properties

		public string DeviceId { get; set; }

		public string AppVersion { get; set; }

		public int AppBuild { get; set; }

		public string Os { get; set; }

		public string OsVersion { get; set; }

		public DateTime CreationAt { get; set; }
	}
}
