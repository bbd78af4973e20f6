/*
 * Stores a person at a company, with the address, creator and creation date it points at, and
 * lists of the appointments, emails and phones that point back through LocalContactId. The
 * instance helpers read the contact's undeleted emails and phones. The static helpers list a
 * company's undeleted contacts or count the contacts a user created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
    public class Contact : BaseModel
    {
        [MaxLength(128)]
        public string Name { get; set; }

        [MaxLength(128)]
        public string JobDescription { get; set; }

        [MaxLength(256)]
        public string Description { get; set; }


        [ForeignKey(typeof(Company))]
        public int LocalCompanyId { get; set; }

        [Indexed]
        public int GlobalCompanyId { get; set; }

        [ManyToOne("LocalCompanyId")]
        public Company Company { get; set; }


        [ForeignKey(typeof(Address))]
        public int LocalAddressId { get; set; }

        [Indexed]
        public int GlobalAddressId { get; set; }

        [ManyToOne("LocalAddressId")]
        public Address Address { get; set; }


        [ForeignKey(typeof(User))]
        public int LocalCreatedById { get; set; }

        [Indexed]
        public int GlobalCreatedById { get; set; }

        [ManyToOne("LocalCreatedById")]
        public User CreatedBy { get; set; }

		[SerializeDateOnly]
		public DateTime CreationDate { get; set; }

        [OneToMany("LocalContactId")]
        public List<Appointment> Appointments { get; set; }

        [OneToMany("LocalContactId")]
        public List<Email> Emails { get; set; }

        [OneToMany("LocalContactId")]
        public List<Phone> Phones { get; set; }

        public override string ToString()
        {
            return this.Name;
        }


        public List<Email> GetEmails()
		{
			// An unsaved contact (LocalId 0) has nothing linked to it, so the empty list comes
			// back without a query; GetPhones does the same.
			if (LocalId < 1)
				return new List<Email> ();

			using (var conn = IxnovikDatabase.GetConnection())
			{
				return (from e in conn.Table<Email> ()
					where e.LocalContactId == LocalId
					&& e.WasDeleted == false
					select e).ToList ();
			}
        }

        public List<Phone> GetPhones()
        {
            if (LocalId < 1)
                return new List<Phone>();

            using (var conn = IxnovikDatabase.GetConnection())
            {
                return (from p in conn.Table<Phone> ()
                    where p.LocalContactId == LocalId
                    && p.WasDeleted == false
                    select p).ToList ();
            }
        }

		public static List<Contact> GetContactsFor(Company company)
		{
			using (var conn = IxnovikDatabase.GetConnection())
			{
				// The database query filters by company and WasDeleted only. The OrderBy with a
				// comparer then runs in memory on the fetched rows, so names sort without regard
				// to case.
				return (from contacts in conn.Table<Contact> ()
					where contacts.LocalCompanyId == company.LocalId
					&& contacts.WasDeleted == false
					select contacts)
					.OrderBy (contact => contact.Name, new CaseInsensitiveComparer ())
					.Evaluate ();
			}
		}

		/// <summary>
		/// Deleted contacts are left out, but contacts of inactive or deleted companies still
		/// count, since only the Contact table is read.
		/// </summary>
		public static int CreatedByUserCount(User user)
		{
			using (var conn = IxnovikDatabase.GetConnection ())
			{
				return conn.ExecuteScalar<int>(@"
					SELECT COUNT(DISTINCT LocalId)
					FROM Contact
					WHERE WasDeleted = 0
					AND LocalCreatedById = ?
					", user.LocalId);
			}
		}
    }
}
