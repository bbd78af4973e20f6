// Stands in for Android.Util (Mono.Android): the Android log, written to the console.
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
}
