/*
 * Stores a phone number with free-text observations and carries keys for four possible owners: an
 * address, a company, a contact and a user profile. Each link pairs a local foreign key, named in
 * its ManyToOne attribute so the related object can be loaded, with a non-nullable indexed global
 * id, so an unset global link reads as 0 rather than NULL.
 */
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
	public class Phone : BaseModel
	{
		[MaxLength(32)]
		public string PhoneNumber { get; set; }

		[MaxLength(64)]
		public string Observations { get; set; }


		[ForeignKeyAttribute(typeof(Address))]
		public int LocalAddressId { get; set; }

		[Indexed]
		public int GlobalAddressId { get; set; }

		[ManyToOne("LocalAddressId")]
		public Address Address { get; set;}


		[ForeignKeyAttribute(typeof(Company))]
		public int LocalCompanyId { get; set; }

		[Indexed]
		public int GlobalCompanyId { get; set; }

		[ManyToOne("LocalCompanyId")]
		public Company Company { get; set;}

		[ForeignKeyAttribute(typeof(Contact))]
		public int LocalContactId { get; set; }

		[Indexed]
		public int GlobalContactId { get; set; }

		[ManyToOne("LocalContactId")]
		public Contact Contact { get; set; }

		[ForeignKeyAttribute(typeof(User))]
		public int LocalUserProfileId { get; set; }

		[Indexed]
		public int GlobalUserProfileId { get; set; }

		[ManyToOne("LocalUserProfileId")]
		public User UserProfile { get; set; }
	}
}
