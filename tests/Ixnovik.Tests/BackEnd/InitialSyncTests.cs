/*
 * Runs the app's first sync against the stub back end with the real Net, IO and MQTT plugins,
 * while the MQTT service runs on a background thread of its own. The test stores the settings a
 * login leaves, with a fresh device id, and registers the service as IMqttService before
 * InitialSync runs, with 90 seconds allowed. It then checks the finished flag and setting, and
 * that seeded rows were stored and linked by local id. Last, it checks that the device's queued
 * request is published once the service is nudged; the service is disposed even on failure.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cyroto.MvxPlugins.IO.Core;
using Cyroto.MvxPlugins.Net.Core;
using Ixnovik.Core.Background;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Tests.Core;
using Ixnovik.Tests.DataModel;
using Ixnovik.Tests.Plugins;
using Mirevo.MvxPlugins.Application;
using Mirevo.MvxPlugins.Connectivity;
using Mqtt.Plugin.M2Mqtt;
using Mqtt.Plugin.M2Mqtt.Droid;
using Xunit;

namespace Ixnovik.Tests.BackEnd
{
    /// <summary>
    /// Ixnovik.Core.Background's first sync, beside its MQTT service, on the app's Net, IO and MQTT plugins, against the
    /// back end at tech.sync-host.example and broker.example.
    /// </summary>
    [Collection("Database")]
    public class InitialSyncTests
    {
        /// <summary>
        /// Raises neither event, so the service sees a connection that never changes during the
        /// test.
        /// </summary>
        class Online : IConnectivity
        {
            public event EventHandler ConnectionEstablished;
            public event EventHandler ConnectionLost;
        }

        public InitialSyncTests(Database database)
        {
            BackEnd.EnsureRunning();
            CoreHost.Start();
            PluginTests.Load<Cyroto.MvxPlugins.Net.PluginLoader, IHttpWebRequest>();
            PluginTests.Load<Cyroto.MvxPlugins.IO.PluginLoader, IFile>();
            PluginTests.Load<global::Mqtt.Plugin.M2Mqtt.PluginLoader, IMqttClient>();
            // Device registration reads serial number, platform and OS version from this proxy;
            // any other member throws.
            Mvx.RegisterSingleton<IDevice>(DispatchProxy.Create<IDevice, LoginTests.Phone>());
        }

        [Fact]
        public void The_first_sync_cleans_the_session_then_loads_the_bundle_and_journal_and_links_the_seeded_rows()
        {
            // As the login left it.
            IxnovikInfo.SetSetting("account_id", BackEnd.AccountId.ToString());
            IxnovikInfo.SetSetting("user_id", BackEnd.UserId.ToString());
            IxnovikInfo.SetSetting("username", BackEnd.UserName);
            IxnovikInfo.SetSetting("apikey", BackEnd.ApiKey);
            // A 22-character hex id of its own keeps this run's broker session apart from other
            // runs on the same back end.
            IxnovikInfo.DeviceId = Guid.NewGuid().ToString("N").Substring(0, 22);

            var service = new MqttService(new MvxDroidMqttClient(), new Online(), Mvx.Resolve<IMvxMessenger>());
            Mvx.RegisterSingleton<IMqttService>(service);
            // Run blocks, so it gets its own thread; IsBackground keeps a hung service from
            // holding the test process open.
            new Thread(service.Run) { IsBackground = true }.Start();
            try
            {
                var sync = new InitialSync();
                var finished = false;
                sync.OnStatus += status => { };
                sync.OnProgress += progress => { };
                // If OnFinished never fires, finished stays false and the assertion after the wait
                // fails.
                sync.OnFinished += ok => finished = ok;
                // Sync runs on the thread pool so the wait can give up after 90 seconds instead of
                // blocking the test forever.
                Assert.True(Task.Run(sync.Sync).Wait(TimeSpan.FromSeconds(90)));

                Assert.True(finished);
                Assert.True(IxnovikInfo.GetSetting<bool>("initial_sync_complete"));
                var company = Db.GetByGlobalId<Company>(31);
                Assert.Equal(("Acme", BackEnd.AccountId), (company.BrandName, company.GlobalAccountId));
                // The address with global id 41 must point at the company's local id, which shows
                // the sync linked the two rows.
                Assert.Equal(company.LocalId, Db.GetByGlobalId<Address>(41).LocalCompanyId);
                Assert.Equal("Ana", Db.GetByGlobalId<User>(BackEnd.UserId).FirstName);
                // The request for the device's own rows leaves the queue once the broker has it; the
                // app's screens nudge the service as SyncService.PublishNow does.
                service.PublishNow();
                // Polls for up to 20 seconds until no ArbitraryMessage is waiting in the
                // publishing queue.
                Assert.True(SpinWait.SpinUntil(() => PublishingMessagesQueue.GetAwaiting(nameof(ArbitraryMessage)).Count == 0, TimeSpan.FromSeconds(20)));
            }
            finally
            {
                // Disposed in finally, so a failed assertion still releases the service.
                service.Dispose();
            }
        }
    }
}
