/*
 * Records an invitation to an opportunity: who sent it, who receives it, a one-letter status and
 * the open and accepted dates. Each user link is held as a local foreign key plus an indexed
 * global key. Status values come from OpportunityInviteStatus, and Opportunity's visibility
 * queries test this table's Status 'A' and WasDeleted columns.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
	public class OpportunityInvite : BaseModel
	{
		[ForeignKey(typeof(Opportunity))]
		public int LocalOpportunityId { get; set; }

		[Indexed]
		public int GlobalOpportunityId { get; set; }

		[ManyToOne(nameof(LocalOpportunityId))]
		public Opportunity Opportunity { get; set; }

		[ForeignKey(typeof(User))]
        public int LocalInvitedById { get; set; }

        [Indexed]
        public int GlobalInvitedById { get; set; }

		[ManyToOne(nameof(LocalInvitedById))]
		public User InvitedBy { get; set; }

		[ForeignKey(typeof(User))]
        public int LocalInvitesId { get; set; }

        [Indexed]
        public int GlobalInvitesId { get; set; }

        [ManyToOne(nameof(LocalInvitesId))]
        public User Invites { get; set; }

		public string Status { get; set; }

		[SerializeDateOnly]
		public DateTime OpenDate { get; set; }

		[SerializeDateOnly]
		public DateTime AcceptedDate { get; set; }

        public bool IsOpportunityOwner { get; set; }

		/// <summary>
		/// Gets all invites with status = InviteStatus.OPEN .
		/// </summary>
		/// <returns>
		/// All notifying invites.
		/// </returns>
		/// <param name='user'>
		/// User itself, to get invites from.
		/// </param>
		public static List<OpportunityInvite> GetNotifyingInvites(User user)
		{
			using (IxnovikDatabase connection = IxnovikDatabase.GetConnection())
			{
				var localUserId = user.LocalId;
				var open = OpportunityInviteStatus.OPEN;
				// Matches only on the invitee and the OPEN status, so WasDeleted is not checked
				// here.
				var inviteList = 
					from invite in connection.Table<OpportunityInvite>()
					where invite.LocalInvitesId == localUserId
								&& invite.Status == open
					select invite;

				return inviteList.Evaluate();
			}
		}

		public static int CountByInvitingUser(User user)
		{
			using (IxnovikDatabase connection = IxnovikDatabase.GetConnection())
			{
				// Counts the invites this user sent, found through LocalInvitedById, skipping
				// those marked deleted.
				return connection.ExecuteScalar<int>(
					@"
					SELECT COUNT(LocalId)
					FROM OpportunityInvite
					WHERE WasDeleted = 0
					AND LocalInvitedById = ?
					",
					user.LocalId
				       );
			}
		}
	}
}
