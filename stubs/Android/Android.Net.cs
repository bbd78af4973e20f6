// Stands in for Android.Net (Mono.Android): Uri, and the connectivity manager reporting this machine's network.
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        /// <summary>Percent-encodes all but letters, digits and "_-!.~'()*".</summary>
        public static string Encode(string s)
        {
            return s == null ? null : System.Uri.EscapeDataString(s).Replace("%21", "!").Replace("%27", "'").Replace("%28", "(").Replace("%29", ")").Replace("%2A", "*");
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri("file://" + file.AbsolutePath);
        }

        public string Scheme
        {
            get
            {
                var i = text.IndexOf(':');
                return i < 0 ? null : text.Substring(0, i);
            }
        }

        public string Path
        {
            get
            {
                System.Uri u;
                return System.Uri.TryCreate(text, UriKind.Absolute, out u) ? System.Uri.UnescapeDataString(u.AbsolutePath) : text;
            }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(bool connected)
        {
            IsConnected = connected;
        }

        public bool IsConnected { get; private set; }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        /// <summary>Whether the device is online: a host may set it; unset, any network interface that is up other than loopback counts.</summary>
        public static bool? Connected { get; set; }

        /// <summary>The active network, or null when the device is offline.</summary>
        public NetworkInfo ActiveNetworkInfo
        {
            get
            {
                var connected = Connected ?? NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                    n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                return connected ? new NetworkInfo(true) : null;
            }
        }
    }
}
