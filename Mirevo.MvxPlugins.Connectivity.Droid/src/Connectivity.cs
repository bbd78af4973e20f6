/*
 * Turns Android connectivity broadcasts into ConnectionEstablished and ConnectionLost events. It
 * keeps the last known state so that only real transitions are reported. The constructor records
 * the state before registering the receiver on the application context.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;

namespace Mirevo.MvxPlugins.Connectivity.Droid
{
    /// <summary>
    /// Follows the system's connectivity broadcasts and raises ConnectionEstablished or
    /// ConnectionLost when the active network's state changes.
    /// </summary>
    public class Connectivity : BroadcastReceiver, IConnectivity
    {
        public event EventHandler ConnectionEstablished;
        public event EventHandler ConnectionLost;

        /// <summary>
        /// Last state reported, seeded in the constructor.
        /// </summary>
        bool isConnected;

        public Connectivity()
        {
            isConnected = IsConnected(Application.Context);
            Application.Context.RegisterReceiver(this, new IntentFilter(ConnectivityManager.ConnectivityAction));
        }

        static bool IsConnected(Context context)
        {
            var manager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            var info = manager.ActiveNetworkInfo;
            // No active network gives null info, which counts as disconnected.
            return info != null && info.IsConnected;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            var connected = IsConnected(context);
            // Repeated broadcasts of the same state raise nothing.
            if (connected == isConnected)
                return;
            isConnected = connected;

            // The new state picks the event: true raises ConnectionEstablished and false raises
            // ConnectionLost.
            var handler = connected ? ConnectionEstablished : ConnectionLost;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
