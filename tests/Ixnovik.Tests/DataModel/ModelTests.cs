/*
 * Exercises the data model against the shared test database. It covers saving related rows and
 * reading them back with children by local or global id, and coupling a server-assigned global id
 * to referencing rows. It also covers the integrity checks that gate publishing, Save's options
 * for queueing, announcing and saving children, and accepting or refusing a suggestion. The tests
 * share one database, so each uses its own names and global ids.
 */
using System;
using System.Collections.Generic;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.DataModel.DataIntegrity;
using Ixnovik.Core.Messages;
using Xunit;

namespace Ixnovik.Tests.DataModel
{
    [Collection("Database")]
    public class ModelTests
    {
        /// <summary>
        /// Takes the fixture only so the shared database exists before any test runs.
        /// </summary>
        public ModelTests(Database database) { }

        [Fact]
        public void A_company_with_its_addresses_contacts_and_phones_reads_back_by_local_and_global_id()
        {
            var user = new User { Username = "ana" };
            user.Save(sync: false);
            var company = new Company { BrandName = "Acme", CreatedBy = user };
            company.Save();
            var address = new Address { Name = "HQ", City = "Campinas", Company = company };
            address.Save();
            var contact = new Contact { Name = "Bia", Company = company, Address = address, CreatedBy = user };
            contact.Save();
            new Phone { PhoneNumber = "123", Contact = contact, Company = company }.Save();
            // The second phone hangs off the address alone, so the company's Phones hold only the
            // first.
            new Phone { PhoneNumber = "456", Address = address }.Save();

            var read = Db.GetWithChildren<Company>(company.LocalId);
            Assert.Equal(("Acme", "ana"), (read.BrandName, read.CreatedBy.Username));
            Assert.Equal("HQ", Assert.Single(read.Addresses).Name);
            Assert.Equal("123", Assert.Single(read.Phones).PhoneNumber);
            var readContact = Db.GetWithChildren<Contact>(Assert.Single(read.Contacts).LocalId);
            Assert.Equal(("Bia", "HQ", "123"), (readContact.Name, readContact.Address.Name, Assert.Single(readContact.Phones).PhoneNumber));
            Assert.Equal("456", Assert.Single(Db.GetWithChildren<Address>(address.LocalId).Phones).PhoneNumber);

            // After the company gets global id 501, lookups by 501 find the same row and its
            // children, while 502 gives null.
            DualKeyHelper.UpdateGlobalId(typeof(Company), company.LocalId, 501);
            Assert.Equal(company.LocalId, Db.GetByGlobalId<Company>(501).LocalId);
            Assert.Equal("HQ", Assert.Single(Db.GetWithChildren<Company>(Db.GetByGlobalId<Company>(501).LocalId).Addresses).Name);
            Assert.Null(Db.GetByGlobalId<Company>(502));
        }

        [Fact]
        public void The_global_id_the_server_gives_is_coupled_to_the_local_row_and_to_the_rows_referencing_it()
        {
            var company = new Company { BrandName = "Local only" };
            company.Save();
            var contact = new Contact { Name = "Caio", Company = company };
            contact.Save();
            // Until the company has a global id, the contact's GlobalCompanyId stays 0.
            Assert.Equal(0, Db.Get<Contact>(contact.LocalId).GlobalCompanyId);

            DualKeyHelper.UpdateGlobalId(typeof(Company), company.LocalId, 601);
            // CoupleEntitiesReferencingTo writes 601 into the contact, which points at the company
            // by local id.
            DualKeyHelper.CoupleEntitiesReferencingTo(typeof(Company), company.LocalId);
            Assert.Equal(601, Db.Get<Contact>(contact.LocalId).GlobalCompanyId);
            // The global id is written once only.
            Assert.Throws<InvalidOperationException>(() => DualKeyHelper.UpdateGlobalId(typeof(Company), company.LocalId, 602));

            // A row that arrives with the global keys only gets the local ones on save.
            Db.Save(new Address { GlobalId = 700, GlobalCompanyId = 601, Name = "From server" });
            // On save, GlobalCompanyId 601 is resolved to the company's local id.
            Assert.Equal(company.LocalId, Db.GetByGlobalId<Address>(700).LocalCompanyId);
            // A second row with the same global id updates the stored one: it takes over the
            // existing LocalId and brings its new name.
            var again = new Address { GlobalId = 700, GlobalCompanyId = 601, Name = "Renamed" };
            Db.Save(again);
            Assert.Equal("Renamed", Db.GetByGlobalId<Address>(700).Name);
            Assert.Equal(Db.GetByGlobalId<Address>(700).LocalId, again.LocalId);
        }

        [Fact]
        public void The_integrity_checks_hold_back_a_record_whose_required_relation_has_no_global_id()
        {
            // A contact with global account, company and creator ids can publish. A local address
            // id with no global one holds it back, as does a missing global company id.
            var contact = new Contact { GlobalAccountId = 1, GlobalCompanyId = 2, GlobalCreatedById = 3 };
            Assert.True(ValidationSet.Instance.CanPublish(contact));
            contact.LocalAddressId = 4;
            Assert.False(ValidationSet.Instance.CanPublish(contact));
            Assert.False(ValidationSet.Instance.CanPublish(new Contact { GlobalAccountId = 1, GlobalCreatedById = 3 }));
            // A visit with only an account fails, while one with only an appointment's global id
            // passes.
            Assert.False(ValidationSet.Instance.CanPublish(new Visit { GlobalAccountId = 1 }));
            Assert.True(ValidationSet.Instance.CanPublish(new Visit { GlobalAppointmentId = 5 }));
        }

        [Fact]
        public void Save_queues_and_announces_unless_told_not_to_and_saves_new_related_rows_with_saveChildren()
        {
            var announced = new List<CompanyMessage>();
            // A strong reference keeps the subscription alive until the token is disposed.
            var token = Mvx.Resolve<IMvxMessenger>().Subscribe<CompanyMessage>(announced.Add, MvxReference.Strong);

            var company = new Company { BrandName = "Draft" };
            // With publish and notify off, the row still gets a local id but is neither queued nor
            // announced.
            company.Save(publish: false, notify: false);
            Assert.True(company.LocalId > 0);
            Assert.False(PublishingMessagesQueue.IsAwaiting(company));
            Assert.DoesNotContain(announced, m => m.Sender.LocalId == company.LocalId);

            company.Save();
            // A plain Save of the already stored row queues it with false as the third argument
            // and announces it with Created false. The company first stored through saveChildren
            // below is queued with true.
            Assert.True(PublishingMessagesQueue.IsEnqueued("Company", company.LocalId, false));
            Assert.False(Assert.Single(announced, m => m.Sender.LocalId == company.LocalId).Created);
            token.Dispose();

            var contact = new Contact { Name = "New", Company = new Company { BrandName = "New too" } };
            // saveChildren also stores the unsaved company and points the contact's LocalCompanyId
            // at it.
            contact.Save(saveChildren: true);
            Assert.Equal("New too", Db.GetWithChildren<Contact>(contact.LocalId).Company.BrandName);
            Assert.True(PublishingMessagesQueue.IsEnqueued("Company", contact.LocalCompanyId, true));
        }

        [Fact]
        public void Accepting_a_suggestion_stores_an_appointment_with_its_visit_and_scheduling()
        {
            var user = new User { Username = "rep" };
            user.Save(sync: false);
            var company = new Company { BrandName = "Suggested" };
            company.Save();
            var address = new Address { Name = "Shop", Company = company };
            address.Save();
            var suggestion = new Suggestion { SuggestedTo = user, Company = company, Address = address, SuggestionDate = DateTime.Now };
            suggestion.Save();
            // Tomorrow at 14:00, so the single scheduling must end at 14:30.
            var start = DateTime.Today.AddDays(1).AddHours(14);

            var accepted = Suggestion.AcceptSuggestion(suggestion, "Visit the shop", start);

            var read = Db.GetWithChildren<Appointment>(accepted.LocalId);
            read.GetDetails();
            Assert.Equal((AppointmentStatus.ToDo, "Suggested", "rep"), (read.Status, read.Company.BrandName, read.Person.Username));
            Assert.Equal(suggestion.LocalId, read.OriginSuggestion.LocalId);
            Assert.Equal("Shop", read.Visit.Address.Name);
            Assert.Equal(start.AddMinutes(30), Assert.Single(read.Schedulings).End);
            // The links are checked from both sides: the visit and the suggestion each lead back
            // to the appointment.
            Assert.Equal(read.LocalId, Db.GetWithChildren<Visit>(read.Visit.LocalId).Appointment.LocalId);
            Assert.Equal(read.LocalId, Assert.Single(Db.GetWithChildren<Suggestion>(suggestion.LocalId).Appointments).LocalId);
        }

        [Fact]
        public void Refusing_a_suggestion_stores_its_refusal_date_and_takes_it_out_of_the_open_ones()
        {
            var user = new User { Username = "rep-refusing" };
            user.Save(sync: false);
            var company = new Company { BrandName = "Not now" };
            company.Save();
            var suggestion = new Suggestion { SuggestedTo = user, Company = company, SuggestionDate = DateTime.Now };
            suggestion.Save();
            Assert.Equal(suggestion.LocalId, Assert.Single(Suggestion.GetActiveSuggestions(user)).LocalId);

            Suggestion.RefuseSuggestion(suggestion);

            // The refusal date must fall within the last minute.
            Assert.InRange(Db.Get<Suggestion>(suggestion.LocalId).RefusalDate, DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.Empty(Suggestion.GetActiveSuggestions(user));
        }
    }
}
