/*
 * Walks the opportunity edit screen through removing its only invite and saving, then checks what
 * was stored. The test seeds an account, a signed-in user with a global id, an invited user, a
 * company and an opportunity. It then waits up to ten seconds for PostSave before reading the
 * database. The invite must be marked REVOKED, and a single OpportunityRevoke row for the
 * opportunity must name the invited user and be enqueued for publishing.
 */
using System;
using System.Linq;
using System.Threading;
using Ixnovik.Core;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Tests.DataModel;
using Xunit;

namespace Ixnovik.Tests.Core
{
    [Collection("Database")]
    public class OpportunityInviteTests
    {
        public OpportunityInviteTests(Database database)
        {
            Screen.Start();
        }

        [Fact]
        public void Removing_an_invite_and_saving_queues_a_revoke_and_marks_the_invite_revoked()
        {
            Db.Save(new Account { GlobalId = 8301, AccountName = "Acme Sales" });
            IxnovikInfo.SetSetting("account_id", "8301");
            var ana = new User { Username = "ana-invites" };
            ana.Save(sync: false);
            // The inviting user gets global id 8302, the same value then stored as the user_id
            // setting.
            DualKeyHelper.UpdateGlobalId(typeof(User), ana.LocalId, 8302);
            IxnovikInfo.SetSetting("user_id", "8302");
            var bruno = new User { Username = "bruno-invites", FirstName = "Bruno" };
            bruno.Save(sync: false);
            var company = new Company { BrandName = "Padaria", IsActive = true };
            company.Save(sync: false);
            var opportunity = new Opportunity { Name = "Fornos", Company = company };
            opportunity.Save(sync: false);
            var invite = new OpportunityInvite { Opportunity = opportunity, Invites = bruno, InvitedBy = ana, Status = OpportunityInviteStatus.ACCEPTED };
            invite.Save(sync: false);

            var edit = new OpportunityEditViewModel();
            edit.Init(opportunity.LocalId, company.LocalId);
            var saved = new ManualResetEventSlim();
            edit.PostSave += vm => saved.Set();
            edit.Invites.Single().RemoveItem.Execute(null);
            Assert.Empty(edit.Invites);
            edit.Save.Execute(null);

            // A false result here means PostSave never fired within the wait, and the database
            // checks below would read a state from before the save.
            Assert.True(saved.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(OpportunityInviteStatus.REVOKED, Db.Get<OpportunityInvite>(invite.LocalId).Status);
            using (var conn = IxnovikDatabase.GetConnection())
            {
                var revoke = Assert.Single(conn.Table<OpportunityRevoke>().Where(r => r.LocalOpportunityId == opportunity.LocalId).ToList());
                Assert.Equal(bruno.LocalId, revoke.LocalRevokesId);
                Assert.True(PublishingMessagesQueue.IsEnqueued(nameof(OpportunityRevoke), revoke.LocalId, true));
            }
        }
    }
}
