/*
 * Reads device facts from Android system services on each property access. As a registered
 * broadcast receiver, it turns providers-changed broadcasts into LocationServiceChanged events
 * that carry the new GPS state. The constructor takes the first GPS reading and then registers the
 * receiver, so OnReceive compares every later broadcast with the last known state.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;

namespace Mirevo.MvxPlugins.Application.Droid
{
    /// <summary>
    /// The device's facts as Android reports them: build, settings, battery, location providers,
    /// telephony and memory.
    /// </summary>
    public class DroidDevice : BroadcastReceiver, IDevice
    {
        public event EventHandler<bool> LocationServiceChanged;

        /// <summary>
        /// Last GPS state seen; OnReceive updates it only when the state differs, which suppresses
        /// repeats.
        /// </summary>
        bool locationEnabled;

        Context Context { get { return Android.App.Application.Context; } }

        public DroidDevice()
        {
            // Read before registering, so the first broadcast is compared with the state at
            // construction rather than with the default false.
            locationEnabled = LocationEnabled;
            // Registered on the application context, which outlives any activity.
            Context.RegisterReceiver(this, new IntentFilter(LocationManager.ProvidersChangedAction));
        }

        public string SerialNumber { get { return Build.Serial; } }

        public string Id
        {
            get { return Android.Provider.Settings.Secure.GetString(Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId); }
        }

        public string Model { get { return Build.Model; } }

        public string OsVersion { get { return Build.VERSION.Release; } }

        public string Platform { get { return "Android"; } }

        /// <summary>
        /// From 0 to 1, e.g. 0.75 at 75 %.
        /// </summary>
        public float BatteryLevel
        {
            get
            {
                var battery = (BatteryManager)Context.GetSystemService(Context.BatteryService);
                // Capacity is a percentage, so 75 becomes 0.75f; dividing by a float keeps the
                // fraction.
                return battery.GetIntProperty((int)BatteryProperty.Capacity) / 100f;
            }
        }

        /// <summary>
        /// The two-letter code of the device's language, e.g. "pt".
        /// </summary>
        public string Language { get { return Java.Util.Locale.Default.Language; } }

        /// <summary>
        /// True while the GPS provider is on.
        /// </summary>
        public bool LocationEnabled
        {
            get
            {
                var manager = (LocationManager)Context.GetSystemService(Context.LocationService);
                return manager.IsProviderEnabled(LocationManager.GpsProvider);
            }
        }

        /// <summary>
        /// One per SIM slot that reports one.
        /// </summary>
        public string[] Imeis
        {
            get
            {
                var telephony = (Android.Telephony.TelephonyManager)Context.GetSystemService(Context.TelephonyService);
                var imeis = new List<string>();
                // A phone with two slots where only the first reports an IMEI yields a one-element
                // array.
                for (var slot = 0; slot < telephony.PhoneCount; slot++)
                {
                    var imei = telephony.GetImei(slot);
                    if (!string.IsNullOrEmpty(imei))
                        imeis.Add(imei);
                }
                return imeis.ToArray();
            }
        }

        public long AvailableMemory { get { return MemoryInfo.AvailMem; } }

        public long TotalMemory { get { return MemoryInfo.TotalMem; } }

        /// <summary>
        /// Queried anew on each access, so AvailableMemory and TotalMemory come from separate
        /// snapshots.
        /// </summary>
        ActivityManager.MemoryInfo MemoryInfo
        {
            get
            {
                var manager = (ActivityManager)Context.GetSystemService(Context.ActivityService);
                var info = new ActivityManager.MemoryInfo();
                manager.GetMemoryInfo(info);
                return info;
            }
        }

        /// <summary>
        /// Providers-changed broadcasts raise LocationServiceChanged only when the GPS state flips.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            // The broadcast fires for a change to any provider, so the GPS state itself is
            // compared.
            var enabled = LocationEnabled;
            if (enabled == locationEnabled)
                return;
            locationEnabled = enabled;

            // Copied to a local so that an unsubscribe between the check and the call cannot leave
            // a null handler.
            var handler = LocationServiceChanged;
            if (handler != null)
                handler(this, enabled);
        }
    }
}
