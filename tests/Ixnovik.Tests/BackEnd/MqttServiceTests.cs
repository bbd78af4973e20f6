using System;
using System.Threading;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.Background;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Tests.Background;
using Ixnovik.Tests.DataModel;
using Mirevo.MvxPlugins.Connectivity;
using Mqtt.Plugin.M2Mqtt.Droid;
using Xunit;

namespace Ixnovik.Tests.BackEnd
{
    /// <summary>
    /// Ixnovik.Core.Background's MQTT service on the app's MQTT client, against the back end at broker.example:8883.
    /// </summary>
    [Collection("Database")]
    public class MqttServiceTests
    {
        class Online : IConnectivity
        {
            public event EventHandler ConnectionEstablished;
            public event EventHandler ConnectionLost;
        }

        public MqttServiceTests(Database database)
        {
            BackEnd.EnsureRunning();
        }

        [Fact]
        public void The_service_logs_in_over_TLS_takes_the_settings_sent_and_a_saved_company_comes_back_with_a_global_id()
        {
            Host.SignIn(BackEnd.AccountId, BackEnd.UserId);
            // Another run may be on the same back end; a device id of its own keeps the sessions apart.
            IxnovikInfo.DeviceId = Guid.NewGuid().ToString("N").Substring(0, 22);
            IxnovikInfo.SetSetting("username", BackEnd.UserName);
            IxnovikInfo.SetSetting("apikey", BackEnd.ApiKey);
            IxnovikInfo.SetSetting("bundle_sync_complete", true);
            // Registered at login already; sending it again needs the Android device plugin.
            IxnovikInfo.DeviceInfoUpdated = false;
            var account = new Account { GlobalId = BackEnd.AccountId, AccountName = "Demo Field Sales" };
            Db.Save(account);
            var company = new Company { BrandName = "Bäckerei Nord", Account = account };
            company.Save(autoSync: true);

            var service = new MqttService(new MvxDroidMqttClient(), new Online(), Mvx.Resolve<IMvxMessenger>());
            new Thread(service.Run) { IsBackground = true }.Start();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => Db.Get<Company>(company.LocalId).GlobalId > 0, TimeSpan.FromSeconds(30)));
                Assert.DoesNotContain(PublishingMessagesQueue.GetAwaiting(nameof(Company)), q => q.ObjectLocalId == company.LocalId);
                Assert.True(SpinWait.SpinUntil(() => IxnovikSettings.DidReceiveRemoteSettings, TimeSpan.FromSeconds(10)));
            }
            finally
            {
                service.Dispose();
            }
        }
    }
}
