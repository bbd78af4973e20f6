// Plays the device's part for the Ixnovik app (Ixnovik.Android), beside Program.cs's screen: its position (fixes to the
// location providers and to Play Services), the system's running of a scheduled job on demand, the phone's
// call states, the notifications shown and tapped, the launcher icon bringing the task back, and finishing
// a task's activities. Lines:
//   location <lat> <lng>     job <name>     phone <ringing|offhook|idle>     open <n>     front
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Gms.Location;
using Android.Locations;
using Android.OS;
using Android.Telephony;

namespace Ixnovik.AndroidHost
{
    sealed partial class Host
    {
        /// <summary>How far off the GPS and the network provider may be, in meters.</summary>
        const float GpsAccuracy = 5, NetworkAccuracy = 30;

        readonly List<KeyValuePair<string, Notification>> notifications = new List<KeyValuePair<string, Notification>>();
        double[] position;

        /// <summary>The main thread takes what is posted to it, and each notification shown gets its line.</summary>
        void StartDevice()
        {
            Looper.SetMainThread(action => work.Add(action));
            NotificationManager.Shown += (key, notification) => work.Add(() =>
            {
                notifications.Add(new KeyValuePair<string, Notification>(key, notification));
                Print("notification " + notifications.Count + ": " + notification.Title + " - " + notification.Text);
            });
        }

        /// <summary>The device is there from now on: geofences see the move, and the providers give a fix.</summary>
        void Locate(string latitude, string longitude)
        {
            double lat, lng;
            if (!double.TryParse(latitude, NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                || !double.TryParse(longitude, NumberStyles.Float, CultureInfo.InvariantCulture, out lng))
            {
                Print("usage: location <lat> <lng>");
                return;
            }
            position = new[] { lat, lng };
            LocationServices.DeviceLocation = Fix(LocationManager.GpsProvider, GpsAccuracy);
            GiveFixes();
        }

        /// <summary>Each provider gives a new fix of where the device is, as they do every second.</summary>
        void GiveFixes()
        {
            if (position == null)
                return;
            var manager = (LocationManager)application.GetSystemService(Context.LocationService);
            manager.SetTestProviderLocation(LocationManager.GpsProvider, Fix(LocationManager.GpsProvider, GpsAccuracy));
            manager.SetTestProviderLocation(LocationManager.NetworkProvider, Fix(LocationManager.NetworkProvider, NetworkAccuracy));
        }

        Location Fix(string provider, float accuracy)
        {
            return new Location(provider)
            {
                Latitude = position[0],
                Longitude = position[1],
                Accuracy = accuracy,
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
        }

        /// <summary>Runs the scheduled job of that service now, as the system does when asked to.</summary>
        void RunJob(string name)
        {
            var scheduler = (JobScheduler)application.GetSystemService(Context.JobSchedulerService);
            var job = scheduler.AllPendingJobs.FirstOrDefault(j => string.Equals(j.Service.ClassName.Split('.').Last(), name, StringComparison.OrdinalIgnoreCase));
            if (job == null)
            {
                Print("no job " + name + " scheduled");
                return;
            }
            StartJob(job);
        }

        /// <summary>The phone's state changes, broadcast as the system does.</summary>
        void Phone(string state)
        {
            var states = new Dictionary<string, string>
            {
                { "ringing", TelephonyManager.ExtraStateRinging },
                { "offhook", TelephonyManager.ExtraStateOffhook },
                { "idle", TelephonyManager.ExtraStateIdle }
            };
            string extra;
            if (state == null || !states.TryGetValue(state.ToLowerInvariant(), out extra))
            {
                Print("usage: phone <ringing|offhook|idle>");
                return;
            }
            var intent = new Intent(TelephonyManager.ActionPhoneStateChanged);
            intent.PutExtra(TelephonyManager.ExtraState, extra);
            application.SendBroadcast(intent);
        }

        /// <summary>A tap on the notification of that number: its intent is sent, and it goes if it cancels itself.</summary>
        void Open(string number)
        {
            int n;
            if (!int.TryParse(number, out n) || n < 1 || n > notifications.Count)
            {
                Print("usage: open <n> (a notification's number)");
                return;
            }
            var entry = notifications[n - 1];
            var manager = (NotificationManager)application.GetSystemService(Context.NotificationService);
            if (!manager.ActiveNotifications.ContainsKey(entry.Key) || manager.ActiveNotifications[entry.Key] != entry.Value)
            {
                Print("notification " + n + " is no longer shown");
                return;
            }
            if (entry.Value.AutoCancel)
            {
                var separator = entry.Key.LastIndexOf('/');
                var tag = entry.Key.Substring(0, separator);
                manager.Cancel(tag.Length == 0 ? null : tag, int.Parse(entry.Key.Substring(separator + 1)));
            }
            if (entry.Value.ContentIntent != null)
                entry.Value.ContentIntent.Send();
        }

        /// <summary>The launcher icon: the task in the back comes to the front, or the app starts if it has none.</summary>
        void Front()
        {
            var top = Top;
            if (top == null)
            {
                Launch();
                return;
            }
            if (top.IsResumed)
                return;
            if (!top.IsStarted)
                top.PerformRestart();
            top.PerformResume();
            Print("task moved to the front");
        }

        /// <summary>The activity and those below it finish, with none resumed on the way.</summary>
        public void FinishAffinity(Activity activity)
        {
            work.Add(() =>
            {
                var index = stack.IndexOf(activity);
                if (index < 0)
                    return;
                foreach (var finishing in stack.Take(index + 1).Reverse().ToList())
                {
                    if (finishing.IsResumed)
                        finishing.PerformPause();
                    stack.Remove(finishing);
                    if (finishing.IsStarted)
                        finishing.PerformStop();
                    finishing.PerformDestroy();
                }
                if (stack.Count == 0)
                    Print("no activity");
            });
        }
    }
}
