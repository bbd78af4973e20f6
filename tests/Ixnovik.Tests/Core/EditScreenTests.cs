/*
 * Tests the company, contact and proposal edit view models against the database. The constructor
 * saves an account and a user and writes their global ids, 8400 and 8401, to the account_id and
 * user_id settings. The Save helper subscribes to the view model's PostSave signal, runs its save
 * command and waits up to ten seconds, so reads happen only after writing has finished. Each test
 * then opens the matching display view model, or loads the stored entity, to check what was saved.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Cyroto.MvxPlugins.UI.Core;
using Ixnovik.Core;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Core.Signals;
using Ixnovik.Tests.DataModel;
using Xunit;

namespace Ixnovik.Tests.Core
{
    /// <summary>
    /// Ixnovik.Core's edit screens saving to the data model, each read back by the screen that shows it.
    /// </summary>
    [Collection("Database")]
    public class EditScreenTests
    {
        readonly Screen screen;

        public EditScreenTests(Database database)
        {
            screen = Screen.Start();
            Db.Save(new Account { GlobalId = 8400, AccountName = "Acme Sales" });
            IxnovikInfo.SetSetting("account_id", "8400");
            new User { GlobalId = 8401, Username = "ana-edits" }.Save(sync: false);
            IxnovikInfo.SetSetting("user_id", "8401");
        }

        /// <summary>Runs the screen's Save and waits until it has written everything.</summary>
        static void Save(IPostSaveSignal screen, ICommand save)
        {
            using (var saved = new ManualResetEventSlim())
            {
                // Subscribing before Execute means a save that completes during Execute still sets
                // the event.
                screen.PostSave += vm => saved.Set();
                save.Execute(null);
                Assert.True(saved.Wait(TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void A_company_needs_a_name_and_is_saved_with_its_phone_email_and_tag_then_edited()
        {
            new Tag { Value = "Bakery", ApplicableToCompany = true }.Save(sync: false);
            var create = new CompanyEditViewModel();
            create.Init(0);
            // Saving without a brand name gives only a BrandName error and stores nothing, so
            // LocalId stays 0.
            create.Save.Execute(null);
            Assert.Equal("BrandName", Assert.Single(create.Errors).Key);
            Assert.Equal(0, create.Company.LocalId);

            create.BrandName = "Padaria Sol";
            create.Phone.Model.PhoneNumber = "11 5555-0101";
            create.Email.Model.EmailAddress = "contato@padariasol.example";
            // The tag comes from the view model's Tags list, which must include the Bakery tag
            // saved above with ApplicableToCompany.
            create.TagAttributions.Add(new TagAttribution { Tag = create.Tags.Single(t => t.Value == "Bakery"), AttributionDate = DateTime.Now });
            Save(create, create.Save);

            var shown = new CompanyViewModel();
            shown.Init(create.Company.LocalId);
            Assert.Equal(("Padaria Sol", "11 5555-0101", "contato@padariasol.example", "Bakery"),
                (shown.BrandName, shown.Phone.Model.PhoneNumber, shown.Email.Model.EmailAddress, Assert.Single(shown.Tags).Value));

            var edit = new CompanyEditViewModel();
            edit.Init(create.Company.LocalId);
            edit.BrandName = "Padaria Sol Nascente";
            edit.Phone.Model.PhoneNumber = "11 5555-0202";
            // Editing keeps the same local id. The single stored phone afterwards shows the phone
            // was replaced, not added.
            Save(edit, edit.Save);

            var company = Db.GetWithChildren<Company>(create.Company.LocalId);
            // Account and creator come from the settings written in the constructor, 8400 and
            // 8401.
            Assert.Equal(("Padaria Sol Nascente", 8400, 8401), (company.BrandName, company.Account.GlobalId, company.CreatedBy.GlobalId));
            Assert.Equal("11 5555-0202", Assert.Single(company.GetPhones()).PhoneNumber);
        }

        [Fact]
        public void A_contact_is_saved_with_two_emails_and_a_phone()
        {
            var company = new Company { BrandName = "Padaria Lua" };
            company.Save(sync: false);
            var edit = new ContactEditViewModel();
            edit.Init(company.LocalId, 0);
            edit.Name = "Clara Souza";
            edit.Emails[0].Model.EmailAddress = "clara@lua.example";
            // Emails[0] exists from the start, and AddEmail appends the second row.
            edit.AddEmail.Execute(null);
            edit.Emails[1].Model.EmailAddress = "compras@lua.example";
            edit.Phones[0].Model.PhoneNumber = "11 5555-0303";
            Save(edit, edit.Save);

            var shown = new ContactViewModel();
            shown.Init(company.LocalId, edit.Contact.LocalId);
            Assert.Equal(("Clara Souza", company.LocalId), (shown.Name, shown.Contact.LocalCompanyId));
            // The addresses are sorted before comparing, because the shown order is not what this
            // test checks.
            Assert.Equal(new[] { "clara@lua.example", "compras@lua.example" }, shown.Emails.Select(e => e.Model.EmailAddress).OrderBy(e => e));
            Assert.Equal("11 5555-0303", Assert.Single(shown.Phones).Model.PhoneNumber);
        }

        [Fact]
        public void A_proposal_needs_a_code_and_a_value_and_is_stored_on_the_opportunity_with_its_expiration_and_appraisal()
        {
            var company = new Company { BrandName = "Padaria Estrela" };
            company.Save(sync: false);
            var opportunity = new Opportunity { Name = "Fornos", Company = company };
            opportunity.Save(sync: false);

            var edit = new ProposalEditViewModel();
            edit.Init(opportunity.LocalId);
            edit.Save.Execute(null);
            // Both errors are expected, in this key order.
            Assert.Equal(new[] { "ExternalAppCode", "Value" }, edit.Errors.Keys);

            edit.ExternalAppCode = "P-17";
            edit.ValueText = "1234.5";
            // A Brazilian phone shows the value and a bound field writes the shown text back.
            var culture = CultureInfo.CurrentCulture;
            // Reassigning ValueText under pt-BR acts like a bound field writing back the text as
            // displayed. The stored Value must still come out as 1234.5.
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            edit.ValueText = edit.ValueText;
            CultureInfo.CurrentCulture = culture;
            edit.ShowExpirationPicker.Execute(null);
            var picker = screen.Next<ListItemPicker>();
            // The row labelled 60 days is chosen by its key, so the proposal must expire 60 days
            // from today.
            picker.OnItemSelected(picker.Items.Single(row => row.Value == "60 days").Key);
            edit.Appraisal = 70;
            Save(edit, edit.Save);

            var shown = new OpportunityViewModel();
            shown.Init(opportunity.LocalId, company.LocalId);
            var proposal = Assert.Single(shown.Proposals).Proposal;
            // A new proposal is expected with status O.
            Assert.Equal(("P-17", 1234.5m, DateTime.Today.AddDays(60), "O"), (proposal.ExternalAppCode, proposal.Value, proposal.ExpiresOn, proposal.Status));
            Assert.Equal(70, proposal.GetLastAppraisal().Probability);
        }
    }
}
