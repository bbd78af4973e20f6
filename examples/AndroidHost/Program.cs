// Plays Android's part for the Ixnovik app (Ixnovik.Android) on a machine without Android, and no more: it creates
// IxnovikApplication and calls OnCreate, starts the launcher activity, and then, as Android would,
// creates each activity, service, broadcast receiver and scheduled job that the app starts from its
// intents and runs their lifecycle on one main thread, printing a line for each activity, fragment and
// service with its view model. Standing in for the touch screen and its bindings, it reads lines from
// its input and applies them to the screen (its view models, dialogs, views and menus):
//   set <Path> <value>     run <Command> [argument]     show     back     quit
//   press <button>     pick <n>     date <yyyy-mm-dd>     time <hh:mm>
//   views     tap <view> [row]     type <view> <text>     menu <item>     search <text>     tap marker <n>
// and, for the device: location <lat> <lng>     job <name>     phone <state>     open <n>     front
// The device's locale is the machine's (LC_ALL or LANG) when that names one, else en-US; the app runs in it.
// Usage: dotnet run --project examples/AndroidHost -- <data folder>
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Ixnovik.Android;

namespace Ixnovik.AndroidHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Ixnovik.AndroidHost <data folder>");
                return 2;
            }
            // The app's data folder (database, settings, files) is kept between runs.
            var dataFolder = Path.GetFullPath(args[0]);
            Directory.CreateDirectory(dataFolder);
            Environment.SetEnvironmentVariable(Cirrious.MvvmCross.Plugins.File.MvxFileStore.RootFolderVariable, dataFolder);
            Context.DataDirectory = dataFolder;

            // The device's locale, which Java's Locale.Default reports and .NET formats with: the machine's
            // (LC_ALL or LANG) when that names one, else a phone's en-US; never the invariant culture.
            var locale = CultureInfo.CurrentCulture.Name == "" ? new CultureInfo("en-US") : CultureInfo.CurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = locale;
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = locale;

            var host = new Host();
            Context.Host = host;
            host.Run(Console.In);
            return 0;
        }
    }

    /// <summary>
    /// Android's part: the activity stack, the running services and the scheduled jobs, all driven
    /// from one main thread that takes the requests the app makes and the lines typed in turn.
    /// </summary>
    sealed partial class Host : IActivityHost
    {
        /// <summary>How long the app must have made no request before the next input line is taken.</summary>
        const int SettleMillis = 300;

        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly List<Activity> stack = new List<Activity>();
        readonly ConcurrentDictionary<Type, Service> services = new ConcurrentDictionary<Type, Service>();
        readonly ConcurrentDictionary<Type, bool> bound = new ConcurrentDictionary<Type, bool>();
        readonly Dictionary<int, long> jobsDue = new Dictionary<int, long>();
        readonly HashSet<object> printed = new HashSet<object>(ReferenceEqualityComparer.Instance);
        readonly Stopwatch clock = Stopwatch.StartNew();
        Application application;
        int startId;

        Activity Top { get { return stack.Count == 0 ? null : stack[stack.Count - 1]; } }

        public void Run(TextReader input)
        {
            StartDevice();
            application = new IxnovikApplication();
            application.OnCreate();

            Launch();

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            var quiet = Stopwatch.StartNew();
            var jobClock = Stopwatch.StartNew();
            while (true)
            {
                Action action;
                if (work.TryTake(out action, 50))
                {
                    Guard(action);
                    quiet.Restart();
                    continue;
                }
                if (jobClock.ElapsedMilliseconds >= 1000)
                {
                    jobClock.Restart();
                    Guard(RunDueJobs);
                    Guard(GiveFixes);
                }
                if (quiet.ElapsedMilliseconds < SettleMillis)
                    continue;
                string line;
                if (lines.TryTake(out line))
                {
                    if (line.Trim() == "quit")
                        break;
                    Guard(() => Apply(line));
                    quiet.Restart();
                }
                else if (lines.IsCompleted)
                    break;
            }
            // The user leaves the app, and the system ends its process.
            var top = Top;
            if (top != null && top.IsResumed)
                Guard(top.PerformPause);
            if (top != null && top.IsStarted)
                Guard(top.PerformStop);
            Console.Out.Flush();
            Environment.Exit(0);
        }

        void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("AndroidHost: " + e);
            }
            PrintNewFragments();
        }

        static void Print(string line)
        {
            Console.WriteLine(line);
        }

        /// <summary>The launcher icon tapped: the app's launcher activity starts in a new task.</summary>
        void Launch()
        {
            var launcher = typeof(IxnovikApplication).Assembly.GetTypes()
                .First(t => Attribute<ActivityAttribute>(t) != null && Attribute<ActivityAttribute>(t).MainLauncher);
            application.StartActivity(new Intent(application, launcher).SetAction("android.intent.action.MAIN")
                .AddCategory("android.intent.category.LAUNCHER").AddFlags(ActivityFlags.NewTask));
        }

        static T Attribute<T>(Type type) where T : System.Attribute
        {
            return type.GetCustomAttribute<T>(false);
        }

        /// <summary>The class an intent names: by its type, its full name, or a service's manifest name.</summary>
        static Type ClassOf(Intent intent)
        {
            var component = intent.Component;
            if (component == null)
                return null;
            if (component.Type != null)
                return component.Type;
            return TypesOf(AppDomain.CurrentDomain.GetAssemblies())
                .FirstOrDefault(t => t.FullName == component.ClassName
                    || (Attribute<ServiceAttribute>(t) != null && Attribute<ServiceAttribute>(t).Name == component.ClassName));
        }

        /// <summary>The types of the assemblies, those that load.</summary>
        static IEnumerable<Type> TypesOf(IEnumerable<Assembly> assemblies)
        {
            return assemblies
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } });
        }

        // ---- Activities ----

        public void StartActivity(Context sender, Intent intent, int requestCode)
        {
            var type = ClassOf(intent);
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                // An implicit intent (a web page, the camera): no activity of this device takes it.
                Print("intent " + intent.Action + " " + intent.Data + ": no activity takes it");
                return;
            }
            work.Add(() => Launch(type, intent));
        }

        void Launch(Type type, Intent intent)
        {
            var attribute = Attribute<ActivityAttribute>(type);
            var mode = attribute == null ? LaunchMode.Multiple : attribute.LaunchMode;
            var top = Top;

            // SingleTop (or SingleTask) already on top: it gets the new intent.
            if (top != null && top.GetType() == type && !top.IsFinishing
                && (mode == LaunchMode.SingleTop || mode == LaunchMode.SingleTask || (intent.Flags & ActivityFlags.SingleTop) != 0))
            {
                top.PerformPause();
                top.PerformNewIntent(intent);
                top.PerformResume();
                return;
            }

            // SingleTask (or ClearTop) with one in the stack: those above it are finished, it gets the intent.
            var existing = mode == LaunchMode.SingleTask || (intent.Flags & ActivityFlags.ClearTop) != 0
                ? stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing) : null;
            if (existing != null)
            {
                if (top.IsResumed)
                    top.PerformPause();
                foreach (var above in stack.Skip(stack.IndexOf(existing) + 1).Reverse().ToList())
                {
                    stack.Remove(above);
                    if (above.IsStarted)
                        above.PerformStop();
                    above.PerformDestroy();
                }
                existing.PerformNewIntent(intent);
                if (!existing.IsStarted)
                    existing.PerformRestart();
                existing.PerformResume();
                return;
            }

            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            if (top != null && top.IsResumed)
                top.PerformPause();
            stack.Add(activity);
            activity.PerformCreate(null);
            Print("activity " + type.Name + " " + ViewModelName(activity));
            if (activity.IsFinishing)
                return;
            activity.PerformStart();
            activity.PerformResume();
            if (top != null)
            {
                top.PerformStop();
                // Leaving an activity without history finishes it.
                var topAttribute = Attribute<ActivityAttribute>(top.GetType());
                if (((topAttribute != null && topAttribute.NoHistory) || (top.Intent != null && (top.Intent.Flags & ActivityFlags.NoHistory) != 0)) && !top.IsFinishing)
                    top.Finish();
            }
        }

        public void Finish(Activity activity)
        {
            work.Add(() => Remove(activity));
        }

        void Remove(Activity activity)
        {
            var index = stack.IndexOf(activity);
            if (index < 0)
                return;
            var wasTop = index == stack.Count - 1;
            if (activity.IsResumed)
                activity.PerformPause();
            stack.RemoveAt(index);
            var below = Top;
            if (wasTop && below != null)
            {
                if (!below.IsStarted)
                    below.PerformRestart();
                if (!below.IsResumed)
                    below.PerformResume();
            }
            // As on Android, an activity that starts meanwhile resumes before the finished one stops and goes.
            work.Add(() =>
            {
                if (activity.IsStarted)
                    activity.PerformStop();
                activity.PerformDestroy();
                if (stack.Count == 0)
                    Print("no activity");
            });
        }

        public bool MoveTaskToBack(Activity activity, bool nonRoot)
        {
            work.Add(() =>
            {
                var top = Top;
                if (top == null)
                    return;
                if (top.IsResumed)
                    top.PerformPause();
                if (top.IsStarted)
                    top.PerformStop();
                Print("task moved to the back");
            });
            return true;
        }

        // ---- Services, receivers and jobs ----

        Service EnsureService(Type type)
        {
            Service service;
            if (services.TryGetValue(type, out service))
                return service;
            service = (Service)Activator.CreateInstance(type);
            services[type] = service;
            service.OnCreate();
            Print("service " + type.Name);
            return service;
        }

        void StopRunningService(Type type)
        {
            Service service;
            if (services.TryRemove(type, out service))
                service.OnDestroy();
        }

        public ComponentName StartService(Context sender, Intent intent)
        {
            var type = ClassOf(intent);
            if (type == null || !typeof(Service).IsAssignableFrom(type))
                return null;
            work.Add(() => EnsureService(type).OnStartCommand(intent, 0, ++startId));
            return intent.Component;
        }

        public bool StopService(Context sender, Intent intent)
        {
            var type = ClassOf(intent);
            if (type == null || !services.ContainsKey(type))
                return false;
            // A service that the app has bound stays until it is unbound, as on Android.
            if (!bound.ContainsKey(type))
                work.Add(() => StopRunningService(type));
            return true;
        }

        public bool BindService(Context sender, Intent intent, IServiceConnection connection, Bind flags)
        {
            var type = ClassOf(intent);
            if (type == null || !typeof(Service).IsAssignableFrom(type))
                return false;
            work.Add(() =>
            {
                Service service;
                if (!services.TryGetValue(type, out service) && (flags & Bind.AutoCreate) != 0)
                    service = EnsureService(type);
                if (service != null)
                {
                    bound[type] = true;
                    connection.OnServiceConnected(intent.Component, service.OnBind(intent));
                }
            });
            return true;
        }

        /// <summary>
        /// Receivers registered at run time already had it from the context; an explicit broadcast goes to
        /// a new instance of its receiver, as to a manifest receiver.
        /// </summary>
        public void SendBroadcast(Context sender, Intent intent)
        {
            var type = ClassOf(intent);
            if (type == null || !typeof(BroadcastReceiver).IsAssignableFrom(type))
                return;
            work.Add(() => ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(application, intent));
        }

        /// <summary>Each scheduled job runs when its period has passed, in a job service created for it.</summary>
        void RunDueJobs()
        {
            var scheduler = (JobScheduler)application.GetSystemService(Context.JobSchedulerService);
            var now = clock.ElapsedMilliseconds;
            var pending = scheduler.AllPendingJobs;
            foreach (var job in pending)
            {
                if (!jobsDue.ContainsKey(job.Id))
                {
                    jobsDue[job.Id] = now + job.IntervalMillis;
                    Print("job " + job.Service.ClassName.Split('.').Last() + " every " + job.IntervalMillis / 60000 + " min");
                    continue;
                }
                if (jobsDue[job.Id] > now)
                    continue;
                jobsDue[job.Id] = job.IsPeriodic ? now + job.IntervalMillis : long.MaxValue;
                StartJob(job);
            }
            foreach (var id in jobsDue.Keys.Where(id => pending.All(j => j.Id != id)).ToList())
                jobsDue.Remove(id);
        }

        /// <summary>A job runs in a job service created for it, which it stops when it is done.</summary>
        void StartJob(JobInfo job)
        {
            var type = job.Service.Type ?? ClassOf(new Intent { Component = job.Service });
            var created = !services.ContainsKey(type);
            var service = (JobService)EnsureService(type);
            if (created)
                service.Finished += (s, e) => work.Add(() => StopRunningService(type));
            if (!service.OnStartJob(new JobParameters(job.Id)))
                StopRunningService(type);
        }

        // ---- The screen ----

        /// <summary>The view model a view shows: the value of its most derived ViewModel property.</summary>
        static object ViewModelOf(object view)
        {
            for (var type = view.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty("ViewModel", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                    return property.GetValue(view);
            }
            return null;
        }

        static string ViewModelName(object view)
        {
            var viewModel = ViewModelOf(view);
            return viewModel == null ? "-" : viewModel.GetType().Name;
        }

        void PrintNewFragments()
        {
            foreach (var activity in stack.ToList())
                foreach (var fragment in activity.FragmentManager.Fragments)
                    if (printed.Add(fragment))
                        Print("fragment " + fragment.GetType().Name + " " + ViewModelName(fragment));
        }

        /// <summary>The view models on the screen: the shown fragment's first, then the top activity's.</summary>
        List<object> ScreenViewModels()
        {
            var result = new List<object>();
            var top = Top;
            if (top == null)
                return result;
            var fragment = top.FragmentManager.Fragments.LastOrDefault(f => ViewModelOf(f) != null);
            if (fragment != null)
                result.Add(ViewModelOf(fragment));
            var own = ViewModelOf(top);
            if (own != null)
                result.Add(own);
            return result;
        }

        void Apply(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return;
            if (parts[0] == "tap" && parts.Length > 1 && parts[1] == "marker")
            {
                TapMarker(parts.Length > 2 ? parts[2] : null);
                return;
            }
            // What follows the command, spaces and all (a button's text, a search).
            var rest = line.Trim().Substring(parts[0].Length).Trim();
            switch (parts[0])
            {
                case "set":
                    if (parts.Length < 2) { Print("usage: set <Property> <value>"); return; }
                    Set(parts[1], parts.Length > 2 ? parts[2] : "");
                    return;
                case "run":
                    if (parts.Length < 2) { Print("usage: run <Command> [argument]"); return; }
                    RunCommand(parts[1], parts.Length > 2 ? parts[2] : null);
                    return;
                case "show":
                    Show();
                    return;
                case "back":
                    Back();
                    return;
                case "location": Locate(parts.Length > 1 ? parts[1] : null, parts.Length > 2 ? parts[2] : null); return;
                case "job": RunJob(parts.Length > 1 ? parts[1] : null); return;
                case "phone": Phone(parts.Length > 1 ? parts[1] : null); return;
                case "open": Open(parts.Length > 1 ? parts[1] : null); return;
                case "front": Front(); return;
                case "press":
                    Press(rest);
                    return;
                case "pick":
                    Pick(rest);
                    return;
                case "date":
                    PickDate(rest);
                    return;
                case "time":
                    PickTime(rest);
                    return;
                case "views":
                    PrintViews();
                    return;
                case "tap":
                    if (parts.Length < 2) { Print("usage: tap <view> [row]"); return; }
                    Tap(parts[1], parts.Length > 2 ? parts[2] : null);
                    return;
                case "type":
                    if (parts.Length < 2) { Print("usage: type <view> <text>"); return; }
                    TypeText(parts[1], parts.Length > 2 ? parts[2] : "");
                    return;
                case "menu":
                    if (parts.Length < 2) { Print("usage: menu <item>"); return; }
                    SelectMenuItem(parts[1]);
                    return;
                case "search":
                    Search(rest);
                    return;
                default:
                    Print("commands: set <Property> <value>, run <Command> [argument], show, back, press <button>, pick <n>, "
                        + "date <yyyy-mm-dd>, time <hh:mm>, views, tap <view> [row], type <view> <text>, menu <item>, search <text>, "
                        + "tap marker <n>, location <lat> <lng>, job <name>, phone <ringing|offhook|idle>, open <n>, front, quit");
                    return;
            }
        }

        /// <summary>The back key: it closes a dialog that is showing, else goes to the top activity.</summary>
        void Back()
        {
            var dialog = Dialog.Current;
            if (dialog != null && dialog.IsShowing)
            {
                dialog.Cancel();
                return;
            }
            var top = Top;
            if (top == null)
                Print("no activity");
            else
                top.OnBackPressed();
        }

        void Show()
        {
            var top = Top;
            if (top == null)
            {
                Print("no activity");
                return;
            }
            // The title the action bar shows: its own, else the activity's.
            var title = (top as global::Android.Support.V7.App.ActionBarActivity)?.SupportActionBar.Title ?? top.Title;
            Print("screen " + top.GetType().Name + " " + ViewModelName(top) + (title == null ? "" : " \"" + title + "\"") + (top.IsResumed ? "" : " (not shown)"));
            var fragment = top.FragmentManager.Fragments.LastOrDefault(f => ViewModelOf(f) != null);
            if (fragment != null)
                Print("fragment " + fragment.GetType().Name + " " + ViewModelName(fragment));
            foreach (var viewModel in ScreenViewModels())
            {
                Print(viewModel.GetType().Name + ":");
                // A property redeclared with `new` is listed once, as the most derived one.
                foreach (var property in viewModel.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.GetIndexParameters().Length == 0).Select(p => p.Name).Distinct()
                    .Select(n => PropertyOf(viewModel.GetType(), n)).Where(p => p != null && p.CanRead).OrderBy(p => p.Name))
                {
                    object value;
                    try
                    {
                        value = property.GetValue(viewModel);
                    }
                    catch (TargetInvocationException e)
                    {
                        Print("  " + property.Name + " = <" + e.InnerException.GetType().Name + ">");
                        continue;
                    }
                    if (value is ICommand)
                        Print("  " + property.Name + " (command)");
                    else if (value is IEnumerable && !(value is string))
                    {
                        var items = ((IEnumerable)value).Cast<object>().ToList();
                        Print("  " + property.Name + " = " + items.Count + " items");
                        for (var i = 0; i < items.Count; i++)
                            Print("    [" + i + "] " + Describe(items[i]));
                    }
                    else
                        Print("  " + property.Name + " = " + Describe(value));
                }
            }
            ShowMap();
            var dialog = ShownDialog();
            if (dialog == null)
                return;
            Print("dialog: " + string.Join(" - ", new[] { dialog.Title, dialog.Message }.Where(t => !string.IsNullOrEmpty(t))));
            var date = dialog as DatePickerDialog;
            if (date != null)
                Print("  date " + new DateTime(date.Year, date.Month + 1, date.DayOfMonth).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            var time = dialog as TimePickerDialog;
            if (time != null)
                Print("  time " + time.HourOfDay.ToString("00") + ":" + time.Minute.ToString("00"));
            foreach (DialogButtonType which in Enum.GetValues(typeof(DialogButtonType)))
            {
                var button = dialog.GetButton((int)which);
                if (button != null)
                    Print("  button " + which.ToString().ToLowerInvariant() + ": " + button.Text);
            }
            for (var i = 0; dialog.Items != null && i < dialog.Items.Length; i++)
            {
                var mark = dialog.CheckedItems != null ? (dialog.CheckedItems[i] ? "[x] " : "[ ] ") : "";
                Print("  row " + i + ": " + mark + dialog.Items[i]);
            }
        }

        // ---- Dialogs ----

        /// <summary>The dialog on top of the screen, if one is showing.</summary>
        static AlertDialog ShownDialog()
        {
            var dialog = Dialog.Current as AlertDialog;
            return dialog != null && dialog.IsShowing ? dialog : null;
        }

        /// <summary>A tap on a button of the dialog shown: by its text, or as positive, negative or neutral.</summary>
        void Press(string name)
        {
            var dialog = ShownDialog();
            if (dialog == null)
            {
                Print("no dialog");
                return;
            }
            foreach (DialogButtonType which in Enum.GetValues(typeof(DialogButtonType)))
            {
                var button = dialog.GetButton((int)which);
                if (button != null && (string.Equals(which.ToString(), name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(button.Text, name, StringComparison.CurrentCultureIgnoreCase)))
                {
                    button.PerformClick();
                    return;
                }
            }
            Print("no button " + name + " on the dialog");
        }

        /// <summary>A tap on row n of the dialog's list.</summary>
        void Pick(string text)
        {
            var dialog = ShownDialog();
            int row;
            if (dialog == null || dialog.Items == null)
                Print("no list dialog");
            else if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out row) || row >= dialog.Items.Length)
                Print("no row " + text + " in the dialog's list");
            else
                dialog.ClickItem(row);
        }

        /// <summary>The date picker shown, set to the date and closed by its OK.</summary>
        void PickDate(string text)
        {
            var dialog = ShownDialog() as DatePickerDialog;
            DateTime date;
            if (dialog == null)
                Print("no date picker");
            else if (!DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                Print("usage: date <yyyy-mm-dd>");
            else
                dialog.SetDate(date.Year, date.Month - 1, date.Day);
        }

        /// <summary>The time picker shown, set to the time and closed by its OK.</summary>
        void PickTime(string text)
        {
            var dialog = ShownDialog() as TimePickerDialog;
            DateTime time;
            if (dialog == null)
                Print("no time picker");
            else if (!DateTime.TryParseExact(text, "H:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                Print("usage: time <hh:mm>");
            else
                dialog.SetTime(time.Hour, time.Minute);
        }

        // ---- Views, menus and search boxes ----

        /// <summary>The names of the ids in the app's Resource.Id classes (its own and its libraries').</summary>
        static Dictionary<int, string> idNames;

        static Dictionary<int, string> IdNames()
        {
            if (idNames != null)
                return idNames;
            idNames = new Dictionary<int, string>();
            foreach (var type in TypesOf(new[] { typeof(IxnovikApplication).Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies()))
                .Where(t => t.Name == "Id" && t.DeclaringType != null && t.DeclaringType.Name == "Resource" && t.Namespace != "Android"))
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    idNames.TryAdd((int)field.GetValue(null), field.Name);
            return idNames;
        }

        /// <summary>The screen's views in order: the top activity's content, its fragments' views, the views looked up by id, then the dialog's.</summary>
        List<global::Android.Views.View> ScreenViews()
        {
            var result = new List<global::Android.Views.View>();
            var top = Top;
            if (top == null)
                return result;
            var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
            var dialog = ShownDialog();
            var roots = new[] { top.ContentView }.Concat(top.FragmentManager.Fragments.Select(f => f.View)).Concat(top.FoundViews)
                .Concat(new[] { dialog == null ? null : dialog.View });
            foreach (var root in roots.ToList())
                AddTree(root, result, seen);
            return result;
        }

        static void AddTree(global::Android.Views.View view, List<global::Android.Views.View> result, HashSet<object> seen)
        {
            if (view == null || !seen.Add(view))
                return;
            result.Add(view);
            var group = view as global::Android.Views.ViewGroup;
            for (var i = 0; group != null && i < group.ChildCount; i++)
                AddTree(group.GetChildAt(i), result, seen);
        }

        void PrintViews()
        {
            var views = ScreenViews();
            if (views.Count == 0)
                Print("no views");
            for (var i = 0; i < views.Count; i++)
            {
                var view = views[i];
                string name;
                var line = "[" + i + "] " + (IdNames().TryGetValue(view.Id, out name) ? name : "-") + " " + view.GetType().Name;
                var checkable = view.GetType().GetProperty("Checked") ?? view.GetType().GetProperty("IsChecked");
                if (checkable != null && checkable.PropertyType == typeof(bool))
                    line += (bool)checkable.GetValue(view) ? " checked" : " not checked";
                var text = view as global::Android.Widget.TextView;
                if (text != null)
                    line += " \"" + text.Text + "\"";
                var adapter = AdapterOf(view);
                if (adapter != null)
                    line += " " + adapter.Count + " rows";
                if (!view.Enabled)
                    line += " (disabled)";
                if (view.Visibility != global::Android.Views.ViewStates.Visible)
                    line += " (" + view.Visibility.ToString().ToLowerInvariant() + ")";
                Print(line);
            }
        }

        /// <summary>The rows of a list view (its adapter), or null for another view.</summary>
        static global::Android.Widget.IAdapter AdapterOf(global::Android.Views.View view)
        {
            return view is global::Android.Widget.AdapterView
                ? view.GetType().GetProperty("Adapter").GetValue(view) as global::Android.Widget.IAdapter : null;
        }

        /// <summary>A view of the screen by its number in `views` or its id's name.</summary>
        global::Android.Views.View ViewNamed(string name)
        {
            var views = ScreenViews();
            int number;
            var view = int.TryParse(name, NumberStyles.None, CultureInfo.InvariantCulture, out number)
                ? (number < views.Count ? views[number] : null)
                : views.FirstOrDefault(v => { string n; return IdNames().TryGetValue(v.Id, out n) && n == name; });
            if (view == null)
                Print("no view " + name + " on the screen");
            return view;
        }

        /// <summary>A tap on a view, or on a row of a list view (a pick in a spinner).</summary>
        void Tap(string name, string rowText)
        {
            var view = ViewNamed(name);
            if (view == null)
                return;
            if (rowText == null)
            {
                if (!view.PerformClick() && !(view is global::Android.Widget.CompoundButton))
                    Print(name + " takes no tap");
                return;
            }
            var list = view as global::Android.Widget.AdapterView;
            var adapter = AdapterOf(view);
            int row;
            if (adapter == null)
                Print(name + " has no rows");
            else if (!int.TryParse(rowText, NumberStyles.None, CultureInfo.InvariantCulture, out row) || row >= adapter.Count)
                Print("no row " + rowText + " in " + name);
            else if (list is global::Android.Widget.AbsSpinner)
                list.SetSelection(row);
            else
                list.PerformItemClick(adapter.GetView(row, null, list), row, adapter.GetItemId(row));
        }

        /// <summary>Text typed into an edit view: its text-changed handlers run.</summary>
        void TypeText(string name, string text)
        {
            var view = ViewNamed(name);
            if (view == null)
                return;
            var edit = view as global::Android.Widget.TextView;
            if (edit == null)
                Print(name + " takes no text");
            else
                edit.Text = text;
        }

        Activity menuActivity;
        global::Android.Views.IMenuItem menuItem;

        /// <summary>A tap on the action-bar item of that id's name or number (or home), the menu built first as Android builds it.</summary>
        void SelectMenuItem(string name)
        {
            var top = Top;
            if (top == null)
            {
                Print("no activity");
                return;
            }
            int id;
            if (name == "home")
                id = global::Android.Resource.Id.Home;
            else if (!int.TryParse(name, NumberStyles.None, CultureInfo.InvariantCulture, out id))
            {
                var named = IdNames().Where(p => p.Value == name).ToList();
                if (named.Count == 0)
                {
                    Print("no id " + name);
                    return;
                }
                id = named[0].Key;
            }
            if (top.OptionsMenu == null)
                top.InvalidateOptionsMenu();
            else if (id != global::Android.Resource.Id.Home)
                // The menus show no item as an action, so an item is tapped in the overflow, and opening it prepares the menu.
                top.OnPrepareOptionsMenu(top.OptionsMenu);
            if (top.OptionsMenu == null && id != global::Android.Resource.Id.Home)
            {
                Print("no menu on this screen");
                return;
            }
            var item = id == global::Android.Resource.Id.Home ? new global::Android.Views.MenuItem(id) : top.OptionsMenu.FindItem(id);
            if (item == null)
            {
                Print("no menu item " + name + " on the screen");
                return;
            }
            if (!item.IsVisible)
            {
                Print("the menu has no item " + name + " shown");
                return;
            }
            menuActivity = top;
            menuItem = item;
            top.PerformOptionsItemSelected(item);
        }

        /// <summary>Text typed into the search box that the last menu item opened (else the menu's search box).</summary>
        void Search(string text)
        {
            var top = Top;
            var box = menuActivity == top && menuItem != null ? menuItem.ActionView as global::Android.Support.V7.Widget.SearchView : null;
            for (var i = 0; box == null && top != null && top.OptionsMenu != null && i < top.OptionsMenu.Size(); i++)
                box = top.OptionsMenu.GetItem(i).ActionView as global::Android.Support.V7.Widget.SearchView;
            if (box == null)
                Print("no search box open");
            else
                box.SetQuery(text, false);
        }

        /// <summary>A value as text: its own ToString when it gives text, or else its simple properties.</summary>
        static string Describe(object value)
        {
            if (value == null)
                return "null";
            var type = value.GetType();
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (IsSimple(type) || (type.GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(object) && !string.IsNullOrEmpty(text)))
                return text;
            var simple = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType))
                .Select(p => { try { return p.Name + "=" + Convert.ToString(p.GetValue(value), CultureInfo.InvariantCulture); } catch (Exception) { return null; } })
                .Where(s => s != null).Take(6);
            return type.Name + " {" + string.Join(", ", simple) + "}";
        }

        static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan);
        }

        /// <summary>A property of the type, the most derived one where a class redeclares it with `new`.</summary>
        static PropertyInfo PropertyOf(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                    return property;
            }
            return null;
        }

        /// <summary>
        /// The property a dotted path names (`Phone.Model.PhoneNumber`, `Emails.0.Model.EmailAddress`): its first name on
        /// the screen's view models (the shown fragment's first), then properties and list indexes; owner is the object holding it.
        /// </summary>
        PropertyInfo FindProperty(string path, out object owner)
        {
            owner = null;
            var names = path.Split('.');
            var current = ScreenViewModels().FirstOrDefault(vm => PropertyOf(vm.GetType(), names[0]) != null);
            for (var i = 0; current != null && i < names.Length - 1; i++)
            {
                int index;
                if (int.TryParse(names[i], NumberStyles.None, CultureInfo.InvariantCulture, out index) && current is IEnumerable)
                {
                    current = ((IEnumerable)current).Cast<object>().ElementAtOrDefault(index);
                    continue;
                }
                var step = PropertyOf(current.GetType(), names[i]);
                current = step == null ? null : step.GetValue(current);
            }
            if (current == null)
                return null;
            owner = current;
            return PropertyOf(current.GetType(), names[names.Length - 1]);
        }

        /// <summary>The value at the end of a dotted path, if the path names one on the screen.</summary>
        bool TryValueAt(string path, out object value)
        {
            value = null;
            object owner;
            var names = path.Split('.');
            var last = names[names.Length - 1];
            int index;
            if (names.Length > 1 && int.TryParse(last, NumberStyles.None, CultureInfo.InvariantCulture, out index))
            {
                object list;
                if (!TryValueAt(path.Substring(0, path.Length - last.Length - 1), out list) || !(list is IEnumerable) || list is string)
                    return false;
                value = ((IEnumerable)list).Cast<object>().ElementAtOrDefault(index);
                return value != null;
            }
            var property = FindProperty(path, out owner);
            if (property == null || !property.CanRead)
                return false;
            value = property.GetValue(owner);
            return true;
        }

        /// <summary>What a binding does when the user types or picks a value.</summary>
        void Set(string name, string text)
        {
            object viewModel;
            var property = FindProperty(name, out viewModel);
            if (property == null || property.GetSetMethod() == null)
            {
                Print("no settable property " + name + " on the screen");
                return;
            }
            property.SetValue(viewModel, ValueFor(viewModel, property.PropertyType, text));
        }

        /// <summary>What a tap on a button or a list item bound to the command does.</summary>
        void RunCommand(string name, string argument)
        {
            object viewModel = null;
            var property = FindProperty(name, out viewModel) ?? FindProperty(name + "Command", out viewModel);
            var command = property == null ? null : property.GetValue(viewModel) as ICommand;
            if (command == null)
            {
                Print("no command " + name + " on the screen");
                return;
            }
            var parameterType = CommandParameterType(command.GetType());
            object parameter;
            if (argument == null)
                parameter = null;
            else if ((parameterType == null || parameterType == typeof(object)) && TryValueAt(argument, out parameter))
            {
                // An object parameter named by a path: the row or item it names.
            }
            else
                parameter = parameterType == null ? argument : ValueFor(viewModel, parameterType, argument);
            if (!command.CanExecute(parameter))
            {
                Print(name + " can't run now");
                return;
            }
            command.Execute(parameter);
        }

        static Type CommandParameterType(Type commandType)
        {
            for (var type = commandType; type != null; type = type.BaseType)
                if (type.IsGenericType && type.GetGenericArguments().Length == 1)
                    return type.GetGenericArguments()[0];
            return null;
        }

        /// <summary>
        /// The text as a value of the type; for an item type, the item of that index in the view model's lists, or the
        /// item a dotted path names.
        /// </summary>
        object ValueFor(object viewModel, Type type, string text)
        {
            var plain = Nullable.GetUnderlyingType(type) ?? type;
            if (text == "null" && (!type.IsValueType || plain != type))
                return null;
            if (plain == typeof(string) || plain == typeof(object))
                return text;
            if (plain.IsEnum)
                return Enum.Parse(plain, text, true);
            if (plain == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            if (plain == typeof(TimeSpan))
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            if (IsSimple(plain))
                return Convert.ChangeType(text, plain, CultureInfo.InvariantCulture);
            int index;
            object named;
            if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out index))
            {
                if (TryValueAt(text, out named) && type.IsInstanceOfType(named))
                    return named;
                throw new ArgumentException("no " + type.Name + " at " + text);
            }
            foreach (var property in viewModel.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && typeof(IEnumerable).IsAssignableFrom(p.PropertyType) && p.PropertyType != typeof(string)))
            {
                var list = property.GetValue(viewModel) as IEnumerable;
                var items = list == null ? new List<object>() : list.Cast<object>().ToList();
                if (index < items.Count && type.IsInstanceOfType(items[index]))
                    return items[index];
            }
            throw new ArgumentException("no " + type.Name + " at index " + index + " in the view model's lists");
        }
    }
}
