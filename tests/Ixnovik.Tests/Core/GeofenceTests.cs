using System;
using System.Collections.Concurrent;
using System.Reflection;
using Android.Content;
using Android.Gms.Location;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Location;
using Cirrious.MvvmCross.Plugins.Location.Droid;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cyroto.MvxPlugins.Location.Core;
using Cyroto.MvxPlugins.Location.Droid.Services;
using Ixnovik.Core;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Ixnovik.Core.Shared;
using Ixnovik.Tests.DataModel;
using Ixnovik.Tests.Plugins;
using Mirevo.MvxPlugins.Application;
using Xunit;

namespace Ixnovik.Tests.Core
{
    /// <summary>
    /// Shares the database fixture; xUnit runs the tests of one collection one after another.
    /// </summary>
    [Collection("Database")]
    public class GeofenceTests
    {
        /// <summary>Android as far as Cyroto.MvxPlugins.Location.Droid asks it: its geofence service, bound and started in place.</summary>
        class Android : IContextHost
        {
            readonly GeofenceIntentService service = new GeofenceIntentService();
            public void StartActivity(Context sender, Intent intent, int requestCode) { }
            /// <summary>
            /// Runs OnStartCommand synchronously with start id 1 and reports the intent's component
            /// as the started service.
            /// </summary>
            public ComponentName StartService(Context sender, Intent intent) { service.OnStartCommand(intent, 0, 1); return intent.Component; }
            public bool StopService(Context sender, Intent intent) => true;
            public bool BindService(Context sender, Intent intent, IServiceConnection connection, Bind flags)
            {
                service.OnCreate();
                // The service is created and its binder handed to the connection before
                // BindService returns, so binding is complete when the caller continues.
                connection.OnServiceConnected(intent.Component, service.OnBind(intent));
                return true;
            }
            public void SendBroadcast(Context sender, Intent intent) { }
        }

        /// <summary>The app's notifications, as their messages.</summary>
        public class Notices : DispatchProxy
        {
            public static readonly BlockingCollection<string> Shown = new BlockingCollection<string>();
            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name == nameof(IApplication.ShowNotification))
                    Shown.Add(((Notification)args[0]).Message);
                // CreateNotification gets a new Notification the caller can fill and then show;
                // every other member returns null.
                return method.Name == nameof(IApplication.CreateNotification) ? new Notification() : null;
            }
        }

        static global::Android.Locations.Location At(double latitude, double longitude) =>
            new global::Android.Locations.Location("gps") { Latitude = latitude, Longitude = longitude };

        public GeofenceTests(Database database)
        {
            CoreHost.Start();
            // Registered after CoreHost.Start, which registers its own IApplication and would
            // otherwise replace this proxy.
            Mvx.RegisterSingleton<IApplication>(DispatchProxy.Create<IApplication, Notices>());
            // The test later casts this registration back to LocationRequest to set the device's
            // last fix.
            Mvx.RegisterSingleton<ILocationRequest>(new LocationRequest());
        }

        [Fact]
        public void A_to_do_visit_gets_a_geofence_whose_entry_and_exit_are_notified()
        {
            var previousHost = Context.Host;
            Context.Host = new Android();
            try
            {
                var regions = PluginTests.Load<Cyroto.MvxPlugins.Location.PluginLoader, IRegionManager>();
                var ana = new User { Username = "ana-geofences" };
                ana.Save(sync: false);
                // Global id 8311 matches the user_id setting below, so appointments for this
                // person belong to the signed-in user.
                DualKeyHelper.UpdateGlobalId(typeof(User), ana.LocalId, 8311);
                IxnovikInfo.SetSetting("user_id", "8311");
                IxnovikInfo.SetSetting("appointment_auto_start_distance", 150);
                var address = new Address { Name = "Padaria" };
                address.Save(sync: false);
                using (var conn = IxnovikDatabase.GetConnection())
                    conn.Insert(new Location { Address = address, LocalAddressId = address.LocalId, Point = "POINT(-47.06 -22.9)" });
                var visit = new Appointment { Name = "Visita", Person = ana, Status = AppointmentStatus.ToDo };
                visit.Save(sync: false);
                new Visit { Appointment = visit, Address = address }.Save(sync: false);
                // A to-do call has no area, and is left unwatched.
                new Appointment { Name = "Ligar", Person = ana, Status = AppointmentStatus.ToDo }.Save(sync: false);

                var messenger = new MvxMessengerHub();
                var service = new RegionManagerService(messenger, regions);
                service.RegisterGeofences();
                // The first position after the geofence is added gives its initial trigger; as the app
                // registers it on the main thread, Android's service start comes after the add.
                LocationServices.DeviceLocation = At(-22.9, -47.06);
                Assert.True(Notices.Shown.TryTake(out var entered, TimeSpan.FromSeconds(10)));
                Assert.StartsWith("Você entrou no perimetro do compromisso \"Visita\"", entered);

                // 0.01 degree of latitude is about 1.1 km south, which takes the device off the
                // point it entered at.
                LocationServices.DeviceLocation = At(-22.91, -47.06);
                Assert.True(Notices.Shown.TryTake(out var left, TimeSpan.FromSeconds(10)));
                Assert.StartsWith("Você saiu do perimetro do compromisso \"Visita\"", left);
                // Cleared so the first visit's fence raises no notices during the due-visit case
                // below.
                service.ClearGeofences();

                // A visit due now comes while the device's last fix, a minute old, is at its point:
                // it is entered at once.
                Mvx.RegisterSingleton<IMvxLocationWatcher>(new MvxAndroidLocationWatcher());
                // A fix taken a minute ago, placed at the address's point by the next line.
                var fix = new MvxGeoLocation { Timestamp = DateTimeOffset.Now.AddMinutes(-1) };
                (fix.Coordinates.Latitude, fix.Coordinates.Longitude) = (-22.9, -47.06);
                ((LocationRequest)Mvx.Resolve<ILocationRequest>()).LastLocation = fix;
                var due = new Appointment { Name = "Agora", Person = ana, Status = AppointmentStatus.ToDo };
                due.Save(sync: false);
                new Visit { Appointment = due, Address = address }.Save(sync: false);
                var scheduling = new Scheduling { Appointment = due, Beginning = DateTime.Now, End = DateTime.Now.AddHours(1) };
                scheduling.Save(sync: false);
                // The message announces the new scheduling to the service, which handles the visit
                // that is now due.
                messenger.Publish(new SchedulingMessage(scheduling, true));
                Assert.True(Notices.Shown.TryTake(out var dueEntered, TimeSpan.FromSeconds(10)));
                Assert.StartsWith("Você entrou no perimetro do compromisso \"Agora\"", dueEntered);
            }
            finally
            {
                Context.Host = previousHost;
            }
        }
    }
}
