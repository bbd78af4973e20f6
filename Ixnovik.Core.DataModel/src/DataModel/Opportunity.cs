/*
 * Models an opportunity tied to a company, opened and possibly closed by users, with its invites,
 * proposals and notes loaded through local foreign keys. The static queries open and dispose a
 * connection on each call, and they treat an opportunity as visible only when IsActive is set and
 * WasDeleted is clear. A non-manager sees an opportunity only if they opened it or hold an
 * accepted, undeleted invite to it. This rule is written twice in SQL, in AllowedToUser and in
 * GetOpportunitiesFor(int, int), so the two must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
	public class Opportunity : BaseModel
	{
		[MaxLength(64)]
		public string Name { get; set; }

		[MaxLength(256)]
		public string Description { get; set; }

		[ForeignKey(typeof(User))]
		public int LocalOpenById { get; set; }

		[Indexed]
		public int GlobalOpenById { get; set; }

		[ManyToOne(nameof(LocalOpenById))]
		public User OpenBy { get; set; }

		[ForeignKey(typeof(User))]
		public int LocalClosedById { get; set; }

		[Indexed]
		public int GlobalClosedById { get; set; }

		[ManyToOne(nameof(LocalClosedById))]
		public User ClosedBy { get; set; }

		[SerializeDateOnly]
		public DateTime CreatedAt { get; set; }

		[SerializeDateOnly]
		public DateTime ModifiedAt { get; set; }

		[MaxLength(1)]
		public string Status { get; set; }

		[ForeignKey(typeof(Company))]
		public int LocalCompanyId { get; set; }

		[Indexed]
		public int GlobalCompanyId { get; set; }

		[ManyToOne(nameof(LocalCompanyId))]
		public Company Company { get; set; }

		[Indexed]
		public bool IsActive { get; set; }

		[OneToMany(nameof(OpportunityInvite.LocalOpportunityId))]
		public List<OpportunityInvite> OpportunityInvites {get;set;}

		[OneToMany(nameof(Proposal.LocalOpportunityId))]
		public List<Proposal> Proposals { get; set; }

		[OneToMany(nameof(Note.LocalOpportunityId))]
		public List<Note> Notes { get; set; }

		/// <summary>
		/// New opportunities start active, and most queries here filter on IsActive.
		/// </summary>
		public Opportunity()
		{
			IsActive = true;
		}

		public override string ToString()
		{
			return Name;
		}

		public bool AllowedToUser(User user)
		{
			// Managers pass without a database query. For other users, the count below is above
			// zero only when this opportunity is active and not deleted, and either the user
			// opened it or it joins an accepted ('A') undeleted invite addressed to that user.
			if (user.IsManager)
			{
				return true;
			}
			using (IxnovikDatabase connection = IxnovikDatabase.GetConnection())
			{
				// The left join keeps opportunities that have no invites, so the opener test can
				// still match. With several matching invites the count can exceed one, which is
				// why the result is only compared with zero.
				return connection.ExecuteScalar<int>(@"
                        select count(O.LocalId)
                        from Opportunity O

                        left join OpportunityInvite I
                        on I.LocalOpportunityId = O.LocalId

                        where O.LocalId = ?
                        and O.IsActive = 1 and O.WasDeleted = 0
                        and (O.LocalOpenById = ? or (
                            I.LocalInvitesId = ?
                            and I.WasDeleted = 0
                            and I.Status = 'A'
                        ))
                        ",
						this.LocalId,
						user.LocalId,
						user.LocalId)
				> 0;
			}
		}

		public int GetProposalsCount()
		{
			using (IxnovikDatabase connection = IxnovikDatabase.GetConnection())
			{
				// Counts the proposals whose LocalOpportunityId is this LocalId and that are not
				// marked deleted.
				return connection.ExecuteScalar<int>(@"
                    select count(LocalId)
                    from Proposal
                    where LocalOpportunityId = ? 
                    and WasDeleted = 0
                    ", this.LocalId);
			}
		}


		/// <summary>
		/// Gets all registered opportunities.
		/// This result set may be big.
		/// Use it wisely.
		/// </summary>
		/// <returns>
		/// List containing all Opportunities in the system.
		/// </returns>
		public static List<Opportunity> GetAllActive()
		{
			using (IxnovikDatabase connection = IxnovikDatabase.GetConnection())
			{
                var Opportunity =
                    from opportunity in connection.Table<Opportunity>()
                    where opportunity.IsActive == true && opportunity.WasDeleted == false
						select opportunity;
                
				return Opportunity.Evaluate();
			}
		}

		/// <summary>
		/// Get the count of active Opportunities for the specified Company.
		/// </summary>
		/// <returns>
		/// The count of active Opportunities for this Company.
		/// </returns>
		/// <param name='company'>
		/// Company itself, to get the LocalId from
		/// </param>
		public static int CountActive(Company company)
		{
			using (IxnovikDatabase connection = IxnovikDatabase.GetConnection())
			{
				// Matches on LocalCompanyId, so the company passed in must already have its local
				// key.
				return connection.ExecuteScalar<int>(@"
					select count(LocalId)
					from Opportunity
					where LocalCompanyId = ? 
					and IsActive = 1
					and WasDeleted = 0
					", company.LocalId);
			}
		}


		/// <summary>
		/// Gets the Opportunities in a certain company.
		/// </summary>
		/// <returns>
		/// The opportunities for this Company.
		/// </returns>
		/// <param name='company'>
		/// Company whom one wants the opportunities.
		/// </param>
		public static List<Opportunity> GetOpportunitiesFor(Company company)
		{
			using (IxnovikDatabase connection = IxnovikDatabase.GetConnection())
			{
				var Opportunities = 
					from opportunity in connection.Table<Opportunity>()
					where opportunity.LocalCompanyId == company.LocalId
					      && opportunity.IsActive == true
					      && opportunity.WasDeleted == false
					select opportunity;

				// Sorting uses CaseInsensitiveComparer, so names that differ only in case sort
				// together. The per-user overload sorts in SQL with upper(O.Name) instead.
				return Opportunities.OrderBy(
					opportunity => opportunity.Name,
					new CaseInsensitiveComparer()
				).Evaluate();
			}
		}

		/// <summary>
		/// Passes only the local ids, so both objects must already have their local keys.
		/// </summary>
		public static List<Opportunity> GetOpportunitiesFor(Company company, User user)
		{
			return GetOpportunitiesFor(company.LocalId, user.LocalId);
		}


		public static List<Opportunity> GetOpportunitiesFor(int companyId, int userId)
		{
			using (IxnovikDatabase connection = IxnovikDatabase.GetConnection())
			{
                // DISTINCT is needed because the left join gives one row for each invite; an
                // opportunity with two accepted invites would otherwise appear twice. The user id
                // is bound twice, once for the opener test and once for the invitee test.
                return connection.Query<Opportunity>(
                @"
                    select distinct O.*
                    from Opportunity O

                    left join OpportunityInvite I
                    on I.LocalOpportunityId = O.LocalId

                    where O.LocalCompanyId = ?
                    and O.IsActive = 1 and O.WasDeleted = 0
                    and (O.LocalOpenById = ? or (
                        I.LocalInvitesId = ?
                        and I.WasDeleted = 0
                        and I.Status = 'A'
                        ))
                    order by upper(O.Name)
                     ",
                companyId,
                userId,
                userId);
            }
		}

		/// <summary>
		/// Loads the whole filtered list and counts it in memory, so the count always agrees with
		/// GetOpportunitiesFor(company, user), including the invite rule.
		/// </summary>
		public static int CountBy(Company company, User user)
		{
			return GetOpportunitiesFor(company, user).Count();
		}

		public static int OpenedByUserCount(User user)
		{
			using (IxnovikDatabase connection = IxnovikDatabase.GetConnection())
			{
				// Unlike CountActive, this query does not filter on IsActive, so inactive
				// opportunities the user opened are counted as long as they are not deleted.
				return connection.ExecuteScalar<int>(
					@"
					SELECT COUNT(DISTINCT LocalId)
					FROM Opportunity
					WHERE WasDeleted = 0
					AND LocalOpenById = ?
					",
					user.LocalId
				       );
			}
		}
	}
}
