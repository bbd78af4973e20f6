/*
 * Tests the settings view model's sign-out and diagnostics commands and the back office's control
 * messages, against the stub back end with the real IO and MQTT plugins. The constructor saves the
 * current Mvx container through reflection and starts a fresh one that carries over only the file
 * store. It registers a messenger, resource loader and JSON converter, then stores signed-in
 * settings with a device id unique to the test instance. Dispose recreates the database and puts
 * the old container back. Screen gathers the dialogs, navigation requests and app-end requests
 * that the tests wait for.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using Cirrious.CrossCore;
using Cirrious.CrossCore.IoC;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Json;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Plugins.ResourceLoader;
using Cirrious.MvvmCross.ViewModels;
using Cyroto.MvxPlugins.IO.Core;
using Cyroto.MvxPlugins.Location.Core;
using Cyroto.MvxPlugins.UI.Core;
using Ixnovik.Core;
using Ixnovik.Core.Background;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Tests.Core;
using Ixnovik.Tests.DataModel;
using Ixnovik.Tests.Plugins;
using Mirevo.MvxPlugins.Application;
using Mirevo.MvxPlugins.Connectivity;
using MqttClientFactory = MQTTnet.MqttClientFactory;
using MqttClientOptionsBuilder = MQTTnet.MqttClientOptionsBuilder;
using Mqtt.Plugin.M2Mqtt;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ixnovik.Tests.BackEnd
{
    /// <summary>
    /// What ends or changes Ana's session on this device, against the back end: her sign-out and
    /// diagnostics from Ixnovik.Core's settings screen, and the back office's control messages as Ixnovik.Core's App
    /// takes them from its MQTT service. Each test gets its own Mvx container and messenger (App
    /// registers and subscribes much), holding the database's file store; the process's is put back after.
    /// </summary>
    [Collection("Database")]
    public class SettingsAndBackOfficeTests : IDisposable
    {
        /// <summary>
        /// One bound for every wait in these tests, leaving room for broker round trips.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
        /// <summary>
        /// The private static field in which MvxSimpleIoCContainer keeps its current instance;
        /// reading and writing it lets a test swap containers and then restore the original.
        /// </summary>
        static readonly FieldInfo Container = typeof(MvxSimpleIoCContainer).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>The phone as App reads it at start: an Android one in English.</summary>
        public class Phone : LoginTests.Phone
        {
            /// <summary>
            /// Adds the language getter that App reads at start; every other member goes to the
            /// login test's phone, which throws for members it doesn't know.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) =>
                method.Name == "get_Language" ? "en" : base.Invoke(method, args);
        }

        /// <summary>
        /// Captured by the field initializer, before the constructor calls Initialize, so it holds
        /// the container in use before this test.
        /// </summary>
        readonly object previousContainer = Container.GetValue(null);
        readonly Screen screen;
        /// <summary>
        /// A 22-character hex id per instance; the diagnostics upload is found by it, and the
        /// device reset topic is built from it.
        /// </summary>
        readonly string deviceId = Guid.NewGuid().ToString("N").Substring(0, 22);

        // The installed app that Screen registers, which the jobs ask to end.
        Screen.Installed Ended => (Screen.Installed)(object)Mvx.Resolve<IApplication>();

        public SettingsAndBackOfficeTests(Database database)
        {
            BackEnd.EnsureRunning();
            // Taken from the old container before Initialize replaces it, then registered in the
            // new one, so the tests keep the database's file store.
            var fileStore = Mvx.Resolve<IMvxFileStore>();
            MvxSimpleIoCContainer.Initialize();
            Mvx.RegisterSingleton(fileStore);
            Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            Mvx.RegisterSingleton<IMvxResourceLoader>(new MvxFileResourceLoader(AppContext.BaseDirectory));
            Mvx.RegisterSingleton<IMvxJsonConverter>(new MvxJsonConverter());
            // Starts after the new container is in place, so whatever Screen registers lands in
            // this test's container.
            screen = Screen.Start();
            PluginTests.Load<Cyroto.MvxPlugins.IO.PluginLoader, IFile>();
            PluginTests.Load<global::Mqtt.Plugin.M2Mqtt.PluginLoader, IMqttClient>();

            // Ana on a device of her own, as her login and first sync left it.
            IxnovikInfo.SetSetting("account_id", BackEnd.AccountId.ToString());
            IxnovikInfo.SetSetting("user_id", BackEnd.UserId.ToString());
            IxnovikInfo.SetSetting("username", BackEnd.UserName);
            IxnovikInfo.SetSetting("apikey", BackEnd.ApiKey);
            IxnovikInfo.DeviceId = deviceId;
            IxnovikInfo.SetSetting("session_is_clean", true);
            IxnovikInfo.SetSetting("bundle_sync_complete", true);
            // Left false, so the service doesn't send device info again, which would need the
            // Android device plugin.
            IxnovikInfo.DeviceInfoUpdated = false;
        }

        public void Dispose()
        {
            // Sign-out and reset drop every table.
            IxnovikInfo.CreateDatabase();
            // Put back last, so tests after this one resolve the services the process registered.
            Container.SetValue(null, previousContainer);
        }

        [Fact]
        public void Signing_out_clears_the_login_and_the_data_and_ends_the_app()
        {
            // Not running, as when the rep opens the settings screen offline.
            Mvx.RegisterSingleton<IMqttService>(new MqttService(Mvx.Resolve<IMqttClient>(),
                DispatchProxy.Create<IConnectivity, Screen.Nothing>(), Mvx.Resolve<IMvxMessenger>()));
            var company = new Company { BrandName = "Padaria" };
            // Saved without sync, so the lookup at the end only shows whether sign-out removed the
            // row.
            company.Save(sync: false);

            new SettingsViewModel().SignOut.Execute(null);
            // Sign-out asks for confirmation first; pressing the positive button carries it out.
            screen.Next<AlertDialog>().PositiveButton.Action();

            // Finished gets an entry when the app is asked to end; TryTake waits up to thirty
            // seconds for it.
            Assert.True(Ended.Finished.TryTake(out _, Wait));
            Assert.False(IxnovikInfo.ContainsSetting("user_id") || IxnovikInfo.ContainsSetting("apikey"));
            // Recreating the tables lets the lookup run; a null result shows the company's row
            // didn't survive.
            IxnovikInfo.CreateDatabase();
            Assert.Null(Db.Get<Company>(company.LocalId));
        }

        [Fact]
        public void Sending_diagnostics_uploads_the_database_to_the_back_end_and_tells_the_rep_it_went()
        {
            new SettingsViewModel().SendDiagnostics.Execute(null);
            // Confirming the prompt navigates to the diagnostics screen, and its OnCreate does the
            // upload.
            screen.Next<AlertDialog>().PositiveButton.Action();
            Assert.Equal(typeof(DiagnosticsViewModel), screen.Next<MvxViewModelRequest>().ViewModelType);
            new DiagnosticsViewModel().OnCreate();

            Assert.Equal(Localization.LocalizeText("send_diagnostics_success"), screen.Next<AlertDialog>().Message);
            // What the back end kept of this device's upload.
            var uploads = Path.Combine(Path.GetTempPath(), "ixnovik-stub-server", "uploads", BackEnd.UserName);
            // Uploads are kept in folders under the user name, and Single picks the one whose
            // form.json holds this instance's device id, so other runs' uploads don't match.
            var received = Directory.GetDirectories(uploads).Single(d => File.ReadAllText(Path.Combine(d, "form.json")).Contains(deviceId));
            using (var zip = ZipFile.OpenRead(Path.Combine(received, "diagnostics.zip")))
                Assert.Contains("ixnovik.db", zip.Entries.Select(e => e.FullName));
        }

        [Fact]
        public void Back_office_messages_force_then_lift_the_update_store_new_distances_and_reset_only_this_device()
        {
            Db.Save(new User { GlobalId = BackEnd.UserId, GlobalAccountId = BackEnd.AccountId, FirstName = "Ana", IsActive = true });
            Mvx.RegisterSingleton<IDevice>(DispatchProxy.Create<IDevice, Phone>());
            Mvx.RegisterSingleton<IConnectivity>(DispatchProxy.Create<IConnectivity, Screen.Nothing>());
            PluginTests.Load<Cyroto.MvxPlugins.Location.PluginLoader, IRegionManager>();
            // Initialize registers the app's services, including the IMqttService resolved next,
            // since the fresh container had none.
            new App().Initialize();
            var service = (MqttService)Mvx.GetSingleton<IMqttService>();
            new Thread(service.Run) { IsBackground = true }.Start();
            var backOffice = new MqttClientFactory().CreateMqttClient();
            try
            {
                // Waits until the service has received the remote settings, so it is on the broker
                // before any control message goes out.
                Assert.True(SpinWait.SpinUntil(() => IxnovikSettings.DidReceiveRemoteSettings, Wait));
                // A second MQTT client on the same broker plays the back office: TLS with
                // revocation checking off, the user's credentials and a client id of its own.
                backOffice.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("broker.example", 8883).WithTlsOptions(o => o.UseTls().WithRevocationMode(System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck))
                    .WithCredentials(BackEnd.UserName, BackEnd.ApiKey).WithClientId("back-office-" + deviceId).Build()).Wait();
                var userTopic = BackEnd.AccountId + "/control/user/" + BackEnd.UserId;
                // Returns once the app has taken the message.
                void Send(string topic, string message)
                {
                    using (var taken = new ManualResetEventSlim())
                    {
                        // Only the exact payload sent sets the event, so an earlier message
                        // arriving late doesn't count.
                        Action<string> handler = m => { if (m == message) taken.Set(); };
                        service.receivingPool.OnMessageReceived += handler;
                        MQTTnet.MqttClientExtensions.PublishStringAsync(backOffice, topic, message, MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce).Wait();
                        Assert.True(taken.Wait(Wait));
                        // Removed again so handlers don't pile up across Sends.
                        service.receivingPool.OnMessageReceived -= handler;
                    }
                }
                // Builds an APP_VERSION control message carrying the given version code.
                string Version(int code) => "{\"message_type\": \"APP_VERSION\", \"app_version\": " + code + ", \"title\": \"Update required\", " +
                    "\"message\": \"Please update.\", \"url_ios\": \"\", \"package_name\": \"com.example.ixnovik\"}";
                string Reset(string device) => "{\"message_type\": \"RESET_APP_DATA\", \"account\": 1, \"user\": 11, \"device_id\": \"" + device + "\"}";

                // Version 21 makes the app show the update dialog with the message's title and
                // text.
                Send(userTopic, Version(21));
                var update = screen.Next<AlertDialog>();
                Assert.Equal(("Update required", "Please update."), (update.Title, update.Message));
                // The version that the next start checks.
                Send(userTopic, Version(19));
                Assert.Empty(screen.Rest);
                Assert.Equal(19, IxnovikInfo.GetSetting<int>("new_version_number"));

                // Sent on the topic for all users; both distances must be applied from the one
                // message.
                Send("control/system/all", "{\"message_type\": \"CHANGE_SETTINGS\", \"settings\": {\"appointment_auto_start_distance\": 300, \"appointment_auto_stop_distance\": 2500}}");
                Assert.Equal((300, 2500), (IxnovikInfo.AppointmentAutoStartDistance, IxnovikInfo.AppointmentAutoStopDistance));

                // Each reset acts a few seconds after it comes; two would end the app twice.
                Send(userTopic, Reset("another-device"));
                // The reset for another device must not end the app; this one, on the device's own
                // topic, clears the API key and ends it.
                Send(BackEnd.AccountId + "/control/devices/" + deviceId, Reset(deviceId));
                Assert.True(Ended.Finished.TryTake(out _, Wait));
                Assert.False(IxnovikInfo.ContainsSetting("apikey"));
                // A second end within a second would mean a reset acted twice.
                Assert.False(Ended.Finished.TryTake(out _, TimeSpan.FromSeconds(1)));
            }
            finally
            {
                // Both clients are disposed in finally, so a failed assertion still releases them.
                backOffice.Dispose();
                service.Dispose();
            }
        }
    }
}
