/*
 * Checks the company and contact pickers' search against rows saved under a signed-in seller.
 * Company search matches part of the brand name with accents ignored, so "sao jo" finds "Padaria
 * São João". It skips inactive companies, so "Sol" finds nothing. Contact search is scoped to one
 * company: "Bia" finds only the bakery's Bia.
 */
using System.Linq;
using Ixnovik.Core;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Providers;
using Ixnovik.Core.Shared;
using Ixnovik.Tests.DataModel;
using Xunit;

namespace Ixnovik.Tests.Core
{
    [Collection("Database")]
    public class SearchProviderTests
    {
        public SearchProviderTests(Database database)
        {
            CoreHost.Start();
        }

        [Fact]
        public void The_pickers_find_a_saved_company_by_part_of_its_name_accents_aside_and_its_contacts_by_part_of_theirs()
        {
            // The account row is inserted directly on a connection, and its global id 8101 matches
            // the account_id setting below.
            using (var conn = IxnovikDatabase.GetConnection())
                conn.Insert(new Account { GlobalId = 8101, AccountName = "Seller" });
            var user = new User { Username = "seller" };
            user.Save(sync: false);
            DualKeyHelper.UpdateGlobalId(typeof(User), user.LocalId, 8102);
            IxnovikInfo.SetSetting("user_id", "8102");
            IxnovikInfo.SetSetting("account_id", "8101");

            var bakery = new Company { BrandName = "Padaria São João", IsActive = true };
            bakery.Save(sync: false);
            new Company { BrandName = "Padaria Sol", IsActive = false }.Save(sync: false);
            new Contact { Name = "Bia Conceição", Company = bakery }.Save(sync: false);
            new Contact { Name = "Caio Prado", Company = bakery }.Save(sync: false);
            var other = new Company { BrandName = "Other", IsActive = true };
            other.Save(sync: false);
            new Contact { Name = "Bia Lima", Company = other }.Save(sync: false);

            var companies = new CompanySearchProvider().Search("sao jo").Cast<CompanyCellViewModel>();
            Assert.Equal("Padaria São João", Assert.Single(companies).Model.BrandName);
            Assert.Empty(new CompanySearchProvider().Search("Sol"));

            var contacts = new ContactSearchProvider(bakery).Search("Bia").Cast<ContactCellViewModel>();
            Assert.Equal("Bia Conceição", Assert.Single(contacts).Name);
            // Count is read from a fresh provider with no search run and gives the bakery's two
            // contacts, not the other company's.
            Assert.Equal(2, new ContactSearchProvider(bakery).Count);
        }
    }
}
