// Stands in for Android.Net (Mono.Android): Uri.
using System;

namespace Android.Net
{
    public class Uri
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
                return System.Uri.TryCreate(text, UriKind.Absolute, out u) ? u.AbsolutePath : text;
            }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
