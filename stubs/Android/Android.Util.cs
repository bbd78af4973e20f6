// Stands in for Android.Util (Mono.Android): the Android log written to the console, display metrics, attribute sets.
using System;

namespace Android.Util
{
    public enum LogPriority
    {
        Verbose = 2,
        Debug = 3,
        Info = 4,
        Warn = 5,
        Error = 6,
        Assert = 7
    }

    public static class Log
    {
        static readonly object Gate = new object();

        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            // Each line is the priority's first letter, the tag and the message, as W/Main:
            // started for Warn; the count returned is that line's length in characters, where
            // Android returns the bytes written to its log.
            var line = priority.ToString()[0] + "/" + tag + ": " + msg;
            lock (Gate)
            {
                Console.WriteLine(line);
            }
            return line.Length;
        }

        public static int Verbose(string tag, string msg) { return WriteLine(LogPriority.Verbose, tag, msg); }
        public static int Verbose(string tag, string format, params object[] args) { return Verbose(tag, string.Format(format, args)); }
        public static int Debug(string tag, string msg) { return WriteLine(LogPriority.Debug, tag, msg); }
        public static int Debug(string tag, string format, params object[] args) { return Debug(tag, string.Format(format, args)); }
        public static int Info(string tag, string msg) { return WriteLine(LogPriority.Info, tag, msg); }
        public static int Info(string tag, string format, params object[] args) { return Info(tag, string.Format(format, args)); }
        public static int Warn(string tag, string msg) { return WriteLine(LogPriority.Warn, tag, msg); }
        public static int Warn(string tag, string format, params object[] args) { return Warn(tag, string.Format(format, args)); }
        public static int Error(string tag, string msg) { return WriteLine(LogPriority.Error, tag, msg); }
        public static int Error(string tag, string format, params object[] args) { return Error(tag, string.Format(format, args)); }
        public static int Wtf(string tag, string msg) { return WriteLine(LogPriority.Assert, tag, msg); }
    }

    public enum DisplayMetricsDensity
    {
        Default = 160,
        Xxhigh = 480
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>The screen of the device played (1080 x 1920 at 480 dpi unless a host sets another).</summary>
        public static DisplayMetrics Device { get; set; } = new DisplayMetrics
        {
            WidthPixels = 1080,
            HeightPixels = 1920,
            Density = 3f,
            ScaledDensity = 3f,
            Xdpi = 480f,
            Ydpi = 480f,
            DensityDpi = DisplayMetricsDensity.Xxhigh
        };

        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public float ScaledDensity { get; set; }
        public float Xdpi { get; set; }
        public float Ydpi { get; set; }
        public DisplayMetricsDensity DensityDpi { get; set; }

        public void SetTo(DisplayMetrics o)
        {
            WidthPixels = o.WidthPixels;
            HeightPixels = o.HeightPixels;
            Density = o.Density;
            ScaledDensity = o.ScaledDensity;
            Xdpi = o.Xdpi;
            Ydpi = o.Ydpi;
            DensityDpi = o.DensityDpi;
        }
    }

    public interface IAttributeSet : Android.Runtime.IJavaObject
    {
    }

    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException() { }
        public AndroidException(string message) : base(message) { }
    }
}
