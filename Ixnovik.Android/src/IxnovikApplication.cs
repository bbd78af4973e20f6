/*
 * Application object that tracks how many activities are started and uses that count to detect
 * when the app goes to the background and returns. On return, it may show a PIN screen and
 * reconnect background sync. On leaving, it marks the app paused and lets sync stop when idle. It
 * also sets each activity's toolbar and registers broadcast receivers and a notification channel.
 * Pause and PIN handling stay off until the IIxnovikApp service has been resolved from the
 * MvvmCross container.
 */
using System;
using Android.App;
using Android.App.Job;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Content;
using Android.Views;
using Android.Net;
using Android.Widget;

using Ixnovik.Core;
using Ixnovik.Core.DataModel;
using Ixnovik.Android.Services;
using Mirevo.MvxPlugins.Connectivity;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore;
using Mirevo.MvxPlugins.Settings;
using Ixnovik.Core.Shared;
using Cirrious.MvvmCross.Droid.Platform;

using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using CustomForms.Droid;
using CrossAppCenter = Microsoft.AppCenter.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.CrossCore.Exceptions;

namespace Ixnovik.Android
{    
    [Application(Debuggable = false)]
    public class IxnovikApplication : Application, Application.IActivityLifecycleCallbacks
    {
        const string TAG = "Ixnovik";
        /// <summary>
        /// Count of started activities, not counting the splash screen or CustomForm media
        /// requests. The count rises from 0 to 1 when the app returns to the foreground and falls
        /// back to 0 when it leaves.
        /// </summary>
        private int refs = 0;
        private IIxnovikApp app;
        /// <summary>
        /// PIN screen currently shown. It is finished by the OnResume handler.
        /// </summary>
        private Activity pinActivity;


        public IxnovikApplication()
        {
        }

        /// <summary>
        /// JNI constructor that the Android runtime uses to wrap an existing Java object.
        /// </summary>
        public IxnovikApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();            
            // Registered first, so the lifecycle callbacks below see every activity the app
            // starts.
            RegisterActivityLifecycleCallbacks(this);
            RegisterBroadcastReceivers();
            CrossAppCenter.Start("YOUR_APP_CENTER_SECRET", typeof(Crashes), typeof(Analytics));
            CustomForm.Initialize();
            CreateNotificationChannel();
        }

        void RegisterBroadcastReceivers()
        {
            // Below API 26, the alarm receiver is registered at runtime for the setup and cancel
            // actions and for boot completed.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Setup AlarmSetupReceiver
                AlarmSetupReceiver alarmSetupReceiver = new AlarmSetupReceiver();

                IntentFilter alarmSetupFilter = new IntentFilter();
                alarmSetupFilter.AddAction("me.ixnovik.services.AlarmSetupReceiver.SETUP");
                alarmSetupFilter.AddAction("me.ixnovik.services.AlarmSetupReceiver.CANCEL");
                Application.Context.RegisterReceiver(alarmSetupReceiver, alarmSetupFilter);

                IntentFilter startupFilter = new IntentFilter();
                startupFilter.AddAction(Intent.ActionBootCompleted);
                startupFilter.AddCategory(Intent.CategoryHome);
                Application.Context.RegisterReceiver(alarmSetupReceiver, startupFilter);
            }

            // Setup NetworkStatusReceiver
            IntentFilter networkFilter = new IntentFilter();
            networkFilter.AddAction(ConnectivityManager.ConnectivityAction);
            // The network receiver is registered at runtime on every API level.
            Application.Context.RegisterReceiver(new NetworkStatusReceiver(), networkFilter);
        }

        #region App Launch Pin Code Protection

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            // Records the PIN activity so the OnResume handler can finish it once the PIN is
            // accepted.
            if (activity is PinInputView)
            {
                pinActivity = activity;
            }
        }

        public void OnActivityDestroyed(Activity activity)
        {
            if (activity is PinInputView)
            {
                // While the app is paused, the reference is kept, so the OnResume handler can
                // still reach it.
                if (app != null && !app.IsPaused)
                {
                    pinActivity = null;
                }
            }
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
            if (activity is MainSplashScreen) return;
            // CustomForm media requests are skipped both here and in OnActivityStopped, so the
            // count stays balanced.
            if (IsCustomFormMediaRequest(activity)) return;

            SetToolBar(activity);
            ++refs;
            // Only the first started activity after a pause triggers this. PinInputView,
            // ShowPinView and LoadDataView are excluded so the PIN screen does not trigger itself.
            if (refs == 1 && app != null && app.IsPaused && HasPincode && !(activity is PinInputView) && !(activity is ShowPinView) && !(activity is LoadDataView))
            {
                // The PIN screen is shown only when the account asks for it. Sync reconnects
                // whenever a PIN code is set.
                if (RequirePin)
                {
                    Intent intent = new Intent(this, typeof(PinInputView));
                    // NewTask is needed because this is started from the Application context, not
                    // from an activity.
                    intent.AddFlags(ActivityFlags.NewTask);
                    StartActivity(intent);
                }
                KeepSyncConnected();
            }
        }

        public void OnActivityStopped(Activity activity)
        {
            // The splash screen's stop is where IIxnovikApp gets resolved. It returns before the
            // decrement because its start was never counted.
            if (activity is MainSplashScreen)
            {
                ResolveIxnovikApp();
                return;
            }
            if (IsCustomFormMediaRequest(activity)) return;

            --refs;
            // Zero means no activity is visible, so the app has gone to the background.
            if (refs == 0)
            {
                // The app is marked paused only when a PIN code is set. Otherwise the foreground
                // check in OnActivityStarted never fires.
                if (app != null && !app.IsPaused && HasPincode)
                {
                    Paused();
                }
                // Sync is told to stop when idle only after the first full sync has finished.
                if (IsInitialSyncComplete)
                {
                    StopSyncWhenIdle();
                }
            }
        }

        public void OnFinishedAppLaunching()
        {
            ResolveIxnovikApp();
        }

        private void ResolveIxnovikApp()
        {
            // Resolves at most once. Until the container can resolve IIxnovikApp, app stays null
            // and no pause or PIN logic runs.
            if(app == null && Mvx.CanResolve<IIxnovikApp>())
            {
                app = Mvx.Resolve<IIxnovikApp>();
                // Handlers are attached once, together with the single resolve.
                app.OnPause += (object sender, EventArgs e) =>
                {
                    Log.Debug("IxnoVikApplication", "OnAppPause");
                };
                app.OnResume += (object sender, EventArgs e) =>
                {
                    Log.Debug("IxnoVikApplication", "OnAppResume");
                    // Dismisses the PIN screen when the core app reports that it has resumed.
                    pinActivity.Finish();
                    pinActivity = null;
                };
            }
        }

        private void Paused()
        {
            app.Paused();
        }

        private void KeepSyncConnected()
        {
            // Both sync helpers use the IBackgroundService singleton from the MvvmCross container.
            var svc = Mvx.GetSingleton<IBackgroundService>();
            svc.KeepSyncConnected();
            svc.ConnectNow();
        }

        private void StopSyncWhenIdle()
        {
            var svc = Mvx.GetSingleton<IBackgroundService>();
            svc.StopSyncWhenIdle();
        }

        /// <summary>
        /// False when there is no account.
        /// </summary>
        private bool RequirePin
        {
            get
            {
                Account account = IxnovikInfo.GetAccount();
                if (account == null) return false;
                return account.RequirePin;
            }
        }

        /// <summary>
        /// A PIN is considered set when the stored "pincode" setting is non-empty.
        /// </summary>
        private bool HasPincode
        {
            get
            {
                try
                {
                    return !string.IsNullOrEmpty(IxnovikInfo.GetSetting<string>("pincode"));
                }
                catch (Exception e){
                    // A failed settings read counts as no PIN, so pause and PIN handling are
                    // skipped.
                    Log.Warn("IxnovikApplication", "could not get user pincode: " + e.ToString());
                    return false;
                }

            }
        }

        private bool IsInitialSyncComplete{
            get
            {
                return IxnovikInfo.GetSetting<bool>("initial_sync_complete");
            }
        }

        #endregion

        /// <summary>
        /// Sets the main Toolbar as the SupportActionBar of the Activity.
        /// Also enables the "up" style button and sets its click action so it
        /// always returns to the root Activity of the application. (You can
        /// return to the previous Activity via the hardware "back" button.)
        /// </summary>
        private void SetToolBar(Activity activity)
        {
            ActionBarActivity actionBarActivity = activity as ActionBarActivity;
            // Activities that are not ActionBarActivity, or that have no view with the toolbar id,
            // keep their default bar.
            if (actionBarActivity == null) return;

            var toolbar = actionBarActivity.FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            if(toolbar != null)
            {
                actionBarActivity.SetSupportActionBar(toolbar);
                actionBarActivity.SupportActionBar.SetHomeButtonEnabled(true);
                actionBarActivity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);

                if (!(actionBarActivity is TabBarView))
                {
                    // Only change back button click action if Activity is Not the TabBarView (ie if it is not a root Activity).
                    toolbar.SetNavigationOnClickListener(actionBarActivity as global::Android.Views.View.IOnClickListener);
                }
            }

        }

        /// <summary>
        /// CustomForms Plugin starts a new activity to request media (eg camera or microphone).
        /// We need to make sure that OnActivityStarted and OnActivityStopped consider such a CustomForm media request as 
        /// part of the app and do not run their regular logic. (eg Pin request.)
        /// </summary>
        /// <param name="activity"></param>
        /// <returns></returns>
        private bool IsCustomFormMediaRequest(Activity activity)
        {
            CustomForm cForm = activity as CustomForm;
            if (cForm == null) return false;
            // True only while the CustomForm has started an activity for a result.
            return cForm.ActivityForResultRequested;
        }

        /// <summary>
        /// Android API 26 (AKA OREO or 8.0+) requires notifications to have channels
        /// </summary>
        private void CreateNotificationChannel()
        {
            // Below API 26, channels do not exist and no channel is created.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channelName = "Notificações do IxnoVik";
                // On each launch, the same channel id is created again. Android ignores a create
                // call for an existing channel with unchanged values.
                var channel = new NotificationChannel("CHESEBARON_APPLICATION_NOTIFICATIONS", channelName, NotificationImportance.Default);
                var notificationManager = (NotificationManager)GetSystemService(NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            }
        }
    }
}
