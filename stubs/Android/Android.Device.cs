// Stands in for the parts of the Android device that the Droid plugins read (Mono.Android): the
// activity manager's memory figures (this machine's), the battery, the location providers and their
// fixes (a host turns providers on and off and feeds fixes, as a test provider does), notifications,
// the secure settings' Android id, and Java's default locale (this process's culture).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class ActivityManager : Java.Lang.Object
    {
        public void GetMemoryInfo(MemoryInfo outInfo)
        {
            var info = GC.GetGCMemoryInfo();
            outInfo.TotalMem = info.TotalAvailableMemoryBytes;
            outInfo.AvailMem = Math.Max(0, info.TotalAvailableMemoryBytes - info.MemoryLoadBytes);
        }

        public class MemoryInfo : Java.Lang.Object
        {
            public long AvailMem { get; set; }
            public long TotalMem { get; set; }
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; private set; }
        public string Text { get; private set; }
        public bool AutoCancel { get; private set; }
        public PendingIntent ContentIntent { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Notification Build() { return notification; }
        }
    }
}

namespace Android.OS
{
    public enum BatteryProperty
    {
        Capacity = 4
    }

    public class BatteryManager : Java.Lang.Object
    {
        /// <summary>The battery's charge in percent; a host sets it (full by default).</summary>
        public static int DeviceCapacity { get; set; } = 100;

        public int GetIntProperty(int id)
        {
            return id == (int)BatteryProperty.Capacity ? DeviceCapacity : int.MinValue;
        }
    }
}

namespace Android.Locations
{
    public interface ILocationListener : Android.Runtime.IJavaObject
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public const string ProvidersChangedAction = "android.location.PROVIDERS_CHANGED";

        static readonly Dictionary<string, bool> enabled = new Dictionary<string, bool> { { GpsProvider, true }, { NetworkProvider, true } };
        static readonly List<KeyValuePair<string, ILocationListener>> listeners = new List<KeyValuePair<string, ILocationListener>>();

        public bool IsProviderEnabled(string provider)
        {
            lock (enabled)
            {
                bool on;
                return enabled.TryGetValue(provider, out on) && on;
            }
        }

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (listeners)
                listeners.Add(new KeyValuePair<string, ILocationListener>(provider, listener));
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (listeners)
                listeners.RemoveAll(l => l.Value == listener);
        }

        static List<ILocationListener> ListenersOf(string provider)
        {
            lock (listeners)
                return listeners.FindAll(l => l.Key == provider).ConvertAll(l => l.Value);
        }

        /// <summary>Turns a provider on or off, as the user does in the settings, and tells the app.</summary>
        public static void SetProviderEnabled(string provider, bool on)
        {
            lock (enabled)
                enabled[provider] = on;
            foreach (var listener in ListenersOf(provider))
            {
                if (on)
                    listener.OnProviderEnabled(provider);
                else
                    listener.OnProviderDisabled(provider);
            }
            Application.Context.SendBroadcast(new Intent(ProvidersChangedAction));
        }

        /// <summary>A fix from the provider, handed to the listeners that asked it for updates.</summary>
        public void SetTestProviderLocation(string provider, Location location)
        {
            foreach (var listener in ListenersOf(provider))
                listener.OnLocationChanged(location);
        }
    }
}

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Device = new ContentResolver();
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// The Android id is made once per app data folder (16 hex digits) and kept there.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                if (name != AndroidId)
                    return null;
                lock (resolver)
                {
                    var path = Path.Combine(Context.DataDirectory, "android_id");
                    if (!File.Exists(path))
                    {
                        Directory.CreateDirectory(Context.DataDirectory);
                        File.WriteAllText(path, Guid.NewGuid().ToString("N").Substring(0, 16));
                    }
                    return File.ReadAllText(path);
                }
            }
        }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        Locale(CultureInfo culture)
        {
            // The invariant culture is Java's own default, en_US.
            if (string.IsNullOrEmpty(culture.Name))
                culture = new CultureInfo("en-US");
            Language = culture.TwoLetterISOLanguageName;
            var parts = culture.Name.Split('-');
            Country = parts.Length > 1 ? parts[parts.Length - 1] : string.Empty;
        }

        /// <summary>The process's culture, as Android gives the system locale.</summary>
        public static Locale Default
        {
            get { return new Locale(CultureInfo.CurrentUICulture); }
        }

        public string Language { get; private set; }
        public string Country { get; private set; }
    }
}
