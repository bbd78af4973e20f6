// Stands in for Android.Content, Android.Content.PM and Android.Content.Res (Mono.Android): contexts, intents,
// receivers, shared preferences kept in files, the package manager, resources and the assets folder.
// What Android itself would do with an intent (start an activity or a service, deliver a broadcast to a
// manifest receiver, bind a service) is handed to Context.Host; with no host the request is recorded.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.OS;

namespace Android.Content
{
    /// <summary>Plays Android's part for the requests that contexts make of the system.</summary>
    public interface IContextHost
    {
        void StartActivity(Context sender, Intent intent, int requestCode);
        ComponentName StartService(Context sender, Intent intent);
        bool StopService(Context sender, Intent intent);
        bool BindService(Context sender, Intent intent, IServiceConnection connection, Bind flags);
        void SendBroadcast(Context sender, Intent intent);
    }

    /// <summary>A request to the system that no host took.</summary>
    public sealed class HostRequest
    {
        public HostRequest(string kind, Context sender, Intent intent)
        {
            Kind = kind;
            Sender = sender;
            Intent = intent;
        }

        /// <summary>StartActivity, StartService, StopService, BindService or SendBroadcast.</summary>
        public string Kind { get; private set; }
        public Context Sender { get; private set; }
        public Intent Intent { get; private set; }
    }

    public enum FileCreationMode
    {
        Private = 0,
        Append = 32768
    }

    [Flags]
    public enum Bind
    {
        AutoCreate = 1
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string AudioService = "audio";
        public const string ConnectivityService = "connectivity";
        public const string JobSchedulerService = "jobscheduler";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string WindowService = "window";
        public const string ActivityService = "activity";
        public const string BatteryService = "batterymanager";
        public const string LocationService = "location";
        public const string TelephonyService = "phone";

        static readonly Android.Content.Res.AssetManager SharedAssets = new Android.Content.Res.AssetManager();
        static readonly Android.Content.Res.Resources SharedResources = new Android.Content.Res.Resources();
        static readonly Android.Content.PM.PackageManager SharedPackageManager = new Android.Content.PM.PackageManager();
        static readonly ConcurrentDictionary<string, Java.Lang.Object> services = new ConcurrentDictionary<string, Java.Lang.Object>();
        static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        static readonly Dictionary<string, SharedPreferences> preferences = new Dictionary<string, SharedPreferences>();
        static string dataDirectory;
        static string packageName;

        /// <summary>Plays Android for StartActivity, StartService, StopService, BindService and SendBroadcast.</summary>
        public static IContextHost Host { get; set; }

        /// <summary>The requests made while no host was set, oldest first.</summary>
        public static ConcurrentQueue<HostRequest> Unhandled { get; } = new ConcurrentQueue<HostRequest>();

        /// <summary>
        /// The app's data folder (files, caches, shared preferences); settable, by default the one that
        /// MVX_DATA_FOLDER names, else "data" beside the program.
        /// </summary>
        public static string DataDirectory
        {
            get
            {
                var configured = Environment.GetEnvironmentVariable("MVX_DATA_FOLDER");
                return dataDirectory ?? (string.IsNullOrEmpty(configured) ? Path.Combine(AppContext.BaseDirectory, "data") : configured);
            }
            set
            {
                dataDirectory = value;
                lock (preferences)
                {
                    preferences.Clear();
                }
            }
        }

        /// <summary>The app's package name; settable, by default the entry assembly's name.</summary>
        public static string PackageNameOfApp
        {
            get
            {
                var entry = Assembly.GetEntryAssembly();
                return packageName ?? (entry != null ? entry.GetName().Name : "app");
            }
            set { packageName = value; }
        }

        public virtual Context ApplicationContext { get { return Application.Context; } }
        public virtual Android.Content.Res.AssetManager Assets { get { return SharedAssets; } }
        public virtual Android.Content.Res.Resources Resources { get { return SharedResources; } }
        public virtual Android.Content.PM.PackageManager PackageManager { get { return SharedPackageManager; } }
        public virtual string PackageName { get { return PackageNameOfApp; } }
        public virtual Looper MainLooper { get { return Looper.MainLooper; } }
        public virtual ContentResolver ContentResolver { get { return ContentResolver.Device; } }

        public virtual Java.IO.File FilesDir { get { return AppFolder("files"); } }
        public virtual Java.IO.File CacheDir { get { return AppFolder("cache"); } }
        public virtual Java.IO.File ExternalCacheDir { get { return AppFolder("external-cache"); } }

        static Java.IO.File AppFolder(string name)
        {
            var path = Path.Combine(DataDirectory, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public virtual Stream OpenFileInput(string name)
        {
            return File.OpenRead(Path.Combine(FilesDir.Path, name));
        }

        public virtual bool DeleteFile(string name)
        {
            var path = Path.Combine(FilesDir.Path, name);
            if (!File.Exists(path))
            {
                return false;
            }
            File.Delete(path);
            return true;
        }

        /// <summary>One system service object per name, shared by every context as on a device.</summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return services.GetOrAdd(name, CreateService);
        }

        Java.Lang.Object CreateService(string name)
        {
            switch (name)
            {
                case AlarmService: return new AlarmManager();
                case AudioService: return new Android.Media.AudioManager();
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case JobSchedulerService: return new Android.App.Job.JobScheduler();
                // The inflater is built with whichever context asks first and then shared, whereas
                // Android gives each activity an inflater bound to that activity.
                case LayoutInflaterService: return new Android.Views.LayoutInflater(this);
                case NotificationService: return new NotificationManager();
                case ActivityService: return new ActivityManager();
                case BatteryService: return new Android.OS.BatteryManager();
                case LocationService: return new Android.Locations.LocationManager();
                case TelephonyService: return new Android.Telephony.TelephonyManager();
                case WindowService: return new Android.Views.WindowManager();
                default: return null;
            }
        }

        /// <summary>Every permission the app asks for is held on this device.</summary>
        public virtual Android.Content.PM.Permission CheckSelfPermission(string permission)
        {
            return Android.Content.PM.Permission.Granted;
        }

        /// <summary>
        /// The mode is ignored here, and every name maps to a JSON file under the data folder,
        /// unlike Android, which keeps an XML file and rejects some modes.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            lock (preferences)
            {
                SharedPreferences prefs;
                if (!preferences.TryGetValue(name, out prefs))
                {
                    prefs = new SharedPreferences(Path.Combine(DataDirectory, "shared_prefs", name + ".json"));
                    preferences[name] = prefs;
                }
                return prefs;
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            var host = Host;
            if (host != null)
            {
                host.StartActivity(this, intent, -1);
            }
            else
            {
                Unhandled.Enqueue(new HostRequest("StartActivity", this, intent));
            }
        }

        public virtual ComponentName StartService(Intent service)
        {
            var host = Host;
            if (host != null)
            {
                return host.StartService(this, service);
            }
            Unhandled.Enqueue(new HostRequest("StartService", this, service));
            return service.Component;
        }

        public virtual bool StopService(Intent name)
        {
            var host = Host;
            if (host != null)
            {
                return host.StopService(this, name);
            }
            Unhandled.Enqueue(new HostRequest("StopService", this, name));
            return false;
        }

        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags)
        {
            var host = Host;
            if (host != null)
            {
                return host.BindService(this, service, conn, flags);
            }
            Unhandled.Enqueue(new HostRequest("BindService", this, service));
            return false;
        }

        /// <summary>Delivers to the receivers registered here whose filter matches, then hands the intent to the host.</summary>
        public virtual void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> matching;
            lock (receivers)
            {
                matching = receivers.Where(r => r.Value.Matches(intent)).Select(r => r.Key).Distinct().ToList();
            }
            foreach (var receiver in matching)
            {
                receiver.OnReceive(this, intent);
            }
            var host = Host;
            if (host != null)
            {
                host.SendBroadcast(this, intent);
            }
            else if (matching.Count == 0)
            {
                Unhandled.Enqueue(new HostRequest("SendBroadcast", this, intent));
            }
        }

        /// <summary>
        /// Always returns null here, unlike Android, which returns the last sticky broadcast that
        /// matches the filter, if there is one.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
            {
                receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                if (receivers.RemoveAll(r => r.Key == receiver) == 0)
                {
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
                }
            }
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        /// <summary>
        /// The handle and ownership arguments are ignored, and this wrapper wraps no base context,
        /// whereas Android's ContextWrapper forwards every call to the base context it is given.
        /// </summary>
        public ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public ComponentName(Context pkg, Java.Lang.Class cls) : this(pkg, cls.Type)
        {
        }

        public ComponentName(Context pkg, Type cls) : this(pkg != null ? pkg.PackageName : Context.PackageNameOfApp, cls.FullName)
        {
            Type = cls;
        }

        public string PackageName { get; private set; }
        public string ClassName { get; private set; }

        /// <summary>The .NET class named, for a host to create.</summary>
        public Type Type { get; private set; }
    }

    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        SingleTop = 0x20000000
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string ActionNewOutgoingCall = "android.intent.action.NEW_OUTGOING_CALL";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionDial = "android.intent.action.DIAL";

        Bundle extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext, type);
        }

        public Intent(Intent o)
        {
            Action = o.Action;
            Data = o.Data;
            Component = o.Component;
            Flags = o.Flags;
            if (o.extras != null)
            {
                extras = new Bundle(o.extras);
            }
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ComponentName Component { get; set; }
        public ActivityFlags Flags { get; set; }
        public ICollection<string> Categories { get; } = new List<string>();

        /// <summary>A copy of the extras, or null when none were put.</summary>
        public Bundle Extras { get { return extras == null ? null : new Bundle(extras); } }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }

        Intent Put(string name, object value)
        {
            if (extras == null)
            {
                extras = new Bundle();
            }
            extras.Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, string value) { return Put(name, value); }
        public Intent PutExtra(string name, int value) { return Put(name, value); }
        public Intent PutExtra(string name, long value) { return Put(name, value); }
        public Intent PutExtra(string name, bool value) { return Put(name, value); }
        public Intent PutExtra(string name, IParcelable value) { return Put(name, value); }
        public Intent PutExtras(Bundle bundle)
        {
            foreach (var key in bundle.KeySet())
            {
                Put(key, bundle.Get(key));
            }
            return this;
        }

        public string GetStringExtra(string name) { return extras == null ? null : extras.GetString(name); }
        public int GetIntExtra(string name, int defaultValue) { return extras == null ? defaultValue : extras.GetInt(name, defaultValue); }
        public bool GetBooleanExtra(string name, bool defaultValue) { return extras == null ? defaultValue : extras.GetBoolean(name, defaultValue); }

        /// <summary>The activity a host would start for it: the named component, or none when the host says so.</summary>
        public ComponentName ResolveActivity(Android.Content.PM.PackageManager pm)
        {
            return Component ?? pm.ResolveActivity(this);
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();
        readonly List<string> categories = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            actions.Add(action);
        }

        public void AddAction(string action) { actions.Add(action); }
        public void AddCategory(string category) { categories.Add(category); }

        /// <summary>Android's rule: the action is one of the filter's and each of the intent's categories is in it.</summary>
        public bool Matches(Intent intent)
        {
            return intent.Action != null && actions.Contains(intent.Action)
                && intent.Categories.All(categories.Contains);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
    }

    public interface IServiceConnection : Android.Runtime.IJavaObject
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Dismiss();
        void Cancel();
    }

    public interface IDialogInterfaceOnClickListener : Android.Runtime.IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public interface IDialogInterfaceOnMultiChoiceClickListener : Android.Runtime.IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which, bool isChecked);
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; private set; }
    }

    public class DialogMultiChoiceClickEventArgs : EventArgs
    {
        public DialogMultiChoiceClickEventArgs(int which, bool isChecked)
        {
            Which = which;
            IsChecked = isChecked;
        }

        public int Which { get; private set; }
        public bool IsChecked { get; private set; }
    }

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        float GetFloat(string key, float defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    /// <summary>Preferences kept in memory and written to a JSON file under the app's data folder on each commit.</summary>
    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        readonly string path;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public SharedPreferences(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                foreach (var entry in System.Text.Json.JsonDocument.Parse(File.ReadAllText(path)).RootElement.EnumerateObject())
                {
                    var type = entry.Value.GetProperty("t").GetString();
                    var v = entry.Value.GetProperty("v");
                    values[entry.Name] =
                        type == "s" ? (object)v.GetString() :
                        type == "i" ? (object)v.GetInt32() :
                        type == "l" ? (object)v.GetInt64() :
                        type == "f" ? (object)v.GetSingle() :
                        (object)v.GetBoolean();
                }
            }
        }

        public IDictionary<string, object> All
        {
            get { lock (values) { return new Dictionary<string, object>(values); } }
        }

        public bool Contains(string key) { lock (values) { return values.ContainsKey(key); } }

        T Get<T>(string key, T defValue)
        {
            lock (values)
            {
                object value;
                if (!values.TryGetValue(key, out value))
                {
                    return defValue;
                }
                if (!(value is T))
                {
                    // A stored value of another type throws InvalidCastException here, where
                    // Android throws a Java ClassCastException.
                    throw new InvalidCastException(key + " holds a " + value.GetType().Name);
                }
                return (T)value;
            }
        }

        public string GetString(string key, string defValue) { return Get(key, defValue); }
        public int GetInt(string key, int defValue) { return Get(key, defValue); }
        public long GetLong(string key, long defValue) { return Get(key, defValue); }
        public float GetFloat(string key, float defValue) { return Get(key, defValue); }
        public bool GetBoolean(string key, bool defValue) { return Get(key, defValue); }

        public ISharedPreferencesEditor Edit() { return new Editor(this); }

        bool Apply(Dictionary<string, object> changes, bool clear)
        {
            lock (values)
            {
                if (clear)
                {
                    values.Clear();
                }
                foreach (var change in changes)
                {
                    if (change.Value == null)
                    {
                        values.Remove(change.Key);
                    }
                    else
                    {
                        values[change.Key] = change.Value;
                    }
                }
                var data = values.ToDictionary(v => v.Key, v => (object)new Dictionary<string, object>
                {
                    { "t", v.Value is string ? "s" : v.Value is int ? "i" : v.Value is long ? "l" : v.Value is float ? "f" : "b" },
                    { "v", v.Value }
                });
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var temp = path + "~";
                // The write is synchronous under the lock, so a failing disk throws from Commit
                // and from Apply here, unlike Android, where Commit returns false and Apply writes
                // in the background.
                File.WriteAllText(temp, System.Text.Json.JsonSerializer.Serialize(data));
                File.Move(temp, path, true);
                return true;
            }
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences owner;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            bool clear;

            public Editor(SharedPreferences owner)
            {
                this.owner = owner;
            }

            ISharedPreferencesEditor Put(string key, object value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutString(string key, string value) { return Put(key, value); }
            public ISharedPreferencesEditor PutInt(string key, int value) { return Put(key, value); }
            public ISharedPreferencesEditor PutLong(string key, long value) { return Put(key, value); }
            public ISharedPreferencesEditor PutFloat(string key, float value) { return Put(key, value); }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) { return Put(key, value); }
            public ISharedPreferencesEditor Remove(string key) { return Put(key, null); }
            public ISharedPreferencesEditor Clear() { clear = true; return this; }
            public bool Commit() { return owner.Apply(changes, clear); }
            public void Apply() { owner.Apply(changes, clear); }
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    /// <summary>The device's packages: the app itself (its version from its manifest), and whatever a host installs.</summary>
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>Packages installed on the device beside the app.</summary>
        public static ConcurrentDictionary<string, PackageInfo> InstalledPackages { get; } = new ConcurrentDictionary<string, PackageInfo>();

        /// <summary>Answers which activity would take an implicit intent; a host sets it, otherwise none does.</summary>
        public static Func<Intent, ComponentName> ActivityResolver { get; set; }

        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName == Context.PackageNameOfApp)
            {
                // The app's version is in its manifest, which its project embeds as "AndroidManifest.xml".
                var app = Application.Context;
                var manifest = app == null ? null : app.GetType().Assembly.GetManifestResourceStream("AndroidManifest.xml");
                if (manifest != null)
                {
                    using (manifest)
                    {
                        var root = System.Xml.Linq.XElement.Load(manifest);
                        System.Xml.Linq.XNamespace android = "http://schemas.android.com/apk/res/android";
                        return new PackageInfo
                        {
                            PackageName = packageName,
                            VersionName = (string)root.Attribute(android + "versionName"),
                            VersionCode = (int?)root.Attribute(android + "versionCode") ?? 0
                        };
                    }
                }
                var entry = Assembly.GetEntryAssembly();
                return new PackageInfo
                {
                    PackageName = packageName,
                    VersionName = entry != null ? entry.GetName().Version.ToString() : null
                };
            }
            PackageInfo info;
            if (!InstalledPackages.TryGetValue(packageName, out info))
            {
                throw new NameNotFoundException(packageName);
            }
            return info;
        }

        internal ComponentName ResolveActivity(Intent intent)
        {
            var resolver = ActivityResolver;
            return resolver == null ? null : resolver(intent);
        }

        public class NameNotFoundException : Android.Util.AndroidException
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
    }

    public class Resources : Java.Lang.Object
    {
        readonly Dictionary<string, int> identifiers = new Dictionary<string, int>();

        /// <summary>The device's screen metrics.</summary>
        public Android.Util.DisplayMetrics DisplayMetrics { get { return Android.Util.DisplayMetrics.Device; } }

        /// <summary>There are no string resource files: a string resource's text is the name it has in its Resource class.</summary>
        public string GetString(int id)
        {
            lock (identifiers)
            {
                string name;
                if (names.TryGetValue(id, out name))
                {
                    return name;
                }
                foreach (var nested in ResourceClasses("String"))
                {
                    foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        if (field.FieldType == typeof(int) && (int)field.GetValue(null) == id)
                        {
                            names[id] = field.Name;
                            return field.Name;
                        }
                    }
                }
                throw new Android.Content.Res.Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
            }
        }

        readonly Dictionary<int, string> names = new Dictionary<int, string>();

        static IEnumerable<Type> ResourceClasses(string typeName)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var nested in types.Where(t => t.IsNested && t.Name == typeName && t.DeclaringType.Name == "Resource"))
                {
                    yield return nested;
                }
            }
        }

        public class NotFoundException : Android.Util.AndroidException
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Finds the id of a named resource through the app's generated Resource class
        /// (<c>&lt;namespace&gt;.Resource.&lt;Type&gt;.&lt;name&gt;</c>, type written with a capital); 0 when there is none.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var key = defType + "/" + name;
            lock (identifiers)
            {
                int id;
                if (identifiers.TryGetValue(key, out id))
                {
                    return id;
                }
                var typeName = char.ToUpperInvariant(defType[0]) + defType.Substring(1);
                foreach (var nested in ResourceClasses(typeName))
                {
                    var field = nested.GetField(name, BindingFlags.Public | BindingFlags.Static);
                    if (field != null && field.FieldType == typeof(int))
                    {
                        id = (int)field.GetValue(null);
                        identifiers[key] = id;
                        return id;
                    }
                }
                return 0;
            }
        }
    }

    public class AssetManager : Java.Lang.Object
    {
        /// <summary>The folder the assets are read from: the app's base directory's Assets/ unless set.</summary>
        public static string DefaultRootDirectory { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");

        string root;

        public string RootDirectory
        {
            get { return root ?? DefaultRootDirectory; }
            set { root = value; }
        }

        /// <summary>
        /// A missing asset throws the .NET file exception from File.OpenRead here, rather than the
        /// Java FileNotFoundException that Android's AssetManager raises.
        /// </summary>
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(RootDirectory, fileName.Replace('/', Path.DirectorySeparatorChar)));
        }

    }
}
