/*
 * Holds one device status snapshot per row: position, accuracy, speed, battery level, tracking and
 * location-service flags, and the user it belongs to, through a local and a global key. GetLast
 * reads the row with the highest LocalId. DeleteOldEntries removes rows modified before a cutoff,
 * unless the publishing queue still refers to them.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
	public class KeepAliveInfo : BaseModel
	{
		private static string LastKeepAliveInfoQuery = @"
            SELECT *
            FROM KeepAliveInfo
            ORDER BY LocalId desc
            LIMIT 1
        ";
		/// <summary>
		/// Rows still listed in PublishingMessagesQueue under the class name KeepAliveInfo are
		/// kept, however old they are.
		/// </summary>
		private static string PurgeQuery = @"
			DELETE FROM KeepAliveInfo
			WHERE ModificationTimestamp < ?
			AND LocalId NOT IN (
				select ObjectLocalId from PublishingMessagesQueue
				where ObjectClassName = 'KeepAliveInfo'
			)
		";

		public DateTime Timing { get; set; }
		public long TimingTime { get; set; }

		[ForeignKey(typeof(User))]
		public int LocalUserId { get; set; }

		[Indexed]
		public int GlobalUserId { get; set; }

		[ManyToOne(nameof(LocalUserId))]
		public User User { get; set; }


		public float Latitude { get; set; }

		public float Longitude { get; set; }

		public float Accuracy { get; set; }

		public float Speed { get; set; }

		public int BatteryLevel { get; set; }

		public bool IsTracking { get; set; }

		public bool LocationEnabled { get; set; }

		[Ignore]
		[IgnoreSerialization]
		public bool HasLocation
		{
			get
			{
				// A single field away from its sentinel counts as a location; for example,
				// Latitude 0, Longitude 0 and Accuracy 5 still give true.
				return (Accuracy != -1) || (Latitude != 0) || (Longitude != 0) || (Speed != -1);
			}
			set
			{
				// Assigning true changes nothing; only false writes the sentinel values.
				if (value == false)
				{
					Accuracy = -1;
					Speed = -1;
					Latitude = 0;
					Longitude = 0;
				}
			}
		}

		public KeepAliveInfo()
		{
			Timing = DateTime.UtcNow;
		}

		public static KeepAliveInfo GetLast()
		{
			using (IxnovikDatabase connection = IxnovikDatabase.GetConnection())
			{
				var list = connection.Query<KeepAliveInfo>(LastKeepAliveInfoQuery);

				if (list.Count == 0)
				{
					return null;
				}

				return list.First();
			}
		}

		public static void DeleteOldEntries(DateTime dateTime)
		{
			using (IxnovikDatabase connection = IxnovikDatabase.GetConnection())
			{
				connection.Execute(PurgeQuery, dateTime);
			}
		}
	}
}
