using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Telephony;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.IoC;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Json;
using Cirrious.MvvmCross.Plugins.Location;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Plugins.ResourceLoader;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Cyroto.MvxPlugins.Extensions.Core;
using Cyroto.MvxPlugins.IO.Core;
using Cyroto.MvxPlugins.Net.Core;
using Cyroto.MvxPlugins.Telephony.Core;
using Cyroto.MvxPlugins.UI.Core;
using Cyroto.MvxPlugins.UI.Core.Maps;
using Cyroto.MvxPlugins.UI.Droid.Maps;
using Ixnovik.Android;
using Ixnovik.Android.BackgroundServices;
using Ixnovik.Android.Services.JobServices;
using Ixnovik.Core;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Tests.Core;
using Ixnovik.Tests.DataModel;
using Mirevo.MvxPlugins.Application;
using Mirevo.MvxPlugins.Connectivity;
using Mirevo.MvxPlugins.Settings.Interfaces;
using Xunit;
using DeviceFix = Android.Locations.Location;
using Gps = Android.Locations.LocationManager;
using Location = Ixnovik.Core.DataModel.Location;

namespace Ixnovik.Tests.AndroidApp
{
    /// <summary>
    /// The app's own Android code on the stand-ins, with a host that records what the app asks of
    /// Android. Each test gets its own Mvx container holding the database's file store and messenger;
    /// the process's container and Android's statics are put back after.
    /// </summary>
    [Collection("Database")]
    public class AppTests : IDisposable
    {
        /// <summary>
        /// Stands in for Android's side of starting things: StartActivity keeps the whole intent,
        /// StartService keeps only the intent's action and returns its component, StopService
        /// always reports success, BindService always refuses, and SendBroadcast records nothing.
        /// </summary>
        class Recorder : IContextHost
        {
            public readonly List<Intent> Activities = new List<Intent>();
            public readonly List<string> ServiceActions = new List<string>();
            public void StartActivity(Context sender, Intent intent, int requestCode) => Activities.Add(intent);
            /// <summary>
            /// Tests compare ServiceActions with exact sequences of MqttService actions, so every
            /// StartService call adds one entry, including a null one for an intent with no action.
            /// </summary>
            public ComponentName StartService(Context sender, Intent intent) { ServiceActions.Add(intent.Action); return intent.Component; }
            public bool StopService(Context sender, Intent intent) => true;
            public bool BindService(Context sender, Intent intent, IServiceConnection connection, Bind flags) => false;
            public void SendBroadcast(Context sender, Intent intent) { }
        }

        /// <summary>
        /// The container's private static field, read and written by reflection so Dispose can put
        /// back the process's container after the constructor has called Initialize.
        /// </summary>
        static readonly FieldInfo Container = typeof(MvxSimpleIoCContainer).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// Field initializers run before the constructor body, so these capture the container,
        /// context, host, data directory, SDK level and MVX_DATA_FOLDER as they were before this
        /// test changed any of them.
        /// </summary>
        readonly object previousContainer = Container.GetValue(null);
        readonly Context previousApplication = Application.Context;
        readonly IContextHost previousHost = Context.Host;
        readonly string previousDataDirectory = Context.DataDirectory;
        readonly BuildVersionCodes previousSdk = Build.VERSION.SdkInt;
        readonly string previousDataFolder = Environment.GetEnvironmentVariable("MVX_DATA_FOLDER");
        /// <summary>
        /// A fresh folder per test under the temp path. Only the launch and pause tests point data
        /// directories into it; Dispose deletes it if it exists.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "ixnovik-app-" + Guid.NewGuid().ToString("N"));
        readonly Recorder host = new Recorder();

        /// <summary>
        /// The file store and messenger are resolved before Initialize and registered after it.
        /// This way, whatever container Initialize leaves Mvx with holds the same two services that
        /// database code in the tests uses.
        /// </summary>
        public AppTests(Database database)
        {
            var fileStore = Mvx.Resolve<IMvxFileStore>();
            var messenger = Mvx.Resolve<IMvxMessenger>();
            MvxSimpleIoCContainer.Initialize();
            Mvx.RegisterSingleton(fileStore);
            Mvx.RegisterSingleton(messenger);
            // From here on, every activity or service the app starts through a context lands in
            // the recorder and is not run.
            Context.Host = host;
        }

        public void Dispose()
        {
            // Clearing the setup singleton first keeps a setup made by one test, such as the
            // launch test's, out of the next one.
            MvxAndroidSetupSingleton.ClearSingleton();
            Container.SetValue(null, previousContainer);
            Application.Context = previousApplication;
            Context.Host = previousHost;
            Context.DataDirectory = previousDataDirectory;
            Build.VERSION.SdkInt = previousSdk;
            Environment.SetEnvironmentVariable("MVX_DATA_FOLDER", previousDataFolder);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        /// <summary>
        /// Publishes the new application as Application.Context before calling OnCreate, as Android
        /// attaches a context before onCreate. Dispose puts the previous context back.
        /// </summary>
        IxnovikApplication CreateApplication()
        {
            var application = new IxnovikApplication();
            Application.Context = application;
            application.OnCreate();
            return application;
        }

        /// <summary>
        /// The app as the services and view models below find it once it has started: its Android
        /// globals, views and main thread, its app and location plugins, its position request, the
        /// sync kick of its background service, texts and settings, and a rep of the test's own
        /// signed in.
        /// </summary>
        User SignIn(int userId)
        {
            // The four Android registrations come before CoreHost.Start and the plugin loads, so
            // the plugins and services started below can resolve the globals, views, top activity
            // and dispatcher.
            var setup = new Setup(CreateApplication());
            Mvx.RegisterSingleton<IMvxAndroidGlobals>(setup);
            Mvx.RegisterSingleton<IMvxAndroidViewModelRequestTranslator>(new MvxAndroidViewsContainer(setup));
            Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new MvxAndroidLifetimeMonitor());
            Mvx.RegisterSingleton<IMvxViewDispatcher>(new MvxAndroidViewDispatcher(new DroidPresenter()));
            CoreHost.Start();
            Plugins.PluginTests.Load<Mirevo.MvxPlugins.Application.PluginLoader, IApplication>();
            Plugins.PluginTests.Load<Cirrious.MvvmCross.Plugins.Location.PluginLoader, IMvxLocationWatcher>();
            Mvx.RegisterSingleton<ILocationRequest>(new LocationRequest());
            Mvx.RegisterSingleton<IBackgroundService>(new BackgroundService());
            // The rep's name and device id derive from the id: SignIn(8331) saves rep-8331, stores
            // user_id as the string "8331" and sets the device id to device-8331.
            var rep = new User { GlobalId = userId, Username = "rep-" + userId };
            Db.Save(rep);
            IxnovikInfo.SetSetting("user_id", userId.ToString());
            IxnovikInfo.DeviceId = "device-" + userId;
            return rep;
        }

        /// <summary>An address whose place the back end has sent.</summary>
        static Address Place(string name, double latitude, double longitude)
        {
            // The address is saved first so that it has the LocalId the Location row points to.
            // The Point is WKT in longitude-latitude order and culture-invariant: Place("Padaria",
            // -22.90, -47.06) gives "POINT(-47.06 -22.9)".
            var address = new Address { Name = name };
            address.Save(sync: false);
            using (var conn = IxnovikDatabase.GetConnection())
                conn.Insert(new Location { LocalAddressId = address.LocalId,
                    Point = FormattableString.Invariant($"POINT({longitude} {latitude})") });
            return address;
        }

        static Appointment Visit(User rep, string name, Address address, string status)
        {
            var appointment = new Appointment { Name = name, Person = rep, Status = status };
            appointment.Save(sync: false);
            appointment.Visit = new Visit { Appointment = appointment, Address = address };
            appointment.Visit.Save(sync: false);
            return appointment;
        }

        /// <summary>The device is there: its GPS gives the app a 5 m fix of it every 100 ms until done (10 s at most).</summary>
        static bool GpsAt(double latitude, double longitude, Func<bool> done)
        {
            var gps = (Gps)Application.Context.GetSystemService(Context.LocationService);
            // Each pass sets a fresh fix with the current time before calling done, so done is
            // first checked right after the first fix. With a 100 ms sleep after each miss, there
            // are about 100 fixes at most before the 10-second limit returns false.
            for (var giveUp = DateTime.UtcNow.AddSeconds(10); DateTime.UtcNow < giveUp; Thread.Sleep(100))
            {
                gps.SetTestProviderLocation(Gps.GpsProvider, new DeviceFix(Gps.GpsProvider) { Latitude = latitude, Longitude = longitude,
                    Accuracy = 5, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() });
                if (done())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The two rows straddle Android 8.0 (O). Below it the app is expected to register
        /// BackgroundService, and from it BackgroundJobService.
        /// </summary>
        [Theory]
        [InlineData(BuildVersionCodes.NMr1, typeof(BackgroundService))]
        [InlineData(BuildVersionCodes.O, typeof(BackgroundJobService))]
        public void Launch_runs_the_setup_with_its_plugins_and_shows_the_login_on_a_fresh_data_folder(BuildVersionCodes sdk, Type backgroundService)
        {
            // The SDK level, fresh data folders and a cleared setup singleton make the launch run
            // as a first start on a fresh install.
            Build.VERSION.SdkInt = sdk;
            Context.DataDirectory = Path.Combine(folder, "android");
            Environment.SetEnvironmentVariable("MVX_DATA_FOLDER", Path.Combine(folder, "mvx"));
            MvxAndroidSetupSingleton.ClearSingleton();
            CreateApplication();

            // The splash screen is driven through create, start and resume, the order Android uses
            // when it shows a launched activity.
            var splash = new MainSplashScreen();
            splash.PerformCreate(null);
            splash.PerformStart();
            splash.PerformResume();

            // One service of each plugin that Setup names.
            foreach (var service in new[] { typeof(IMvxFileStore), typeof(IMvxResourceLoader), typeof(IMvxJsonConverter),
                typeof(Cirrious.MvvmCross.Plugins.JsonLocalisation.IMvxTextProviderBuilder), typeof(IMvxMessenger),
                typeof(IMvxLocationWatcher), typeof(Cirrious.MvvmCross.Plugins.DownloadCache.IMvxHttpFileDownloader),
                typeof(ISettings), typeof(IConnectivity), typeof(IApplication), typeof(IHttpWebRequest), typeof(IFile),
                typeof(IAlertDialogBuilder), typeof(IStringExtensions), typeof(Cyroto.MvxPlugins.Location.Core.IRegionManager),
                typeof(ITelephonyManager), typeof(global::Mqtt.Plugin.M2Mqtt.IMqttClient) })
                Assert.True(MvxSimpleIoCContainer.Instance.CanResolve(service), service.Name);
            Assert.IsType(backgroundService, Mvx.GetSingleton<IBackgroundService>());
            Assert.IsType<global::CustomForms.Droid.CustomForm>(Mvx.Resolve<global::CustomForms.Droid.ICustomForm>());

            // Single also proves that the launch started exactly one activity.
            Assert.Equal(typeof(LoginView), host.Activities.Single().Component.Type);
        }

        [Fact]
        public void Leaving_the_app_with_a_pin_set_marks_it_paused_and_coming_back_asks_for_the_pin()
        {
            Context.DataDirectory = Path.Combine(folder, "android");
            Plugins.PluginTests.Load<Mirevo.MvxPlugins.Settings.PluginLoader, ISettings>();
            // An account that requires a PIN, with the initial sync done, so that a PIN once set
            // applies on return.
            Db.Save(new Account { GlobalId = 8100, AccountName = "Acme Sales", RequirePin = true });
            IxnovikInfo.SetSetting("account_id", "8100");
            IxnovikInfo.SetSetting("initial_sync_complete", true);
            var ixnovik = new Ixnovik.Core.App();
            Mvx.RegisterSingleton<IIxnovikApp>(ixnovik);
            var application = CreateApplication();
            Mvx.RegisterSingleton<IMvxAndroidGlobals>(new Setup(application));
            Mvx.RegisterSingleton<IBackgroundService>(new BackgroundService());
            application.OnFinishedAppLaunching();

            // Without a PIN, leaving is not a pause; sync is let go once idle.
            var first = new Activity();
            first.PerformStart();
            first.PerformStop();
            Assert.False(ixnovik.IsPaused);
            // One leave without a PIN sends exactly one StopWhenIdle, and nothing pauses.
            Assert.Equal(new[] { MqttService.StopWhenIdle }, host.ServiceActions);

            // With one: only the last counted activity's stop pauses the app.
            IxnovikInfo.SetSetting("pincode", "1234");
            // First and second are both counted as started. Stopping first while second still runs
            // neither pauses the app nor sends a service action.
            first.PerformStart();
            var second = new Activity();
            second.PerformStart();
            first.PerformStop();
            Assert.False(ixnovik.IsPaused);
            second.PerformStop();
            Assert.True(ixnovik.IsPaused);
            // Pausing starts no activity; the PIN screen comes only when an activity starts again.
            Assert.Empty(host.Activities);

            first.PerformStart();
            var pin = host.Activities.Single();
            Assert.Equal(typeof(PinInputView), pin.Component.Type);
            Assert.True(pin.Flags.HasFlag(ActivityFlags.NewTask));
            // The trace of actions: StopWhenIdle from the leave without a PIN, StopWhenIdle from
            // second's stop that paused the app, then KeepConnected and ConnectNow when first
            // comes back.
            Assert.Equal(new[] { MqttService.StopWhenIdle, MqttService.StopWhenIdle, MqttService.KeepConnected, MqttService.ConnectNow }, host.ServiceActions);
        }

        [Fact]
        public void Presenter_sends_a_custom_form_to_the_form_renderer_and_any_other_request_to_its_view()
        {
            var application = CreateApplication();
            var setup = new Setup(application);
            Mvx.RegisterSingleton<IMvxAndroidGlobals>(setup);
            Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new MvxAndroidLifetimeMonitor());
            Mvx.RegisterSingleton<IMvxAndroidViewModelRequestTranslator>(new MvxAndroidViewsContainer(setup));
            var presenter = new DroidPresenter();

            // Requests are shown in order, so Activities[0] is the form and Activities[1] the
            // contact view. The form's intent carries formId from the bundle and the two style
            // resources as int extras.
            presenter.Show(new MvxViewModelRequest(typeof(CustomFormViewModel), new MvxBundle(new Dictionary<string, string> { { "formId", "12" } }), null, null));
            presenter.Show(new MvxViewModelRequest(typeof(ContactViewModel), null, null, null));

            var form = host.Activities[0];
            Assert.Equal(typeof(IxnovikCustomForm), form.Component.Type);
            Assert.Equal("12", form.GetStringExtra("formId"));
            Assert.Equal(Resource.Style.MyTextViewStyleLabel, form.GetIntExtra("style_label", 0));
            Assert.Equal(Resource.Style.MyTextViewStyleReadOnly, form.GetIntExtra("style_readonly", 0));
            Assert.Equal(typeof(ContactView), host.Activities[1].Component.Type);
        }

        [Fact]
        public void A_call_from_a_company_phone_that_connects_is_kept_when_it_hangs_up_as_a_done_appointment_with_its_times()
        {
            var rep = SignIn(8331);
            Plugins.PluginTests.Load<Cyroto.MvxPlugins.Telephony.PluginLoader, ITelephonyManager>();
            var company = new Company { BrandName = "Acme" };
            company.Save(sync: false);
            var other = new Company { BrandName = "Rio Papéis" };
            other.Save(sync: false);

            // A call dialed first from another row never connects; it is not the one kept.
            new PhoneCellViewModel(new Phone { PhoneNumber = "21 5555-0202", Company = other }).MakeCall.Execute(null);
            // The second dial replaces the first before any state change arrives. So only the Acme
            // call sees off-hook and idle, and the Rio Papéis one leaves no appointment.
            new PhoneCellViewModel(new Phone { PhoneNumber = "11 5555-0101", Company = company }).MakeCall.Execute(null);
            // Taken after both dials and before the off-hook broadcast, so a start time recorded
            // at off-hook falls between this and now.
            var started = DateTime.Now;
            // The call connects and hangs up: the phone's states broadcast as Android does, to the receivers registered at run time.
            foreach (var state in new[] { TelephonyManager.ExtraStateOffhook, TelephonyManager.ExtraStateIdle })
            {
                // The 50 ms sleep before each state makes the call last at least 50 ms between
                // off-hook and idle, the lower bound checked below.
                Thread.Sleep(50);
                var intent = new Intent(TelephonyManager.ActionPhoneStateChanged);
                intent.PutExtra(TelephonyManager.ExtraState, state);
                Application.Context.SendBroadcast(intent);
            }

            using (var conn = IxnovikDatabase.GetConnection())
            {
                Assert.Equal(0, conn.Table<Appointment>().Count(a => a.LocalCompanyId == other.LocalId));
                var appointment = conn.Table<Appointment>().Where(a => a.LocalCompanyId == company.LocalId).Single();
                // Done, with the rep as both person and creator, is what the hang-up is expected
                // to store for the connected call.
                Assert.Equal((AppointmentStatus.Done, rep.LocalId, rep.LocalId), (appointment.Status, appointment.LocalPersonId, appointment.LocalCreatedById));
                var call = conn.Table<PhoneCall>().Where(c => c.LocalAppointmentId == appointment.LocalId).Single();
                Assert.InRange(call.StartTime, started, DateTime.Now);
                Assert.InRange(call.EndTime - call.StartTime, TimeSpan.FromMilliseconds(50), TimeSpan.FromSeconds(5));
            }
            // Saving the call is expected to ask the MQTT service, through the recorder, to
            // publish at once.
            Assert.Contains("IxnoVik.Android.MqttService.PublishNow", host.ServiceActions);
        }

        [Fact]
        public void The_location_service_ends_the_visit_left_behind_and_starts_the_due_one_where_the_rep_is()
        {
            var rep = SignIn(8332);
            Mvx.ConstructAndRegisterSingleton<ILocationService, Ixnovik.Core.LocationService>();
            IxnovikInfo.SetSetting("initial_sync_complete", true);
            // Auto start within 150 m of a visit, auto stop beyond 1000 m. The market lies 0.05°
            // of latitude, about 5.56 km, south of the bakery, far beyond the stop distance.
            IxnovikInfo.SetSetting("appointment_auto_start_distance", 150);
            IxnovikInfo.SetSetting("appointment_auto_stop_distance", 1000);
            // StartHour 0 and an EndHour of one tick short of a day's ticks make all of today's
            // weekday working time, so the test passes at any hour.
            Db.Save(new AccountWorkingDay { Day = (int)DateTime.Now.DayOfWeek, StartHour = 0, EndHour = TimeSpan.FromDays(1).Ticks - 1 });

            // The visit to the bakery was started there; the one at the market, 5.5 km south, is due now.
            var left = Visit(rep, "Padaria", Place("Padaria", -22.90, -47.06), AppointmentStatus.ToDo);
            Appointment.StartAppointment(left, new Location { Latitude = -22.90, Longitude = -47.06, Accuracy = 5 });
            var due = Visit(rep, "Mercado", Place("Mercado", -22.95, -47.06), AppointmentStatus.ToDo);
            // The market's schedule runs from 10 to 70 minutes ahead of now, and the test expects
            // it to start at once anyway.
            new Scheduling { Appointment = due, Beginning = DateTime.Now.AddMinutes(10), End = DateTime.Now.AddMinutes(70) }.Save(sync: false);

            // Started as Android starts it for the alarm: created, then given the start.
            var service = new Ixnovik.Android.LocationService();
            service.OnCreate();
            // Flags 0 and start id 1, as for the service's first start.
            service.OnStartCommand(new Intent(Application.Context, typeof(Ixnovik.Android.LocationService)), 0, 1);
            // Right at the market's point, where the distance is 0.
            Assert.True(GpsAt(-22.95, -47.06, () => Db.Get<Appointment>(due.LocalId).Status == AppointmentStatus.InProgress));
            Assert.Equal(AppointmentStatus.RatingPending, Db.Get<Appointment>(left.LocalId).Status);
        }

        [Fact]
        public void Find_address_fills_the_address_from_the_back_ends_reverse_geocoding_of_where_the_rep_is()
        {
            BackEnd.BackEnd.EnsureRunning();
            SignIn(8333);
            Plugins.PluginTests.Load<Cyroto.MvxPlugins.UI.PluginLoader, IOverlayMessageBuilder>();
            // The address's screen is on top, to show the overlay while the position is sought.
            ((MvxAndroidLifetimeMonitor)Mvx.Resolve<IMvxAndroidCurrentTopActivity>()).OnResume(new Activity());
            var edit = new AddressEditViewModel();
            edit.Init(0, 0);
            var filled = new ManualResetEventSlim();
            // Any property change sets the event, so the wait ends at the first change the lookup
            // makes. Address is read only after that.
            edit.PropertyChanged += (sender, e) => filled.Set();

            edit.FindAddress.Execute(null);
            // Beside the back end's place on Avenida Paulista.
            Assert.True(GpsAt(-23.5616, -46.6561, () => filled.IsSet));
            var address = edit.Address;
            Assert.Equal(("Avenida Paulista", "1578", "São Paulo", "SP", "01310-200"),
                (address.StreetName, address.Number, address.City, address.State, address.ZipCode));
        }

        [Fact]
        public void The_map_tab_marks_the_to_do_visits_in_green_and_the_open_suggestions_in_blue()
        {
            var rep = SignIn(8334);
            Plugins.PluginTests.Load<Cyroto.MvxPlugins.UI.PluginLoader, ICyrotoMap>();
            Mvx.RegisterSingleton<IMvxViewModelLocator>(new IxnovikViewLocator());
            Visit(rep, "Padaria", Place("Padaria", -22.90, -47.06), AppointmentStatus.ToDo);
            Visit(rep, "Feira", Place("Feira", -22.91, -47.07), AppointmentStatus.Done);
            var market = new Company { BrandName = "Mercado" };
            market.Save(sync: false);
            new Suggestion { SuggestedTo = rep, Company = market, Address = Place("Mercado", -22.95, -47.06), SuggestionDate = DateTime.Now }.Save(sync: false);

            var map = new MapViewModel();
            var tab = new Activity();
            // Committing the fragment into the content frame is what makes the map view model load
            // its markers.
            tab.FragmentManager.BeginTransaction().Replace(Resource.Id.content_frame, new MapFragment { ViewModel = map }).Commit();

            var google = ((CyrotoMap)map.CyrotoMap).Map;
            // Markers arrive asynchronously, so the test waits up to 10 seconds for two. The Equal
            // that follows then also checks there are no more, and their order.
            Assert.True(SpinWait.SpinUntil(() => google.Markers.Count >= 2, TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { ("Padaria", -22.90, -47.06, BitmapDescriptorFactory.HueGreen), ("Mercado", -22.95, -47.06, BitmapDescriptorFactory.HueBlue) },
                google.Markers.Select(m => (m.Title, m.Position.Latitude, m.Position.Longitude, m.Icon.Hue)));
        }
    }
}
