/*
 * Reacts to connectivity changes by asking the MQTT connection to connect once a network is up.
 * Below API 26, it sends a ConnectNow intent to MqttService. On newer versions, it makes sure
 * MvvmCross is set up and calls ConnectNow on the resolved IBackgroundService. Errors are logged
 * rather than rethrown.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Exceptions;
using Ixnovik.Core;

namespace Ixnovik.Android
{
    /// <summary>
    /// Declared in the manifest and also registered at runtime by IxnovikApplication, so one
    /// connectivity change can reach it through both.
    /// </summary>
    [BroadcastReceiver]
    [IntentFilter(new[] { ConnectivityManager.ConnectivityAction })]
    public class NetworkStatusReceiver : BroadcastReceiver
    {
        #region implemented abstract members of Receiver

        public override void OnReceive(Context context, Intent intent)
        {
            Mvx.Trace("NetworkStatusReceiver.OnReceive");
            var info = (context.GetSystemService(Context.ConnectivityService) as ConnectivityManager).ActiveNetworkInfo;
            // Disconnect broadcasts, and a null ActiveNetworkInfo when there is no network, do
            // nothing here.
            if (info != null && info.IsConnected)
            {
                Mvx.Trace("NetworkStatusReceiver.OnReceive: requesting mqtt connection");
                OnConnectionEstablished(context);
            }
        }

        #endregion

        void OnConnectionEstablished(Context context)
        {
            ConnectMqttService(context);
        }

        void ConnectMqttService(Context context)
        {
            // API 26 is the level at which the older path is replaced by the IBackgroundService
            // call.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                StartBackgroundService(context);
            }
            else
            {
                StartJobService(context);
            }
        }

        private static void StartBackgroundService(Context context)
        {
            var serviceIntent = new Intent(context, typeof(MqttService));
            // The action string tells MqttService to connect right away.
            serviceIntent.SetAction("IxnoVik.Android.MqttService.ConnectNow");
            context.StartService(serviceIntent);
        }

        private static void StartJobService(Context context)
        {
            try
            {
                // The receiver may run in a process where MvvmCross setup has not run yet, so
                // setup is ensured before resolving.
                EnsureMvvmCrossInitialized(context);

                IBackgroundService service;
                // TryResolve skips the call quietly when no IBackgroundService is registered.
                if (Mvx.TryResolve(out service))
                {
                    service.ConnectNow();
                }
            }
            catch (NullReferenceException e)
            {
                Mvx.Error("NetworkStatusReceiver.StartJobService: error starting MqttJobService: " + e);
            }
        }

        private static void EnsureMvvmCrossInitialized(Context context)
        {
            try
            {
                Cirrious.MvvmCross.Droid.Platform.MvxAndroidSetupSingleton.EnsureSingletonAvailable(context).EnsureInitialized();
            }
            catch (Exception e)
            {
                // Possibly already initialized
                Mvx.Trace("NetworkReceiver.EnsureMvvmCrossInitialized: already initialized");

                // An MvxException is treated as already initialized and only traced. Any other
                // exception is also logged as an error and reported to App Center Crashes.
                if (e is MvxException) return;

                Mvx.Error("NetworkReceiver.EnsureMvvmCrossInitialized: " + e);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }
    }
}
