using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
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
using Cyroto.MvxPlugins.Extensions.Core;
using Cyroto.MvxPlugins.IO.Core;
using Cyroto.MvxPlugins.Net.Core;
using Cyroto.MvxPlugins.Telephony.Core;
using Cyroto.MvxPlugins.UI.Core;
using Ixnovik.Android;
using Ixnovik.Android.BackgroundServices;
using Ixnovik.Android.Services.JobServices;
using Ixnovik.Core;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Tests.DataModel;
using Mirevo.MvxPlugins.Application;
using Mirevo.MvxPlugins.Connectivity;
using Mirevo.MvxPlugins.Settings.Interfaces;
using Xunit;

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
        class Recorder : IContextHost
        {
            public readonly List<Intent> Activities = new List<Intent>();
            public readonly List<string> ServiceActions = new List<string>();
            public void StartActivity(Context sender, Intent intent, int requestCode) => Activities.Add(intent);
            public ComponentName StartService(Context sender, Intent intent) { ServiceActions.Add(intent.Action); return intent.Component; }
            public bool StopService(Context sender, Intent intent) => true;
            public bool BindService(Context sender, Intent intent, IServiceConnection connection, Bind flags) => false;
            public void SendBroadcast(Context sender, Intent intent) { }
        }

        static readonly FieldInfo Container = typeof(MvxSimpleIoCContainer).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);

        readonly object previousContainer = Container.GetValue(null);
        readonly Context previousApplication = Application.Context;
        readonly IContextHost previousHost = Context.Host;
        readonly string previousDataDirectory = Context.DataDirectory;
        readonly BuildVersionCodes previousSdk = Build.VERSION.SdkInt;
        readonly string previousDataFolder = Environment.GetEnvironmentVariable("MVX_DATA_FOLDER");
        readonly string folder = Path.Combine(Path.GetTempPath(), "ixnovik-app-" + Guid.NewGuid().ToString("N"));
        readonly Recorder host = new Recorder();

        public AppTests(Database database)
        {
            var fileStore = Mvx.Resolve<IMvxFileStore>();
            var messenger = Mvx.Resolve<IMvxMessenger>();
            MvxSimpleIoCContainer.Initialize();
            Mvx.RegisterSingleton(fileStore);
            Mvx.RegisterSingleton(messenger);
            Context.Host = host;
        }

        public void Dispose()
        {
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

        IxnovikApplication CreateApplication()
        {
            var application = new IxnovikApplication();
            Application.Context = application;
            application.OnCreate();
            return application;
        }

        [Theory]
        [InlineData(BuildVersionCodes.NMr1, typeof(BackgroundService))]
        [InlineData(BuildVersionCodes.O, typeof(BackgroundJobService))]
        public void Launch_runs_the_setup_with_its_plugins_and_shows_the_login_on_a_fresh_data_folder(BuildVersionCodes sdk, Type backgroundService)
        {
            Build.VERSION.SdkInt = sdk;
            Context.DataDirectory = Path.Combine(folder, "android");
            Environment.SetEnvironmentVariable("MVX_DATA_FOLDER", Path.Combine(folder, "mvx"));
            MvxAndroidSetupSingleton.ClearSingleton();
            CreateApplication();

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

            Assert.Equal(typeof(LoginView), host.Activities.Single().Component.Type);
        }

        [Fact]
        public void Leaving_the_app_with_a_pin_set_marks_it_paused_and_coming_back_asks_for_the_pin()
        {
            Context.DataDirectory = Path.Combine(folder, "android");
            Plugins.PluginTests.Load<Mirevo.MvxPlugins.Settings.PluginLoader, ISettings>();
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
            Assert.Equal(new[] { MqttService.StopWhenIdle }, host.ServiceActions);

            // With one: only the last counted activity's stop pauses the app.
            IxnovikInfo.SetSetting("pincode", "1234");
            first.PerformStart();
            var second = new Activity();
            second.PerformStart();
            first.PerformStop();
            Assert.False(ixnovik.IsPaused);
            second.PerformStop();
            Assert.True(ixnovik.IsPaused);
            Assert.Empty(host.Activities);

            first.PerformStart();
            var pin = host.Activities.Single();
            Assert.Equal(typeof(PinInputView), pin.Component.Type);
            Assert.True(pin.Flags.HasFlag(ActivityFlags.NewTask));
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

            presenter.Show(new MvxViewModelRequest(typeof(CustomFormViewModel), new MvxBundle(new Dictionary<string, string> { { "formId", "12" } }), null, null));
            presenter.Show(new MvxViewModelRequest(typeof(ContactViewModel), null, null, null));

            var form = host.Activities[0];
            Assert.Equal(typeof(IxnovikCustomForm), form.Component.Type);
            Assert.Equal("12", form.GetStringExtra("formId"));
            Assert.Equal(Resource.Style.MyTextViewStyleLabel, form.GetIntExtra("style_label", 0));
            Assert.Equal(Resource.Style.MyTextViewStyleReadOnly, form.GetIntExtra("style_readonly", 0));
            Assert.Equal(typeof(ContactView), host.Activities[1].Component.Type);
        }
    }
}
