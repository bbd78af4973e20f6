// Stands in for Android.OS (Mono.Android): Build, Bundle, Handler and Looper (posted actions run on the main thread), binders, AsyncTask, SystemClock.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29
    }

    public static class Build
    {
        static string serial;

        /// <summary>
        /// The device's own serial: made once per app data folder (12 characters) and kept there, as
        /// the Android id is; a host may set it.
        /// </summary>
        public static string Serial
        {
            get
            {
                if (serial != null)
                {
                    return serial;
                }
                lock (typeof(Build))
                {
                    var path = System.IO.Path.Combine(Android.Content.Context.DataDirectory, "serial");
                    if (!System.IO.File.Exists(path))
                    {
                        System.IO.Directory.CreateDirectory(Android.Content.Context.DataDirectory);
                        System.IO.File.WriteAllText(path, Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant());
                    }
                    return System.IO.File.ReadAllText(path);
                }
            }
            // Android's Build.SERIAL cannot be changed, but here a host can set the serial; once
            // it is set, the file is no longer read.
            set { serial = value; }
        }

        /// <summary>The device model; a host may set it.</summary>
        public static string Model { get; set; } = "Android stand-in";

        public static class VERSION
        {
            /// <summary>The API level of the device played; a host or test sets it.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.P;

            /// <summary>The Android release of that API level, e.g. "9" for P.</summary>
            public static string Release
            {
                get
                {
                    switch (SdkInt)
                    {
                        case BuildVersionCodes.Lollipop: return "5.0";
                        case BuildVersionCodes.LollipopMr1: return "5.1";
                        case BuildVersionCodes.M: return "6.0";
                        case BuildVersionCodes.N: return "7.0";
                        case BuildVersionCodes.NMr1: return "7.1";
                        case BuildVersionCodes.O: return "8.0";
                        case BuildVersionCodes.OMr1: return "8.1";
                        case BuildVersionCodes.P: return "9";
                        default: return ((int)SdkInt - 19).ToString();
                    }
                }
            }
        }
    }

    public interface IParcelable : Android.Runtime.IJavaObject
    {
    }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public Bundle(Bundle other)
        {
            foreach (var pair in other.values)
            {
                values[pair.Key] = pair.Value;
            }
        }

        public ICollection<string> KeySet() { return values.Keys; }
        public bool ContainsKey(string key) { return values.ContainsKey(key); }
        public bool IsEmpty { get { return values.Count == 0; } }
        public void Remove(string key) { values.Remove(key); }

        public object Get(string key)
        {
            object value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        internal void Put(string key, object value) { values[key] = value; }

        public void PutString(string key, string value) { values[key] = value; }
        public void PutInt(string key, int value) { values[key] = value; }
        public void PutBoolean(string key, bool value) { values[key] = value; }
        public void PutLong(string key, long value) { values[key] = value; }

        public string GetString(string key) { return Get(key) as string; }

        public int GetInt(string key, int defaultValue = 0)
        {
            var value = Get(key);
            return value is int ? (int)value : defaultValue;
        }

        public bool GetBoolean(string key, bool defaultValue = false)
        {
            var value = Get(key);
            return value is bool ? (bool)value : defaultValue;
        }

        public long GetLong(string key, long defaultValue = 0)
        {
            var value = Get(key);
            // An int stored under the key is widened to a long here; Android's getLong returns the
            // default when the stored value is not a long.
            return value is long ? (long)value : value is int ? (int)value : defaultValue;
        }
    }

    public interface IBinder : Android.Runtime.IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    /// <summary>
    /// A thread's message loop. The main one is whoever plays Android's main thread: it sets the
    /// thread and how an action joins its queue (SetMainThread), and runs them in order. With none
    /// set, what is posted runs at once on the thread that posts it.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        static readonly Looper main = new Looper();
        Thread thread;
        Action<Action> enqueue;

        public static Looper MainLooper { get { return main; } }

        /// <summary>
        /// Every thread gets the main looper here; Android's MyLooper gives the calling thread's
        /// own looper, or null on a thread that has none.
        /// </summary>
        public static Looper MyLooper() { return main; }

        /// <summary>The calling thread becomes the main thread; enqueue adds an action to the end of its queue.</summary>
        public static void SetMainThread(Action<Action> enqueue)
        {
            main.thread = Thread.CurrentThread;
            main.enqueue = enqueue;
        }

        /// <summary>Whether the caller is on this looper's thread (always, while no thread is set).</summary>
        public bool IsCurrentThread { get { return thread == null || thread == Thread.CurrentThread; } }

        internal void Post(Action action)
        {
            var queue = enqueue;
            if (queue == null)
            {
                action();
            }
            else
            {
                queue(action);
            }
        }
    }

    public class Handler : Java.Lang.Object
    {
        readonly Dictionary<object, List<Timer>> delayed = new Dictionary<object, List<Timer>>();

        public Handler() : this(Looper.MyLooper())
        {
        }

        public Handler(Looper looper)
        {
            Looper = looper;
        }

        public Looper Looper { get; private set; }

        public bool Post(Action action)
        {
            Looper.Post(action);
            // This always returns true; Android's post returns false when the looper's queue is
            // exiting.
            return true;
        }

        public bool Post(Java.Lang.IRunnable r)
        {
            Looper.Post(r.Run);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            return Schedule(action, action, delayMillis);
        }

        public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis)
        {
            return Schedule(r, r.Run, delayMillis);
        }

        /// <summary>Drops the runnable's posts that have not run yet.</summary>
        public void RemoveCallbacks(Java.Lang.IRunnable r)
        {
            // Only PostDelayed posts are tracked in delayed, so a runnable handed to Post cannot
            // be dropped here; Android's RemoveCallbacks also removes such pending posts.
            lock (delayed)
            {
                List<Timer> timers;
                if (delayed.TryGetValue(r, out timers))
                {
                    foreach (var t in timers)
                    {
                        t.Dispose();
                    }
                    delayed.Remove(r);
                }
            }
        }

        bool Schedule(object key, Action action, long delayMillis)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (delayed)
                {
                    List<Timer> timers;
                    if (!delayed.TryGetValue(key, out timers) || !timers.Remove(timer))
                    {
                        return;
                    }
                    if (timers.Count == 0)
                    {
                        delayed.Remove(key);
                    }
                }
                timer.Dispose();
                Looper.Post(action);
            });
            lock (delayed)
            {
                List<Timer> timers;
                if (!delayed.TryGetValue(key, out timers))
                {
                    delayed[key] = timers = new List<Timer>();
                }
                timers.Add(timer);
            }
            timer.Change(Math.Max(0, delayMillis), Timeout.Infinite);
            return true;
        }
    }

    public static class SystemClock
    {
        /// <summary>Milliseconds since the machine started.</summary>
        public static long ElapsedRealtime()
        {
            return Environment.TickCount64;
        }
    }

    public abstract class AsyncTask : Java.Lang.Object
    {
        protected abstract Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params);

        protected virtual void OnPreExecute()
        {
        }

        protected virtual void OnPostExecute(Java.Lang.Object result)
        {
        }
    }

    public abstract class AsyncTask<TParams, TProgress, TResult> : AsyncTask
    {
        protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] native_parms)
        {
            var typed = new TParams[native_parms == null ? 0 : native_parms.Length];
            for (var i = 0; i < typed.Length; i++)
            {
                typed[i] = (TParams)(object)native_parms[i];
            }
            return RunInBackground(typed) as Java.Lang.Object;
        }

        protected abstract TResult RunInBackground(params TParams[] @params);

        protected virtual void OnPostExecute(TResult result)
        {
        }
    }
}

namespace Android.OS.Storage
{
    /// <summary>Only imported by the app; the namespace needs a type to exist.</summary>
    public class StorageManager : Java.Lang.Object
    {
    }
}
