/*
 * SQLite-mapped user record with profile fields, a computed display name and one-to-many links to
 * the records that point back to it. The static queries open their own connection and return only
 * active users that are not flagged as deleted. UserComparer lets lists of users be matched by
 * LocalId.
 */
using System;
using SQLite;
using System.Linq;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixnovik.Core.DataModel
{
	public class User : BaseModel
	{
		// Attributes

		[Unique, MaxLength(30)]
		public string Username { get; set; }

		/// <summary>
		/// The MaxLength attributes set column sizes for the SQLite table mapping.
		/// </summary>
		[MaxLength(30)]
		public string FirstName { get; set; }

		[MaxLength(30)]
		public string LastName { get; set; }

		[MaxLength(75)]
		public string Email { get; set; }

		[MaxLength(128)]
		public string Password { get; set; }

		public bool IsStaff { get; set; }

		public bool IsActive { get; set; }

		public bool IsSuperuser { get; set; }

		public DateTime LastLogin { get; set; }

		public DateTime DateJoined { get; set; }

		public DateTime BirthDate { get; set; }

		[MaxLength(100)]
		public string Picture { get; set; }

		[MaxLength(32)]
		public string LanguageCode { get; set; }

		[MaxLength(3)]
		public string CurrencyCode { get; set; }

		[MaxLength(2)]
		public string CountryCode { get; set; }

		[MaxLength(32)]
		public string PinCode { get; set; }

		public bool Blocked { get; set; }

		public bool IsManager { get; set; }

		public bool ReceiveEmail { get; set; }

		/// <summary>
		/// Marked Ignore and JsonIgnore, so it is neither a table column nor written to JSON. Trim
		/// drops the joining space when a part is missing: FirstName "Ana" with LastName null gives
		/// "Ana".
		/// </summary>
		[Ignore, JsonIgnore]
		public string FullName { get { return (FirstName + " " + LastName).Trim(); }}

		// Relationships

		[OneToMany("LocalCreatedById")]
		public List<Tag> Tags { get; set; }

		[OneToMany("LocalCreatedById")]
		public List<Contact> Contacts { get; set; }

		[OneToMany("LocalOpenById")] 
		public List<Opportunity> OpenedOpportunities { get; set; }

		[OneToMany("LocalClosedById")]
		public List<Opportunity> ClosedOpportunities { get; set; }

		/// <summary>
		/// The two invite lists differ by column: LocalInvitedById is the sender side and
		/// LocalInvitesId the other side.
		/// </summary>
		[OneToMany("LocalInvitedById")]
		public List<OpportunityInvite> OpportunityInvites_Inviting { get; set; }

		[OneToMany("LocalInvitesId")]
		public List<OpportunityInvite> OpportunityIntites_Invited { get; set; }

		[OneToMany("LocalOpenById")]
		public List<Proposal> OpenedProposals { get; set; }

		[OneToMany("LocalClosedById")]
		public List<Proposal> ClosedProposals { get; set; }

		[OneToMany("LocalAppraiserId")]
		public List<ProposalAppraisal> ProposalAppraisals { get; set; }

		[OneToMany("LocalUserId")]
		public List<KeepAliveInfo> KeepAliveInfos { get; set; }

		[OneToMany("LocalUserId")]
		public List<UserInOfficeEvent> UserInOfficeEvents { get; set; }

		[OneToMany("LocalSuggestedToId")]
		public List<Suggestion> Suggestions { get; set; }

		[OneToMany("LocalPersonId")]
		public List<Appointment> Appointments { get; set; }

		[OneToMany("LocalAuthorId")]
		public List<Note> Notes { get; set; }

		/// <summary>
		/// Display text is the same trimmed full name, so a user with no names shows as an empty
		/// string.
		/// </summary>
		public override string ToString ()
		{
			return FullName;
		}

		/// <summary>
		/// The connection is opened per call and disposed when the using block ends. The result is
		/// the list produced by Evaluate.
		/// </summary>
		public static List<User> GetAll()
		{
			using (var d = IxnovikDatabase.GetConnection()) {
				return d.Table<User>().Where(users => users.IsActive == true && users.WasDeleted == false).Evaluate();
			}
		}

		/// <summary>
		/// Excluded users are matched through UserComparer by LocalId rather than by reference, so
		/// objects loaded by another query are still removed.
		/// </summary>
		public static List<User> GetExcept(List<User> exceptUsers)
		{
			using (var d = IxnovikDatabase.GetConnection()) {
				return d.Table<User>().Where(user => user.WasDeleted == false && user.IsActive == true).Except(exceptUsers, new UserComparer()).Evaluate();
			}
		}
	}

	/// <summary>
	/// Equality and hash code both rest only on LocalId, so they always agree with each other.
	/// </summary>
	internal class UserComparer : System.Collections.Generic.IEqualityComparer<User>
	{
		bool System.Collections.Generic.IEqualityComparer<User>.Equals(User x, User y)
		{
			return x.LocalId == y.LocalId;
		}

		/// <summary>
		/// LocalId is an int, so it serves directly as the hash.
		/// </summary>
		int System.Collections.Generic.IEqualityComparer<User>.GetHashCode(User obj)
		{
			return obj.LocalId;
		}
	}
}
