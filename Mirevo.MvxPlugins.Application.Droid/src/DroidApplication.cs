/*
 * Notifications travel two ways. Shown at once, they go straight to Notify with an identity from
 * IdentityOf. Scheduled, they are packed by ScheduledIntent into a broadcast that the alarm
 * manager later fires back into OnReceive, which unpacks the extras and calls Notify then. A
 * notification tied to a view request carries the translated view intent as an extra, and a tap
 * sends an ActionOpen broadcast to the same receiver, which starts that view. Every hand-off to
 * another app goes through StartOutside from the application context.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.MvvmCross.Droid.Views;
using AndroidNotification = Android.App.Notification;
using Uri = Android.Net.Uri;

namespace Mirevo.MvxPlugins.Application.Droid
{
    /// <summary>
    /// The application's side of Android: its package version, its notifications (shown, updated,
    /// cancelled and scheduled through the alarm manager), alerts on the top activity and the
    /// intents that hand a site, a mail, a call or a route to other apps.
    /// </summary>
    public class DroidApplication : BroadcastReceiver, IApplication
    {
        /// <summary>
        /// Both actions are the ones the constructor's filter listens for, and the extra keys below
        /// are what OnReceive reads back.
        /// </summary>
        internal const string ActionShowScheduled = "Mirevo.MvxPlugins.Application.Droid.SHOW_SCHEDULED_NOTIFICATION";
        internal const string ActionOpen = "Mirevo.MvxPlugins.Application.Droid.OPEN_NOTIFICATION";
        const string ExtraTitle = "notification_title";
        const string ExtraMessage = "notification_message";
        const string ExtraTag = "notification_tag";
        const string ExtraId = "notification_id";
        const string ExtraViewIntent = "notification_view_intent";

        readonly IDevice device;
        // Notifications without update info each get their own id, counting down from -1 so
        // they never meet the ids given to SetUpdateInfo.
        static int lastGeneratedId;

        /// <summary>
        /// Resolved from the static application context on each use, never from an activity.
        /// </summary>
        Context Context { get { return Android.App.Application.Context; } }

        public DroidApplication(IDevice device)
        {
            this.device = device;
            // The filter's two actions are exactly what ScheduledIntent and Notify send, so the
            // broadcasts they create come back to this instance.
            var filter = new IntentFilter();
            filter.AddAction(ActionShowScheduled);
            filter.AddAction(ActionOpen);
            Context.RegisterReceiver(this, filter);
        }

        /// <summary>
        /// prefix + (the device id, or a new GUID) + suffix, e.g. "app-" + "3f2a..." .
        /// </summary>
        public string GenerateAppId(bool usingPhoneId = false, string prefix = null, string suffix = null)
        {
            // With usingPhoneId the id stays the same for the device; otherwise the "N" format
            // gives 32 hex digits without hyphens, new on every call.
            var id = usingPhoneId ? device.Id : Guid.NewGuid().ToString("N");
            return (prefix ?? string.Empty) + id + (suffix ?? string.Empty);
        }

        public string VersionName
        {
            // Read from the package manager on each access; flag 0 asks for no extra package
            // details.
            get { return Context.PackageManager.GetPackageInfo(Context.PackageName, 0).VersionName; }
        }

        public int VersionCode
        {
            get { return Context.PackageManager.GetPackageInfo(Context.PackageName, 0).VersionCode; }
        }

        public void Finish()
        {
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            // FinishAffinity closes the top activity and those below it in the same task; with no
            // top activity nothing happens.
            if (activity != null)
                activity.FinishAffinity();
        }

        public Notification CreateNotification()
        {
            return new Notification();
        }

        public Notification CreateNotification(string title)
        {
            return new Notification { Title = title };
        }

        public Notification CreateNotification(string title, string message)
        {
            return new Notification { Title = title, Message = message };
        }

        public void ShowNotification(Notification notification)
        {
            string tag;
            int id;
            // A notification with update info keeps its tag and id, so showing it again replaces
            // the one on screen; others get a new negative id and appear alongside.
            IdentityOf(notification, out tag, out id);
            Notify(tag, id, notification.Title, notification.Message, ViewIntentFor(notification));
        }

        public void CancelNotification(string tag, int id)
        {
            // Android matches on both tag and id, so a null tag only reaches notifications shown
            // without a tag.
            NotificationManager.Cancel(tag, id);
        }

        /// <summary>
        /// The alarm sends the notification back to this receiver, which shows it then.
        /// </summary>
        public void ScheduleNotification(Notification notification, TimeSpan countdown)
        {
            var alarmManager = (AlarmManager)Context.GetSystemService(Context.AlarmService);
            // ElapsedRealtime counts from boot, sleep included, so clock changes do not move the
            // alarm; e.g. a 90-second countdown at 1,000,000 ms since boot fires at 1,090,000.
            var triggerAt = SystemClock.ElapsedRealtime() + (long)countdown.TotalMilliseconds;
            // The wakeup type wakes the device, and UpdateCurrent replaces the extras of an
            // earlier schedule with the same identity.
            alarmManager.Set(AlarmType.ElapsedRealtimeWakeup, triggerAt, ScheduledIntent(notification, PendingIntentFlags.UpdateCurrent));
        }

        public void CancelScheduledNotification(Notification notification)
        {
            // NoCreate returns the existing pending intent, or null when none matches, so nothing
            // is created just to be cancelled.
            var pending = ScheduledIntent(notification, PendingIntentFlags.NoCreate);
            if (pending == null)
                return;
            var alarmManager = (AlarmManager)Context.GetSystemService(Context.AlarmService);
            alarmManager.Cancel(pending);
            // Cancelling the pending intent as well removes it, so a later NoCreate lookup finds
            // nothing.
            pending.Cancel();
        }

        /// <summary>
        /// The dialog offers the actions that are available, and cannot be dismissed otherwise.
        /// </summary>
        public void ShowAlert(Alert alert)
        {
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            // With no activity in front, the alert is dropped, not queued.
            if (activity == null)
                return;

            // Dialogs must be built and shown on the UI thread, while the caller may be on any
            // thread.
            activity.RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(activity);
                builder.SetTitle(alert.Title);
                builder.SetMessage(alert.Message);
                // Each button appears only when its action exists and is available; pressing it
                // runs the callback and the dialog closes.
                if (alert.Positive != null && alert.Positive.IsAvailable)
                    builder.SetPositiveButton(alert.Positive.Label, (sender, e) => Run(alert.Positive));
                if (alert.Negative != null && alert.Negative.IsAvailable)
                    builder.SetNegativeButton(alert.Negative.Label, (sender, e) => Run(alert.Negative));
                if (alert.Neutral != null && alert.Neutral.IsAvailable)
                    builder.SetNeutralButton(alert.Neutral.Label, (sender, e) => Run(alert.Neutral));
                builder.SetCancelable(false);
                builder.Show();
            });
        }

        static void Run(Alert.AlertAction action)
        {
            // A button without a callback still closes the dialog.
            if (action.Callback != null)
                action.Callback();
        }

        public void OpenWebSite(string url)
        {
            // A bare host such as "www.example.com" is opened as http.
            if (!url.Contains("://"))
                url = "http://" + url;
            StartOutside(new Intent(Intent.ActionView, Uri.Parse(url)));
        }

        public void SendMail(string recipient)
        {
            // ACTION_SENDTO with a mailto: URI offers only apps that handle mail.
            StartOutside(new Intent(Intent.ActionSendto, Uri.Parse("mailto:" + recipient)));
        }

        /// <summary>
        /// Opens the dialer on the number; the user places the call.
        /// </summary>
        public void MakeCall(string phoneNumber)
        {
            // Uri.Encode stops characters such as '+' from being read as URI syntax; e.g. "+31 6"
            // becomes "%2B31%206".
            StartOutside(new Intent(Intent.ActionDial, Uri.Parse("tel:" + Uri.Encode(phoneNumber))));
        }

        /// <summary>
        /// A geo intent on the point with its label, which a maps app turns into a route.
        /// </summary>
        public void RouteTo(double latitude, double longitude, string label)
        {
            // Invariant culture keeps '.' as the decimal point, so a comma-decimal locale cannot
            // break the pair; e.g. 52.37, 4.89 and "Home" give
            // "geo:52.37,4.89?q=52.37,4.89(Home)".
            var point = latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," +
                        longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
            var uri = "geo:" + point + "?q=" + point + (string.IsNullOrEmpty(label) ? string.Empty : "(" + Uri.Encode(label) + ")");
            StartOutside(new Intent(Intent.ActionView, Uri.Parse(uri)));
        }

        void StartOutside(Intent intent)
        {
            // Started from the application context, the other app needs a task of its own.
            intent.AddFlags(ActivityFlags.NewTask);
            // If no installed app handles the intent, Android throws ActivityNotFoundException
            // from here.
            Context.StartActivity(intent);
        }

        NotificationManager NotificationManager
        {
            // Fetched from the context on each use.
            get { return (NotificationManager)Context.GetSystemService(Context.NotificationService); }
        }

        static void IdentityOf(Notification notification, out string tag, out int id)
        {
            if (notification.HasUpdateInfo)
            {
                tag = notification.Tag;
                id = notification.Id;
            }
            else
            {
                tag = null;
                // Interlocked gives callers on different threads distinct ids.
                id = Interlocked.Decrement(ref lastGeneratedId);
            }
        }

        static Intent ViewIntentFor(Notification notification)
        {
            // Without a view request, tapping the notification opens nothing.
            if (notification.Request == null)
                return null;
            // The MvvmCross translator turns the request into the activity intent that would show
            // that view model.
            return Mvx.Resolve<IMvxAndroidViewModelRequestTranslator>().GetIntentFor(notification.Request);
        }

        void Notify(string tag, int id, string title, string message, Intent viewIntent)
        {
            // AutoCancel removes the notification once it is tapped.
            var builder = new AndroidNotification.Builder(Context)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetAutoCancel(true);
            if (viewIntent != null)
            {
                // A tap comes back here as a broadcast, which starts the view.
                var open = new Intent(ActionOpen);
                open.PutExtra(ExtraViewIntent, viewIntent);
                // The request code is the notification id, so each notification keeps its own
                // pending intent instead of UpdateCurrent overwriting another's extras.
                builder.SetContentIntent(PendingIntent.GetBroadcast(Context, id, open, PendingIntentFlags.UpdateCurrent));
            }
            // The same tag and id replace a notification already on screen.
            NotificationManager.Notify(tag, id, builder.Build());
        }

        PendingIntent ScheduledIntent(Notification notification, PendingIntentFlags flags)
        {
            string tag;
            int id;
            IdentityOf(notification, out tag, out id);
            var intent = new Intent(ActionShowScheduled);
            // Android tells pending intents apart by their data, so the identity goes there too.
            intent.SetData(Uri.Parse("notification://" + Uri.Encode(tag ?? string.Empty) + "/" + id));
            intent.PutExtra(ExtraTitle, notification.Title);
            intent.PutExtra(ExtraMessage, notification.Message);
            // Tag and id travel as extras so OnReceive shows the notification under the same
            // identity it was scheduled with.
            intent.PutExtra(ExtraTag, tag);
            intent.PutExtra(ExtraId, id);
            var viewIntent = ViewIntentFor(notification);
            if (viewIntent != null)
                intent.PutExtra(ExtraViewIntent, viewIntent);
            // Request code and data together make the pending intent distinct per identity; flags
            // choose between creating or updating it and only looking it up.
            return PendingIntent.GetBroadcast(Context, id, intent, flags);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // The view intent is optional in both broadcasts, so a missing one or anything that is
            // not an Intent becomes null.
            var viewIntent = intent.Extras == null ? null : intent.Extras.Get(ExtraViewIntent) as Intent;
            if (intent.Action == ActionShowScheduled)
            {
                // A scheduled broadcast without an id extra falls back to id 0.
                Notify(intent.GetStringExtra(ExtraTag), intent.GetIntExtra(ExtraId, 0),
                       intent.GetStringExtra(ExtraTitle), intent.GetStringExtra(ExtraMessage), viewIntent);
            }
            else if (intent.Action == ActionOpen && viewIntent != null)
            {
                // The copy gets NewTask because a receiver's context has no task to start an
                // activity in.
                var start = new Intent(viewIntent);
                start.AddFlags(ActivityFlags.NewTask);
                context.StartActivity(start);
            }
        }
    }
}
