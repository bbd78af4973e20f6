/*
 * Email address record with optional links to an address, company, contact or user profile, each
 * held as a local foreign key used by a ManyToOne navigation property, plus an indexed global id.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel {
	public class Email : BaseModel {
		[MaxLength(75)]
		public string EmailAddress { get; set; }

		// Foreign Keys

		[ForeignKey (typeof (Address))]
		public int LocalAddressId { get; set; }

		[Indexed]
		public int GlobalAddressId { get; set; }

		[ManyToOne ("LocalAddressId")]
		public Address Address { get; set; }

		[ForeignKey (typeof (Company))]
		public int LocalCompanyId { get; set; }

		[Indexed]
		public int GlobalCompanyId { get; set; }

		[ManyToOne ("LocalCompanyId")]
		public Company Company { get; set; }

		[ForeignKey (typeof (Contact))]
		public int LocalContactId { get; set; }

		[Indexed]
		public int GlobalContactId { get; set; }

		[ManyToOne ("LocalContactId")]
		public Contact Contact { get; set; }

		/// <summary>
		/// The user link is named LocalUserProfileId, so the ManyToOne below names that column
		/// explicitly.
		/// </summary>
		[ForeignKey (typeof (User))]
		public int LocalUserProfileId { get; set; }

		[Indexed]
		public int GlobalUserProfileId { get; set; }

		[ManyToOne ("LocalUserProfileId")]
		public User UserProfile { get; set; }
	}
}
