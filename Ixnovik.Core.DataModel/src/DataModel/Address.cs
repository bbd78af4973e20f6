/*
 * Address rows belong to a company through a local foreign key and an indexed global id, or to the
 * account itself when both company ids are 0. Each address owns suggestions, visits, emails,
 * phones, locations and contacts, all keyed by LocalAddressId. Display strings are built by
 * concatenation, and each query helper opens its own connection and returns only rows not marked
 * deleted.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace Ixnovik.Core.DataModel
{
	public class Address : BaseModel
	{
		[MaxLength(128)]
		public string Name{ get; set; }

		[MaxLength(128)]
		public string StreetName{ get; set; }

		[MaxLength(16)]
		public string Number{ get; set; }

		[MaxLength(128)]
		public string City{ get; set; }

		[MaxLength(128)]
		public string State{ get; set; }

		[MaxLength(128)]
		public string Country{ get; set; }

		[MaxLength(16)]
		public string ZipCode{ get; set; }

		[MaxLength(64)]
		public string Complement{ get; set; }

		[MaxLength(50)]
		public string VatIdentification { get; set; }

		[ForeignKey(typeof(Company))]
		public int LocalCompanyId{ get; set; }

		[Indexed]
		public int GlobalCompanyId{ get; set; }

		[ManyToOne("LocalCompanyId")]
		public Company Company{ get; set; }

		[OneToMany("LocalAddressId")]
		public List<Suggestion> Suggestions{ get; set; }

		[OneToMany("LocalAddressId")]
		public List<Visit> Visits{ get; set; }

		[OneToMany("LocalAddressId")]
		public List<Email> Emails{ get; set; }

		[OneToMany("LocalAddressId")]
		public List<Phone> Phones{ get; set; }

		[OneToMany("LocalAddressId")]
		public List<Location> Locations{ get; set; }

		[OneToMany("LocalAddressId")]
		public List<Contact> Contacts{ get; set; }

		public override string ToString()
		{
			return Name;
		}

		[IgnoreSerialization]
		public string CanonicalAddress
		{
			get
			{
				// Example: street "Main St", number "10", no complement, city "Springfield", state
				// "SP" and zip "01000" give "Main St, 10 - Springfield, SP. CEP 01000"; a null
				// street, number, city or state is appended as empty text.
				string retVal = StreetName;
				retVal += ", " + Number;
				if(!string.IsNullOrEmpty(Complement))
				{
					retVal += ", " + Complement;
				}
				retVal += " - " + City;
				retVal += ", " + State;
				if(!string.IsNullOrEmpty(ZipCode))
				{
					retVal += ". CEP " + ZipCode;
				}
				return retVal;
			}
		}

		[IgnoreSerialization]
		public string SimpeInfo
		{
			get
			{
				// Builds the same text as CanonicalAddress but leaves out the zip part.
				string retVal = StreetName;
				retVal += ", " + Number;
				if(!string.IsNullOrEmpty(Complement))
				{
					retVal += ", " + Complement;
				}
				retVal += " - " + City;
				retVal += ", " + State;
				return retVal;
			}
		}

		[IgnoreSerialization]
		public string FullInfo
		{
			get
			{
				return (Name + "\n" + CanonicalAddress);
			}
		}

		public List<Email> GetEmails()
		{
			// A LocalId below 1 returns an empty list without opening a connection; GetPhones
			// below follows the same rule.
			if(LocalId < 1)
			{
				return new List<Email>();
			}

			using(var db = IxnovikDatabase.GetConnection())
			{
				return db.Table<Email>().Where(e => e.LocalAddressId == LocalId && e.WasDeleted == false).ToList();
			}
		}

		public List<Phone> GetPhones()
		{
			if(LocalId < 1)
			{
				return new List<Phone>();
			}

			using(var db = IxnovikDatabase.GetConnection())
			{
				return db.Table<Phone>().Where(e => e.LocalAddressId == LocalId && e.WasDeleted == false).ToList();
			}
		}

		public static List<Address> GetAddressesFor(Company company)
		{
			// A null company, or one with LocalId 0, yields an empty list without querying.
			if(company == null || company.LocalId == 0)
				return new List<Address>();

			using(var db = IxnovikDatabase.GetConnection())
			{
				return db.Table<Address>().Where(addresses => addresses.LocalCompanyId == company.LocalId && addresses.WasDeleted == false).Evaluate();
			}
		}

		public static List<Address> GetAccountAddresses()
		{
			using(var db = IxnovikDatabase.GetConnection())
			{
				// Account-level addresses are those linked to no company by either the local or
				// the global id.
				return db.Table<Address>().Where(addresses => addresses.LocalCompanyId == 0 && addresses.GlobalCompanyId == 0 && addresses.WasDeleted == false).Evaluate();
			}
		}
	}
}
