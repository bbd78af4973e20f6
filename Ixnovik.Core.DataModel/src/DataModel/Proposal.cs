/*
 * Holds a proposal made on an opportunity: value, one-letter status, opener and closer users,
 * dates, and appraisal and extra-info rows loaded through LocalProposalId. Instance code sets a
 * default expiry and reads the latest appraisal; the static queries count a user's proposals by
 * LocalOpenById and skip rows flagged WasDeleted.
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
	public class Proposal : BaseModel
	{
		public string Description { get; set; }
		public decimal Value { get; set; }

		/// <summary>
		/// Single-character code; 'A' is the value AcceptedCount matches.
		/// </summary>
		[Indexed, MaxLength(1)]
		public string Status { get; set; }

		[ForeignKeyAttribute(typeof(Opportunity))]
		public int LocalOpportunityId { get; set; }

		[Indexed]
		public int GlobalOpportunityId { get; set; }

		[ManyToOne("LocalOpportunityId")]
		public Opportunity Opportunity { get; set; }

		[MaxLength(64)]
		public string ExternalAppCode { get; set; }

		[ForeignKeyAttribute(typeof(User))]
		public int LocalOpenById { get; set; }

		[Indexed]
		public int GlobalOpenById { get; set; }

		[ManyToOne("LocalOpenById")]
		public User OpenBy {get; set;}

		[ForeignKeyAttribute(typeof(User))]
		public int LocalClosedById { get; set; }

		[Indexed]
		public int GlobalClosedById { get; set; }

		[ManyToOne("LocalClosedById")]
		public User ClosedBy {get; set;}

		[SerializeDateOnly]
		public DateTime CreatedAt {get; set;}

		[SerializeDateOnly]
		public DateTime ModifiedAt {get; set;}

		[SerializeDateOnly]
		public DateTime ExpiresOn { get; set; }

		[OneToMany("LocalProposalId")]
		public List<ProposalAppraisal> ProposalAppraisals { get; set; }

		[OneToMany("LocalProposalId")]
		public List<ProposalExtraInfo> ExtraInfos { get; set; }

		/// <summary>
		/// Sets expiry to local midnight today plus 30 days, the first ExpirationChoices entry;
		/// CreatedAt and ModifiedAt stay at default(DateTime).
		/// </summary>
		public Proposal()
		{
			ExpiresOn = (DateTime.Now.Date + TimeSpan.FromDays(30));
		}

		/// <summary>
		/// Returns the final element in the order the list was loaded, or null when the list is
		/// null or empty.
		/// </summary>
		public ProposalAppraisal GetLastAppraisal()
		{
			if (ProposalAppraisals != null) {
				return ProposalAppraisals.LastOrDefault ();
			}

			return null;
		}

		/// <summary>
		/// Builds a new list on every read, so a caller changing it does not affect the next
		/// reader.
		/// </summary>
		public static List<TimeSpan> ExpirationChoices {
			get { 
				return new List<TimeSpan> {
				    TimeSpan.FromDays(30),
					TimeSpan.FromDays(60),
					TimeSpan.FromDays(90),
					TimeSpan.FromDays(120)
				};
			}
		}

		/// <summary>
		/// Counts non-deleted proposals with status 'A' that the user opened, whoever closed them.
		/// </summary>
		public static int AcceptedCount(User user) 
		{
			using (var connection = IxnovikDatabase.GetConnection ()) 
			{
				return connection.ExecuteScalar<int>(@"
					SELECT COUNT(DISTINCT LocalId)
					FROM Proposal
					WHERE WasDeleted = 0
					AND Status = 'A'
					AND LocalOpenById = ?
					",
					user.LocalId
				);
			}
		}

		/// <summary>
		/// Same count limited to proposals whose CreatedAt is on or after fromDate; the bound is
		/// inclusive.
		/// </summary>
		public static int AcceptedCount(User user, DateTime fromDate) 
		{
			using (var connection = IxnovikDatabase.GetConnection ()) 
			{
				return connection.ExecuteScalar<int>(@"
					SELECT COUNT(DISTINCT LocalId)
					FROM Proposal
					WHERE WasDeleted = 0
					AND Status = 'A'
					AND LocalOpenById = ?
					AND CreatedAt >= ?
					",
					user.LocalId, fromDate
				);
			}
		}

		/// <summary>
		/// Counts every non-deleted proposal the user opened, whatever its status.
		/// </summary>
		public static int CreatedByUserCount(User user) 
		{
			using (var connection = IxnovikDatabase.GetConnection ()) 
			{
				return connection.ExecuteScalar<int>(@"
					SELECT COUNT(LocalId)
					FROM Proposal
					WHERE WasDeleted = 0
					AND LocalOpenById = ?
					",
					user.LocalId
				);
			}
		}
	}
}
