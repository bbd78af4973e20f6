/*
 * Stores a company with its names, description, website, creator and active flag, plus one-to-many
 * lists of the records that point back to it through LocalCompanyId. Most queries here skip rows
 * with WasDeleted set, and many also require IsActive. The SQL list-view strings return one row
 * per company with its contact and opportunity counts. The static helpers count or list active
 * companies, either all of them or only those a user's CompanyPermission rows allow, and count the
 * companies a user created. Each method that queries opens its own connection and disposes of it
 * before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;


namespace Ixnovik.Core.DataModel
{
    public class Company : BaseModel
    {
		[MaxLength (128)]
        public string OfficialName { get; set; }

        [MaxLength(128)]
        public string BrandName { get; set; }

        [MaxLength(256)]
        public string Description { get; set; }

        [MaxLength(128)]
        public string Website { get; set; }

		public DateTime CreatedAt { get; set; }

		[ForeignKey(typeof(User))]
		public int LocalCreatedById { get; set; }

		[Indexed]
		public int GlobalCreatedById { get; set; }

		[ManyToOne("LocalCreatedById")]
		public User CreatedBy { get; set; }

		[Indexed]
        public bool IsActive { get; set; }

        [OneToMany("LocalCompanyId")]
        public List<Address> Addresses { get; set; }

        [OneToMany("LocalCompanyId")]
        public List<Contact> Contacts { get; set; }

        [OneToMany("LocalCompanyId")]
        public List<Opportunity> Opportunities { get; set; }

        [OneToMany("LocalCompanyId")]
        public List<Suggestion> Suggestions { get; set; }

        [OneToMany("LocalCompanyId")]
		public List<Appointment> Appointments { get; set; }

        [OneToMany("LocalCompanyId")]
        public List<Email> Emails { get; set; }

        [OneToMany("LocalCompanyId")]
        public List<Phone> Phones { get; set; }

        [OneToMany("LocalCompanyId")]
        public List<Note> Notes { get; set; }


        /// <summary>
        /// A new company starts active and dated now, on top of the WasDeleted and modification
        /// time already set by the base constructor.
        /// </summary>
        public Company()
        {
			IsActive = true;
			CreatedAt = DateTime.Now;
        }

		public override string ToString()
		{
			return this.BrandName;
		}

		/// <summary>
		/// Both joins hang off the same company row, so 3 contacts and 2 opportunities give 6
		/// joined rows; COUNT(DISTINCT) brings that back to 3 and 2. The deleted and active checks
		/// sit in the ON clauses rather than in WHERE, so a company with no matching rows is still
		/// listed, with 0. The &lt;FILTERS&gt; token sits between the WHERE conditions and GROUP
		/// BY, so it must be replaced before the query runs, either with text beginning with AND or
		/// with nothing.
		/// </summary>
		public const string ManagerListViewQuery = @"
			SELECT Cp.LocalId AS LocalCompanyId, 
				   Cp.BrandName, 
				   COUNT(DISTINCT Ct.LocalId) AS Contacts,
				   COUNT(DISTINCT O.LocalId) AS Opportunities

			FROM Company Cp

			LEFT JOIN Contact Ct
				ON Ct.LocalCompanyId = Cp.LocalId
				AND Ct.WasDeleted = 0

			LEFT JOIN Opportunity O
				ON O.LocalCompanyId = Cp.LocalId
				AND O.IsActive = 1
				AND O.WasDeleted = 0
			
			WHERE Cp.WasDeleted = 0
			AND Cp.IsActive = 1
			<FILTERS>

			GROUP BY Cp.LocalId, Cp.BrandName
			ORDER BY UPPER(Cp.BrandName) ASC
			";

		/// <summary>
		/// Same shape as ManagerListViewQuery, but it counts only the opportunities the user opened
		/// or holds an undeleted invite to with Status 'A'. Both ? parameters are compared with
		/// user ids, in the same way OpenProposalsCount fills them with one user's LocalId.
		/// Companies with no qualifying opportunities are still listed, with 0.
		/// </summary>
		public const string ListViewQuery = @"
			SELECT Cp.LocalId AS LocalCompanyId, 
				   Cp.BrandName, 
				   COUNT(DISTINCT Ct.LocalId) AS Contacts,
				   COUNT(DISTINCT O.LocalId) AS Opportunities

			FROM Company Cp

			LEFT JOIN Contact Ct
				ON Ct.LocalCompanyId = Cp.LocalId
				AND Ct.WasDeleted = 0

			LEFT JOIN Opportunity O
				ON O.LocalCompanyId = Cp.LocalId
				AND O.IsActive = 1
				AND O.WasDeleted = 0
				AND O.LocalId IN (
					SELECT DISTINCT O2.LocalId
					FROM Opportunity O2 LEFT JOIN OpportunityInvite I ON I.LocalOpportunityId = O2.LocalId
					WHERE O2.IsActive = 1 AND O2.WasDeleted = 0
					AND (O2.LocalOpenById = ? OR (
						I.LocalOpportunityId = O2.LocalId
						AND I.LocalInvitesId = ?
						AND I.WasDeleted = 0
						AND I.Status = 'A'
						))
				)
			
			WHERE Cp.WasDeleted = 0
			AND Cp.IsActive = 1
			<FILTERS>

			GROUP BY Cp.LocalId, Cp.BrandName
			ORDER BY UPPER(Cp.BrandName) ASC
			";

		public List<Email> GetEmails()
		{
			// A company not yet stored has LocalId 0 and no rows can point at it, so an empty list
			// comes back without opening a connection.
			if (LocalId < 1)
				return new List<Email>();

			using (var conn = IxnovikDatabase.GetConnection())
			{
				return (from e in conn.Table<Email> ()
					where e.LocalCompanyId == LocalId
					&& e.WasDeleted == false
                    select e).ToList();
			}
		}

        public List<Phone> GetPhones()
        {
            // Same unsaved-record shortcut as GetEmails; deleted phones are left out.
            if (LocalId < 1)
                return new List<Phone>();

            using (var conn = IxnovikDatabase.GetConnection())
            {
                return (from e in conn.Table<Phone> ()
				where e.LocalCompanyId == LocalId
				&& e.WasDeleted == false select e).ToList();
            }
        }


        /// <summary>
        /// UPPER makes the order ignore case, so 'acme' sorts beside 'Acme' instead of after every
        /// capitalised name.
        /// </summary>
        static string AllActiveQuery = @"
			SELECT * FROM Company 
			WHERE WasDeleted = 0 AND IsActive = 1
			ORDER BY UPPER(BrandName)
			";

        /// <summary>
        /// Uses the same conditions as AllActiveQuery, so it matches the size of GetAllActive's
        /// list.
        /// </summary>
        public static int CountActive()
        {
            using (var conn = IxnovikDatabase.GetConnection())
            {
                return conn.ExecuteScalar<int>("SELECT COUNT(*) FROM Company WHERE WasDeleted = 0 AND IsActive = 1");
            }
        }

        public static List<Company> GetAllActive()
        {
            using (var conn = IxnovikDatabase.GetConnection())
            {
                return conn.Query<Company>(AllActiveQuery);
            }
        }

		/// <summary>
		/// Joins each active company to the user's undeleted permission rows, so a company with two
		/// such rows for that user comes back twice, while CountAllowedActive counts distinct
		/// companies.
		/// </summary>
		static string AllActiveAllowedToUserQuery = @"
            SELECT C.* FROM Company C, CompanyPermission CP
            WHERE C.WasDeleted = 0 AND C.IsActive = 1
            AND CP.LocalCompanyId = C.LocalId
            AND CP.LocalUserId = ?
            AND CP.WasDeleted = 0
            ORDER BY UPPER(C.BrandName)
            ";

		public static int CountAllowedActive(User user)
		{
			using (var conn = IxnovikDatabase.GetConnection ())
			{
				return conn.ExecuteScalar<int>(@"
                    SELECT COUNT(DISTINCT C.LocalId)
                    FROM Company C, CompanyPermission CP
                    WHERE C.WasDeleted = 0 AND C.IsActive = 1
                    AND CP.LocalCompanyId = C.LocalId
                    AND CP.LocalUserId = ?
                    AND CP.WasDeleted = 0
                    ", user.LocalId);
			}
		}

		public static List<Company> GetAllActiveAllowedToUser(User user)
		{
			using (var conn = IxnovikDatabase.GetConnection())
			{
				return conn.Query<Company>(AllActiveAllowedToUserQuery, user.LocalId);
			}
		}

		public int OpenProposalsCount(User user)
		{
			// {1} is this company's LocalId and {0} is an optional join condition; both are put in with
			// string.Format, so the SQL text changes per user.
			var query = @"
                select count(P.LocalId)
                  from proposal P
                  join opportunity O
                    on O.LocalId = P.LocalOpportunityId
                   and O.LocalCompanyId = {1}
                   and O.IsActive = 1 
                   and O.WasDeleted = 0
                  {0}
                 where P.Status = 'O'             
            ";
			// Managers get no extra condition and count every open proposal on the company's
			// active opportunities. Other users count only those on opportunities they opened or
			// hold an invite to with Status 'A'.
			var adtPart = string.Empty;
			if (!user.IsManager)
			{
				adtPart += string.Format(@"
                     and (O.LocalOpenById = {0} or exists (
                        select 1 from OpportunityInvite I
                        where I.LocalOpportunityId = O.LocalId
                        and I.LocalInvitesId = {0}
                        and I.WasDeleted = 0
                        and I.Status = 'A'
                     ))
                ", user.LocalId);
			}

			// For a manager and a company with LocalId 7, the join condition becomes
			// O.LocalCompanyId = 7 and {0} becomes empty.
			query = string.Format(query, adtPart, LocalId);

			using (var conn = IxnovikDatabase.GetConnection())
			{
				return conn.ExecuteScalar<int>(query);
			}
		}

		/// <summary>
		/// Counts companies whatever their IsActive value; only deleted rows are left out.
		/// </summary>
		public static int CreatedByUserCount(User user)
		{
			using (var conn = IxnovikDatabase.GetConnection ())
			{
				return conn.ExecuteScalar<int>(@"
					SELECT COUNT(DISTINCT LocalId)
					FROM Company
					WHERE WasDeleted = 0
					AND LocalCreatedById = ?
					", user.LocalId);
			}
		}

		/// <summary>
		/// fromDate is inclusive, so a company created exactly at fromDate is counted.
		/// </summary>
		public static int CreatedByUserCount(User user, DateTime fromDate)
		{
			using (var conn = IxnovikDatabase.GetConnection ())
			{
				return conn.ExecuteScalar<int>(@"
					SELECT COUNT(DISTINCT LocalId)
					FROM Company
					WHERE WasDeleted = 0
					AND LocalCreatedById = ?
					AND CreatedAt >= ?
					", user.LocalId, fromDate);
			}
		}
    }
}
