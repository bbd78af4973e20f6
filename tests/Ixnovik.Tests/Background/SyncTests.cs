/*
 * Runs the app's sync code against an in-process MQTTnet broker on a free loopback port. A fresh
 * instance per test signs the device in as account 7200 and user 7201, starts the broker with a
 * hook that collects every payload this device's client publishes, and sets up the app's MQTT
 * client without connecting it. Tests that need the broker connect and subscribe to the device
 * topic themselves. They then either publish through the publishing queue and read what the broker
 * got, or inject server messages and wait until the receiving pool has handled each one before
 * checking the database. The bundle and journal tests skip the broker and hand text readers
 * straight to the loaders. Dispose disconnects, stops the broker and deletes the client's
 * persistence folder.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core;
using Ixnovik.Core.Background;
using Ixnovik.Core.Background.Communication.RemoteModels;
using Ixnovik.Core.DataModel;
using Ixnovik.Tests.Core;
using Ixnovik.Tests.DataModel;
using MqttApplicationMessageBuilder = MQTTnet.MqttApplicationMessageBuilder;
using MQTTnet.Server;
using Mqtt.Plugin.M2Mqtt;
using Mqtt.Plugin.M2Mqtt.Droid;
using Mqtt.Plugin.M2Mqtt.Persistence;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ixnovik.Tests.Background
{
    /// <summary>
    /// Ixnovik.Core.Background's publishing queue and receiving pool on the app's MQTT client, with an MQTTnet broker on
    /// loopback standing in for the back end; and the bundle and journal loaders.
    /// </summary>
    [Collection("Database")]
    public class SyncTests : IDisposable
    {
        /// <summary>
        /// Used both as the client's connect timeout and as the limit on every wait below, so a
        /// step that hangs fails the test after ten seconds.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        /// <summary>
        /// The topic the back end uses to reach this device: the signed-in account 7200 plus
        /// Host.DeviceId, which is also the client id set below.
        /// </summary>
        const string DeviceTopic = "7200/control/devices/" + Host.DeviceId;

        readonly MqttServer broker;
        /// <summary>
        /// Filled by the broker's publish hook and read with TryTake, so a test can wait up to Wait
        /// for the one message it expects.
        /// </summary>
        readonly BlockingCollection<string> brokerGot = new BlockingCollection<string>();
        readonly IMqttClient client;
        /// <summary>
        /// A unique folder per test instance, so pending publishes the client persists in one test
        /// never reach another; Dispose removes it.
        /// </summary>
        readonly string storage = Path.Combine(Path.GetTempPath(), "mqttpersist-" + Guid.NewGuid().ToString("N"));

        public SyncTests(Database database)
        {
            // Registers fresh in-memory settings, so nothing set by an earlier test carries over;
            // 7200 must match the account in DeviceTopic and the account GlobalIds the tests save.
            Host.SignIn(accountId: 7200, userId: 7201);

            // Binding to port 0 lets the OS pick a free port; the listener is stopped at once so
            // the broker below can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var options = new MqttServerFactory().CreateServerOptionsBuilder().WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(port).Build();
            broker = new MqttServerFactory().CreateMqttServer(options);
            broker.InterceptingPublishAsync += e =>
            {
                // Only publishes from the app's client, whose id is Host.DeviceId, are collected.
                if (e.ClientId == Host.DeviceId)
                    brokerGot.Add(MQTTnet.MqttApplicationMessageExtensions.ConvertPayloadToString(e.ApplicationMessage));
                return System.Threading.Tasks.Task.CompletedTask;
            };
            // Blocking here means the broker already accepts connections before any test calls
            // client.Connect.
            broker.StartAsync().Wait();

            // Configured only; each test that uses the broker connects it itself, so the bundle
            // tests never open a connection.
            client = new MvxDroidMqttClient();
            client.ClientOptions = new MqttClientOptions { ConnectTimeout = Wait, KeepAliveInterval = TimeSpan.FromSeconds(90),
                Persistence = new FilePersistenceOptions { StoragePath = storage }, PublishAfterSubscription = true };
            client.ConnectOptions = new MqttConnectionOptions { BrokerAddress = "localhost", BrokerPort = port, ClientId = Host.DeviceId,
                UserName = "rep", Password = "api-key" };
        }

        public void Dispose()
        {
            // The client disconnects first, then the broker is stopped and disposed, and the
            // persistence folder is deleted only if the client created it.
            client.Disconnect();
            broker.StopAsync(new MqttServerStopOptions()).Wait();
            broker.Dispose();
            if (Directory.Exists(storage))
                Directory.Delete(storage, true);
        }

        /// <summary>A message from the back end to this device, handled by the pool before it returns.</summary>
        void ServerSends(MqttMessageReceivingPool pool, JObject message)
        {
            using (var handled = new ManualResetEventSlim())
            {
                // The handler is attached before the message is injected, so a message handled
                // quickly cannot be missed; the caller must already have connected and subscribed
                // to DeviceTopic, or the wait below fails after Wait.
                Action<string> done = m => handled.Set();
                pool.OnMessageReceived += done;
                broker.InjectApplicationMessage(new InjectedMqttApplicationMessage(new MqttApplicationMessageBuilder()
                    .WithTopic(DeviceTopic).WithPayload(message.ToString()).WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce).Build())).Wait();
                Assert.True(handled.Wait(Wait));
                pool.OnMessageReceived -= done;
            }
        }

        /// <summary>
        /// Assert.Single both checks and returns the entry: it fails when the company has no
        /// awaiting Company entry, or more than one.
        /// </summary>
        static PublishingMessagesQueue Queued(Company company) =>
            Assert.Single(PublishingMessagesQueue.GetAwaiting(nameof(Company)), q => q.ObjectLocalId == company.LocalId);

        [Fact]
        public void A_saved_change_is_published_as_MODEL_SAVE_and_leaves_the_queue_only_on_its_acknowledgement()
        {
            var account = new Account { GlobalId = 7200, AccountName = "Acme Sales" };
            Db.Save(account);
            var company = new Company { BrandName = "Padaria", Account = account };
            // Saving with autoSync adds one awaiting queue entry, whose TransactionUuid the
            // assertions below compare against.
            company.Save(autoSync: true);
            var entry = Queued(company);

            client.Connect();
            client.Subscribe(new[] { DeviceTopic }, new byte[] { 1 });
            using (var queue = new MqttPublishingQueue(client) { Qos = 1, Topic = "7200/control/data/device/" + Host.DeviceId })
            using (var pool = new MqttMessageReceivingPool(client))
            {
                // One entry was awaiting, so one message goes out.
                Assert.Equal(1, queue.Publish());
                Assert.True(brokerGot.TryTake(out string sent, Wait));
                var message = JObject.Parse(sent);
                // pk is null because the company has no global id yet; the transaction_uuid ties
                // the message to its queue entry.
                Assert.Equal(("MODEL_SAVE", "crm.company", JTokenType.Null, entry.TransactionUuid),
                    ((string)message["message_type"], (string)message["model"], message["pk"].Type, (string)message["transaction_uuid"]));
                // internal_id carries the local id so the server's echo can be matched back, and
                // account carries the account's global id 7200, not its local id.
                Assert.Equal((company.LocalId, 7200, "Padaria"),
                    ((int)message["fields"]["internal_id"], (int)message["fields"]["account"], (string)message["fields"]["brand_name"]));

                // The broker's PUBACK marks it sent; a crm.company waits for the server's echo.
                Assert.True(SpinWait.SpinUntil(() => client.PendingPublishesCount == 0, Wait));
                // The entry stays queued, only flagged as published, and the next Publish sends
                // nothing because it is already flagged.
                Assert.True(Queued(company).WasPublishedToBroker);
                Assert.Equal(0, queue.Publish());

                // Builds the server's echo of this device's save: sender is this device, and pk
                // 7202 is the global id the server assigned.
                JObject Echo(string uuid) => new JObject { ["message_type"] = "MODEL_SAVE", ["model"] = "crm.company", ["sender"] = Host.DeviceId,
                    ["pk"] = 7202, ["transaction_uuid"] = uuid, ["fields"] = new JObject { ["internal_id"] = company.LocalId } };
                // An echo whose uuid matches no entry leaves the entry in place; Queued still
                // finds exactly one.
                ServerSends(pool, Echo(Guid.NewGuid().ToString()));
                Queued(company);

                // With the entry's own uuid, the echo removes the entry and writes 7202 into the
                // company's GlobalId.
                ServerSends(pool, Echo(entry.TransactionUuid));
                Assert.DoesNotContain(PublishingMessagesQueue.GetAwaiting(nameof(Company)), q => q.ObjectLocalId == company.LocalId);
                Assert.Equal(7202, Db.Get<Company>(company.LocalId).GlobalId);
            }
        }

        [Fact]
        public void A_MODEL_SAVE_from_the_server_is_stored_and_coupled_to_the_rows_it_references_and_that_reference_it()
        {
            var account = new Account { GlobalId = 7300, AccountName = "Acme Sales" };
            Db.Save(account);
            // A contact that came before its company: only the global key is known.
            var contact = new Contact { Name = "Rita", GlobalCompanyId = 7301 };
            // The contact refers to company 7301 by global key only, since no company row exists
            // yet.
            contact.Save(sync: false);

            client.Connect();
            client.Subscribe(new[] { DeviceTopic }, new byte[] { 1 });
            using (var pool = new MqttMessageReceivingPool(client))
            {
                IDualPrimaryKey received = null;
                pool.OnModelReceived += m => received = m;
                // Comes from another device, with the account given by its global id 7300 and the
                // company's global id 7301 as pk.
                ServerSends(pool, new JObject { ["message_type"] = "MODEL_SAVE", ["model"] = "crm.company", ["sender"] = "other-device",
                    ["pk"] = 7301, ["fields"] = new JObject { ["account"] = 7300, ["brand_name"] = "Mercado" } });

                var company = Db.GetByGlobalId<Company>(7301);
                // The account's global id 7300 is resolved to the local account row saved above.
                Assert.Equal(("Mercado", account.LocalId), (company.BrandName, company.LocalAccountId));
                // The waiting contact gets its local company id filled in once the company row
                // arrives.
                Assert.Equal(company.LocalId, Db.Get<Contact>(contact.LocalId).LocalCompanyId);
                Assert.Equal(7301, received.GlobalId);
                // A model received from the server is not queued to be published back.
                Assert.DoesNotContain(PublishingMessagesQueue.GetAwaiting(nameof(Company)), q => q.ObjectLocalId == company.LocalId);
            }
        }

        [Fact]
        public void An_appointment_the_back_end_pushes_before_its_scheduling_joins_the_list_when_the_scheduling_comes()
        {
            // The view model resolves these through Mvx, so proxies are registered before it is
            // created.
            Mvx.RegisterSingleton<IIxnovikApp>(DispatchProxy.Create<IIxnovikApp, Screen.Nothing>());
            Mvx.RegisterSingleton<IBackgroundService>(DispatchProxy.Create<IBackgroundService, Screen.Nothing>());
            Mvx.RegisterSingleton<IMvxViewModelLocator>(new IxnovikViewLocator());
            // User 7201 is the signed-in user and company 7701 is the one the pushed appointment
            // names, so both references resolve locally.
            Db.Save(new User { GlobalId = 7201, FirstName = "Ana", IsActive = true });
            Db.Save(new Company { GlobalId = 7701, BrandName = "Padaria" });
            var list = new AppointmentsViewModel();
            list.OnCreate();
            // Waits for the list's first fetch to end, so the empty list checked below cannot come
            // from a fetch still running.
            Assert.True(SpinWait.SpinUntil(() => !list.IsFetching, Wait));

            client.Connect();
            client.Subscribe(new[] { DeviceTopic }, new byte[] { 1 });
            try
            {
                // Disposed when the try block ends, before the list is closed in finally.
                using var pool = new MqttMessageReceivingPool(client);
                // Raised (for the new-appointment notification) once the list has taken the message.
                IDualPrimaryKey received = null;
                pool.OnModelReceived += m => received = m;
                ServerSends(pool, new JObject { ["message_type"] = "MODEL_SAVE", ["model"] = "calendr.appointment", ["pk"] = 7702,
                    ["fields"] = new JObject { ["name"] = "Visit", ["person"] = 7201, ["status"] = "T", ["company"] = 7701 } });
                // The pool raises OnModelReceived for the appointment even though it has no
                // scheduling yet.
                Assert.Equal(7702, received?.GlobalId);
                // Without a scheduling, the appointment is not shown in the list.
                Assert.Empty(list.Appointments);
                ServerSends(pool, new JObject { ["message_type"] = "MODEL_SAVE", ["model"] = "calendr.visit", ["pk"] = 7704,
                    ["fields"] = new JObject { ["appointment"] = 7702 } });
                ServerSends(pool, new JObject { ["message_type"] = "MODEL_SAVE", ["model"] = "calendr.scheduling", ["pk"] = 7703,
                    ["fields"] = new JObject { ["appointment"] = 7702, ["beginning"] = "2030-01-02T10:00:00", ["end"] = "2030-01-02T11:00:00" } });
                // Single fails unless the arrival of the scheduling added exactly one row, showing
                // the appointment's name and its company's brand name.
                Assert.Equal(("Visit", "Padaria"), (list.Appointments.Single().Name, list.Appointments.Single().CompanyName));
                // Removing its row cancels it, as for a row the list loaded.
                list.Appointments.Single().RemoveItem.Execute(null);
                Assert.Equal(AppointmentStatus.Canceled, Db.GetByGlobalId<Appointment>(7702).Status);
            }
            finally
            {
                list.OnClose();
            }
        }

        [Fact]
        public void Emails_and_phones_go_out_linked_by_content_type_and_object_id_alone()
        {
            // Only the fields object of each serialized row is kept for the checks below.
            var email = RemoteModelSet.Instance.Get<Email>().Serialize(new Email { EmailAddress = "rita@padaria.example", GlobalAddressId = 41 })["fields"];
            var phone = RemoteModelSet.Instance.Get<Phone>().Serialize(new Phone { PhoneNumber = "555-0100", GlobalUserProfileId = 42 })["fields"];
            // The link is expressed through content_type and object_id taken from GlobalAddressId
            // 41, while the address field itself is null; the phone's check reads the same way
            // with user profile 42.
            Assert.Equal(("crm.address", 41, null), ((string)email["content_type"], (int)email["object_id"], email["address"]));
            Assert.Equal(("common.userprofile", 42, null), ((string)phone["content_type"], (int)phone["object_id"], phone["user_profile"]));
        }

        [Fact]
        public void A_bundle_loads_its_model_sections_and_the_journal_then_updates_and_adds_rows()
        {
            var bundle = Path.Combine(Database.Folder, "sync.bundle");
            // A line starting with @ names the model of the rows that follow it; each of the other
            // lines is one JSON row with a pk and fields.
            File.WriteAllLines(bundle, new[] {
                "@tagging.tag",
                "{\"pk\": 7401, \"fields\": {\"account\": 7400, \"value\": \"VIP\", \"applicable_to\": \"crm.company\", \"display_order\": 2}}",
                "{\"pk\": 7402, \"fields\": {\"account\": 7400, \"value\": \"Top seller\", \"applicable_to\": \"common.userprofile\"}}",
                // a model this app doesn't know: its rows are skipped, as the journal skips them
                "@reports.unknown",
                "{\"pk\": 7409, \"fields\": {\"account\": 7400, \"value\": \"Report\", \"applicable_to\": \"crm.company\"}}",
                "@gamification.achievement",
                "{\"pk\": 7403, \"fields\": {\"aggregation_code\": \"done_visits_count\", \"title\": \"Ten visits\", \"predicate\": [\"gte\", \"@value\", 10], \"points\": 5}}",
            });
            var sync = new BundleSync();
            // Status updates are ignored here.
            sync.OnStatus += s => { };
            using (var reader = new StreamReader(bundle))
                sync.Process(reader);

            Assert.True(sync.Completed);
            var vip = Db.GetByGlobalId<Tag>(7401);
            // applicable_to crm.company sets only ApplicableToCompany, and display_order 2 is
            // stored as given.
            Assert.Equal(("VIP", 7400, true, false, 2), (vip.Value, vip.GlobalAccountId, vip.ApplicableToCompany, vip.ApplicableToSalesman, vip.DisplayOrder));
            Assert.True(Db.GetByGlobalId<Tag>(7402).ApplicableToSalesman);
            // The predicate array is stored as compact JSON text.
            Assert.Equal("[\"gte\",\"@value\",10]", Db.GetByGlobalId<Achievement>(7403).Predicate);

            // Unlike the bundle, each journal line names its own model; the final empty string
            // makes the text end with a newline.
            var journal = string.Join("\n",
                "{\"model\": \"tagging.tag\", \"pk\": 7401, \"fields\": {\"account\": 7400, \"value\": \"Gold\", \"applicable_to\": \"crm.company\"}}",
                "{\"model\": \"reports.unknown\", \"pk\": 1, \"fields\": {}}",
                "{\"model\": \"tagging.tag\", \"pk\": 7404, \"fields\": {\"account\": 7400, \"value\": \"New\", \"applicable_to\": \"crm.opportunity\"}}",
                "");
            new JournalSync().Process(new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(journal))));

            var gold = Db.GetByGlobalId<Tag>(7401);
            // pk 7401 already exists, so the journal updates that row, keeping its LocalId, rather
            // than adding a new one.
            Assert.Equal((vip.LocalId, "Gold"), (gold.LocalId, gold.Value));
            Assert.True(Db.GetByGlobalId<Tag>(7404).ApplicableToOpportunity);
            // Three tags for account 7400 remain: 7401, 7402 and 7404; the rows of the unknown
            // model were not stored.
            Assert.Equal(3, Tag.GetAll().Count(t => t.GlobalAccountId == 7400));
        }

        [Fact]
        public void A_bundle_visit_without_a_form_has_none()
        {
            var bundle = Path.Combine(Database.Folder, "visit.bundle");
            File.WriteAllLines(bundle, new[] { "@calendr.visit", "{\"pk\": 7501, \"fields\": {\"appointment\": 7500}}" });
            var sync = new BundleSync();
            sync.OnStatus += s => { };
            using (var reader = new StreamReader(bundle))
                sync.Process(reader);

            // The bundle row has no form field, so LocalFormId stays null.
            Assert.Null(Db.GetByGlobalId<Visit>(7501).LocalFormId);
        }
    }
}
