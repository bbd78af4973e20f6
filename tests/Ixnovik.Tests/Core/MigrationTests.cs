/*
 * Tests the migration of a version 5 database to version 9. Raw SQL builds the version 5 state: a
 * UserProfile row with the user's pin, manager flag and account, and two queue rows without
 * transaction ids. One of those rows has a message id and the other is marked published. The
 * highest ArbitraryMessage id is recorded first, so only messages the migration adds are checked.
 * Afterwards no migration is required, and the version settings are raised. The profile fields
 * must sit on the user, and the queue and resync messages must match the lists below.
 */
using System.Linq;
using Ixnovik.Core;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Tests.DataModel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ixnovik.Tests.Core
{
    [Collection("Database")]
    public class MigrationTests
    {
        public MigrationTests(Database database)
        {
            CoreHost.Start();
        }

        [Fact]
        public void A_database_of_version_5_is_brought_to_version_9_by_the_migrations_in_order()
        {
            // Version 5, the one before the oldest migration: profiles in their own table, the
            // queue without transactions, remote settings received.
            var user = new User { Username = "migrated", PinCode = null };
            user.Save(sync: false);
            int lastMessage;
            using (var conn = IxnovikDatabase.GetConnection())
            {
                // IF NOT EXISTS keeps the statement working whether or not the test database
                // already has the table.
                conn.Execute("CREATE TABLE IF NOT EXISTS UserProfile (LocalUserId integer, BirthDate datetime, Picture varchar, LanguageCode varchar, CurrencyCode varchar, CountryCode varchar, PinCode varchar, Blocked integer, IsManager integer, ReceiveEmail integer, IsActive integer, LocalAccountId integer, GlobalAccountId integer, ModificationTimestamp datetime, WasDeleted integer)");
                conn.Execute("INSERT INTO UserProfile (LocalUserId, PinCode, IsManager, IsActive, GlobalAccountId, Blocked, ReceiveEmail, WasDeleted) VALUES (?, '4321', 1, 1, 7, 0, 0, 0)", user.LocalId);
                conn.Execute("INSERT INTO PublishingMessagesQueue (ObjectClassName, ObjectLocalId, MessageId, TransactionUuid) VALUES ('Company', 901, 12, NULL)");
                conn.Execute("INSERT INTO PublishingMessagesQueue (ObjectClassName, ObjectLocalId, MessageId, TransactionUuid, WasPublishedToBroker) VALUES ('Company', 902, NULL, NULL, 1)");
                // coalesce yields 0 on an empty table, so the later LocalId > ? filter still
                // covers every new message.
                lastMessage = conn.ExecuteScalar<int>("SELECT coalesce(max(LocalId), 0) FROM ArbitraryMessage");
            }
            // This version setting is where the migrations start, and it must read 9 afterwards.
            IxnovikInfo.SetSetting("database_version", 5);
            IxnovikInfo.SetSetting("ixnovik_app_version", "1.9 (build 19)");
            IxnovikInfo.SetSetting("account_id", "7");
            IxnovikInfo.InitialSyncComplete = true;
            IxnovikSettings.DidReceiveRemoteSettings = true;

            Assert.True(MigrationService.IsMigrationRequired);
            MigrationService.MigrateDatabase();

            Assert.False(MigrationService.IsMigrationRequired);
            Assert.Equal((9, "2.0 (build 20)"), (IxnovikInfo.GetSetting<int>("database_version"), IxnovikInfo.GetSetting<string>("ixnovik_app_version")));
            var migrated = Db.Get<User>(user.LocalId);
            // The pin, manager flag and account id from UserProfile must now be on the User row
            // itself.
            Assert.Equal(("4321", true, 7), (migrated.PinCode, migrated.IsManager, migrated.GlobalAccountId));
            using (var conn = IxnovikDatabase.GetConnection())
            {
                // The row that had a MessageId must be gone. The other must be kept, reset to
                // unpublished and given a transaction id.
                Assert.Equal(0, conn.ExecuteScalar<int>("SELECT count(*) FROM PublishingMessagesQueue WHERE ObjectLocalId = 901"));
                var kept = conn.Query<PublishingMessagesQueue>("SELECT * FROM PublishingMessagesQueue WHERE ObjectLocalId = 902").Single();
                Assert.False(kept.WasPublishedToBroker);
                Assert.NotNull(kept.TransactionUuid);
                var resyncs = conn.Query<ArbitraryMessage>("SELECT * FROM ArbitraryMessage WHERE LocalId > ? ORDER BY LocalId", lastMessage)
                    .Select(m => JObject.Parse(m.Message)).ToList();
                Assert.All(resyncs, m => Assert.Equal("MODEL_RESYNC", (string)m["message_type"]));
                // Eight MODEL_RESYNC messages in id order, each a model with a global id or * for
                // all rows. Account 7 appears twice.
                Assert.Equal(new[] { "common.account 7", "common.accountworkingday *", "common.account 7", "gamification.achievement *",
                    "gamification.unlockedachievement *", "goals.goalattributionstats *", "sales_fencing.userstats *", "sales_fencing.statschampions *" },
                    resyncs.Select(m => m["model"] + " " + m["global_id"]));
                // Each of the eight new messages must also be queued for publishing.
                Assert.Equal(8, conn.ExecuteScalar<int>("SELECT count(*) FROM PublishingMessagesQueue WHERE ObjectClassName = 'ArbitraryMessage' AND ObjectLocalId > ?", lastMessage));
            }
            // The migration is expected to clear the remote settings flag that was set before it
            // ran.
            Assert.False(IxnovikSettings.DidReceiveRemoteSettings);
        }
    }
}
