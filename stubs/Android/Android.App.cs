// Stands in for Android.App and Android.App.Job (Mono.Android): the application, activities, services,
// fragments, dialogs, alarms, notifications, pending intents, the job scheduler and the manifest attributes.
// Lifecycle methods are called by whoever plays Android (the Perform* methods are its entry points);
// the base lifecycle methods tell the application's lifecycle callbacks, as Android's do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        static Context current;
        readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        public Application()
        {
            current = this;
        }

        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : this()
        {
        }

        /// <summary>The application's context: the last Application created, or a plain one; a host may set it.</summary>
        public static Context Context
        {
            get { return current ?? (current = new DefaultApplication()); }
            set { current = value; }
        }

        public override Context ApplicationContext { get { return this; } }

        public virtual void OnCreate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (callbacks)
            {
                callbacks.Add(callback);
            }
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (callbacks)
            {
                callbacks.Remove(callback);
            }
        }

        internal void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            IActivityLifecycleCallbacks[] all;
            lock (callbacks)
            {
                all = callbacks.ToArray();
            }
            foreach (var callback in all)
            {
                call(callback);
            }
        }

        public interface IActivityLifecycleCallbacks : Android.Runtime.IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityStopped(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityDestroyed(Activity activity);
        }

        class DefaultApplication : Application
        {
        }
    }

    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    public class Activity : ContextThemeWrapper
    {
        readonly Dictionary<int, View> views = new Dictionary<int, View>();
        FragmentManager fragmentManager;
        Window window;

        public Intent Intent { get; set; }
        public string Title { get; set; }
        public Application Application { get { return Application.Context as Application; } }
        public override Context ApplicationContext { get { return Application.Context; } }

        /// <summary>The layout id or view last set with SetContentView.</summary>
        public int ContentLayoutId { get; private set; }
        public View ContentView { get; private set; }

        /// <summary>The options menu as last built by InvalidateOptionsMenu or the host.</summary>
        public IMenu OptionsMenu { get; private set; }

        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }
        public bool IsStarted { get; private set; }
        public bool IsResumed { get; private set; }

        public FragmentManager FragmentManager { get { return fragmentManager ?? (fragmentManager = new FragmentManager(this)); } }
        public LayoutInflater LayoutInflater { get { return LayoutInflater.From(this); } }
        public MenuInflater MenuInflater { get { return new MenuInflater(this); } }
        public Window Window { get { return window ?? (window = new Window(this)); } }

        public virtual void SetContentView(int layoutResID)
        {
            ContentLayoutId = layoutResID;
            ContentView = LayoutInflater.Inflate(layoutResID, null);
        }

        public virtual void SetContentView(View view)
        {
            ContentView = view;
        }

        /// <summary>The view of that id: from the content view if it holds one, otherwise one plain view kept per id.</summary>
        public View FindViewById(int id)
        {
            return FindViewById<View>(id);
        }

        /// <summary>The views looked up by id that the content view does not hold.</summary>
        public IList<View> FoundViews { get { lock (views) { return views.Values.ToList(); } } }

        /// <summary>
        /// An id that the content view does not hold gives a new view of type T here, kept for
        /// later lookups of that id; Android returns null for it.
        /// </summary>
        public T FindViewById<T>(int id) where T : View
        {
            lock (views)
            {
                var found = ContentView != null ? ContentView.FindViewTraversal(id) : null;
                if (found is T)
                {
                    return (T)found;
                }
                View view;
                if (views.TryGetValue(id, out view) && view is T)
                {
                    return (T)view;
                }
                var created = View.Create<T>(this, id);
                views[id] = created;
                return created;
            }
        }

        /// <summary>Runs the action at once on the main thread, else queues it there.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                Looper.MainLooper.Post(action);
            }
        }

        public virtual void Finish()
        {
            IsFinishing = true;
            var host = Host as IActivityHost;
            if (host != null)
            {
                host.Finish(this);
            }
            else
            {
                Unhandled.Enqueue(new HostRequest("Finish", this, Intent));
            }
        }

        /// <summary>Finishes this activity and those below it in its task.</summary>
        public void FinishAffinity()
        {
            IsFinishing = true;
            var host = Host as IActivityHost;
            if (host != null)
            {
                host.FinishAffinity(this);
            }
            else
            {
                Unhandled.Enqueue(new HostRequest("FinishAffinity", this, Intent));
            }
        }

        public bool MoveTaskToBack(bool nonRoot)
        {
            var host = Host as IActivityHost;
            if (host != null)
            {
                return host.MoveTaskToBack(this, nonRoot);
            }
            Unhandled.Enqueue(new HostRequest("MoveTaskToBack", this, Intent));
            return true;
        }

        public override void StartActivity(Intent intent)
        {
            StartActivityForResult(intent, -1);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            var host = Host;
            if (host != null)
            {
                host.StartActivity(this, intent, requestCode);
            }
            else
            {
                Unhandled.Enqueue(new HostRequest("StartActivity", this, intent));
            }
        }

        /// <summary>Every permission is held on this device, so the answer comes at once and grants all.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // The result comes back inside this call, with each grant taken from
            // CheckSelfPermission. On Android the system may ask the user first, and
            // OnRequestPermissionsResult is called later.
            OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => CheckSelfPermission(p)).ToArray());
        }

        /// <summary>Builds the options menu afresh, as Android does when it is next shown.</summary>
        public void InvalidateOptionsMenu()
        {
            var menu = new Menu();
            if (OnCreateOptionsMenu(menu))
            {
                FragmentManager.DispatchCreateOptionsMenu(menu, MenuInflater);
                OnPrepareOptionsMenu(menu);
                OptionsMenu = menu;
            }
            else
            {
                OptionsMenu = null;
            }
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            var app = Application;
            if (app != null) app.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        }

        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
            var app = Application;
            if (app != null) app.Dispatch(c => c.OnActivityStarted(this));
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
            var app = Application;
            if (app != null) app.Dispatch(c => c.OnActivityResumed(this));
        }

        protected virtual void OnPause()
        {
            var app = Application;
            if (app != null) app.Dispatch(c => c.OnActivityPaused(this));
        }

        protected virtual void OnStop()
        {
            var app = Application;
            if (app != null) app.Dispatch(c => c.OnActivityStopped(this));
        }

        protected virtual void OnDestroy()
        {
            var app = Application;
            if (app != null) app.Dispatch(c => c.OnActivityDestroyed(this));
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnPrepareOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }

        // Entry points for whoever plays Android.
        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            OnPostCreate(savedInstanceState);
        }

        public void PerformStart()
        {
            OnStart();
            IsStarted = true;
        }

        public void PerformRestart()
        {
            OnRestart();
            PerformStart();
        }

        public void PerformResume()
        {
            OnResume();
            IsResumed = true;
            FragmentManager.DispatchResume();
        }

        public void PerformPause()
        {
            FragmentManager.DispatchPause();
            OnPause();
            IsResumed = false;
        }

        public void PerformStop()
        {
            OnStop();
            IsStarted = false;
        }

        public void PerformDestroy()
        {
            FragmentManager.DispatchDestroy();
            OnDestroy();
            IsDestroyed = true;
            Dialog.DismissAllOf(this);
        }

        public void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }

        public void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>Runs the item's handler as a tap on it would: the fragments' first, then the activity's.</summary>
        public bool PerformOptionsItemSelected(IMenuItem item)
        {
            return OnOptionsItemSelected(item);
        }
    }

    /// <summary>A host that also plays Android's part for finishing activities and moving the task back.</summary>
    public interface IActivityHost : IContextHost
    {
        void Finish(Activity activity);
        void FinishAffinity(Activity activity);
        bool MoveTaskToBack(Activity activity, bool nonRoot);
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
        RedeliverIntent = 3
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public abstract class Service : ContextWrapper
    {
        public override Context ApplicationContext { get { return Application.Context; } }

        public Application Application { get { return Application.Context as Application; } }

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        /// <summary>Asks whoever plays Android to stop this service.</summary>
        public void StopSelf()
        {
            StopService(new Intent(this, GetType()));
        }
    }

    /// <summary>Handles each started intent in turn on a worker thread, then stops itself.</summary>
    public abstract class IntentService : Service
    {
        readonly object gate = new object();

        protected IntentService()
        {
        }

        protected IntentService(string name)
        {
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Each intent runs on a thread-pool thread, the lock letting only one handler run at a
            // time, and StopSelf follows every intent. Android's IntentService handles intents on
            // one worker thread and stops with stopSelf(startId), so it keeps running until the
            // last queued intent is done.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                lock (gate)
                {
                    OnHandleIntent(intent);
                }
                StopSelf();
            });
            return StartCommandResult.NotSticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        protected abstract void OnHandleIntent(Intent intent);
    }

    public class Fragment : Java.Lang.Object
    {
        bool hasOptionsMenu;

        public Activity Activity { get; internal set; }
        public Context Context { get { return Activity; } }
        public Android.Content.Res.Resources Resources { get { return Activity != null ? Activity.Resources : Application.Context.Resources; } }
        public View View { get; internal set; }
        public Bundle Arguments { get; set; }
        public bool HasOptionsMenu { get { return hasOptionsMenu; } }

        public void SetHasOptionsMenu(bool hasMenu)
        {
            hasOptionsMenu = hasMenu;
        }

        public virtual void OnAttach(Context context)
        {
            var activity = context as Activity;
            if (activity != null)
            {
                OnAttach(activity);
            }
        }

        public virtual void OnAttach(Activity activity)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }
    }

    public enum PopBackStackFlags
    {
        None = 0,
        Inclusive = 1
    }

    /// <summary>Keeps the fragments per container and runs their lifecycle as each transaction is committed.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        readonly Activity activity;
        readonly Dictionary<int, Fragment> added = new Dictionary<int, Fragment>();

        internal FragmentManager(Activity activity)
        {
            this.activity = activity;
        }

        public IList<Fragment> Fragments { get { lock (added) { return added.Values.ToList(); } } }

        public Fragment FindFragmentById(int id)
        {
            lock (added)
            {
                Fragment fragment;
                return added.TryGetValue(id, out fragment) ? fragment : null;
            }
        }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        /// <summary>Transactions run when committed, so none is ever left pending.</summary>
        public bool ExecutePendingTransactions()
        {
            return false;
        }

        /// <summary>No transaction is added to a back stack here, so there is never an entry to pop.</summary>
        public bool PopBackStackImmediate(string name, PopBackStackFlags flags)
        {
            if (activity.IsDestroyed)
            {
                throw new Java.Lang.IllegalStateException("Activity has been destroyed");
            }
            return false;
        }

        internal void Replace(int containerViewId, Fragment fragment)
        {
            if (activity.IsDestroyed)
            {
                throw new Java.Lang.IllegalStateException("Activity has been destroyed");
            }
            Fragment old;
            lock (added)
            {
                added.TryGetValue(containerViewId, out old);
                added[containerViewId] = fragment;
            }
            if (old != null)
            {
                Remove(old);
            }
            fragment.Activity = activity;
            fragment.OnAttach((Context)activity);
            fragment.OnCreate(null);
            var container = activity.FindViewById(containerViewId) as ViewGroup;
            fragment.View = fragment.OnCreateView(activity.LayoutInflater, container, null);
            if (container != null && fragment.View != null)
            {
                container.RemoveAllViews();
                container.AddView(fragment.View);
            }
            fragment.OnActivityCreated(null);
            if (activity.IsResumed)
            {
                fragment.OnResume();
            }
        }

        void Remove(Fragment fragment)
        {
            if (activity.IsResumed)
            {
                fragment.OnPause();
            }
            fragment.OnDestroyView();
            fragment.OnDestroy();
            fragment.OnDetach();
            fragment.View = null;
            fragment.Activity = null;
        }

        internal void DispatchResume() { foreach (var f in Fragments) f.OnResume(); }
        internal void DispatchPause() { foreach (var f in Fragments) f.OnPause(); }

        internal void DispatchDestroy()
        {
            List<Fragment> all;
            lock (added)
            {
                all = added.Values.ToList();
                added.Clear();
            }
            foreach (var f in all)
            {
                f.OnDestroyView();
                f.OnDestroy();
                f.OnDetach();
                f.Activity = null;
            }
        }

        internal void DispatchCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            foreach (var f in Fragments.Where(f => f.HasOptionsMenu))
            {
                f.OnCreateOptionsMenu(menu, inflater);
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<KeyValuePair<int, Fragment>> replaces = new List<KeyValuePair<int, Fragment>>();
        bool committed;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            replaces.Add(new KeyValuePair<int, Fragment>(containerViewId, fragment));
            return this;
        }

        /// <summary>
        /// Each Replace runs at once, in the order added, before Commit returns. Android only
        /// schedules a committed transaction to run later on the main thread.
        /// </summary>
        public int Commit()
        {
            if (committed)
            {
                throw new Java.Lang.IllegalStateException("commit already called");
            }
            committed = true;
            foreach (var replace in replaces)
            {
                manager.Replace(replace.Key, replace.Value);
            }
            return -1;
        }
    }

    /// <summary>A dialog: no window, it keeps whether it is showing; Current is the one on top.</summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        static readonly List<Dialog> showing = new List<Dialog>();

        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; private set; }
        public bool IsShowing { get; private set; }

        /// <summary>The dialog shown last and not dismissed yet, if any.</summary>
        public static Dialog Current { get { lock (showing) { return showing.LastOrDefault(); } } }

        public virtual void Show()
        {
            lock (showing)
            {
                showing.Remove(this);
                showing.Add(this);
            }
            IsShowing = true;
        }

        public virtual void Dismiss()
        {
            lock (showing)
            {
                showing.Remove(this);
            }
            IsShowing = false;
        }

        public virtual void Cancel()
        {
            Dismiss();
        }

        /// <summary>An activity's windows go with it: its dialogs are no longer shown.</summary>
        internal static void DismissAllOf(Context context)
        {
            List<Dialog> of;
            lock (showing)
            {
                of = showing.Where(d => d.Context == context).ToList();
            }
            foreach (var dialog in of)
            {
                dialog.Dismiss();
            }
        }
    }

    /// <summary>An alert dialog keeping what the builder gave it; its buttons and items run their handlers when clicked.</summary>
    public class AlertDialog : Dialog
    {
        readonly Dictionary<int, Android.Widget.Button> buttons = new Dictionary<int, Android.Widget.Button>();

        protected AlertDialog(Context context) : base(context)
        {
        }

        public string Title { get; private set; }
        public string Message { get; private set; }
        public View View { get; private set; }
        public bool Cancelable { get; private set; }
        public string[] Items { get; private set; }
        public bool[] CheckedItems { get; private set; }
        public int CheckedItem { get; private set; }

        EventHandler<DialogClickEventArgs> itemsHandler;
        IDialogInterfaceOnClickListener itemsListener;
        IDialogInterfaceOnMultiChoiceClickListener multiChoiceListener;
        bool singleChoice;

        /// <summary>
        /// The buttons exist as soon as Create has run the builder's steps. On Android, GetButton
        /// gives null until the dialog has been shown.
        /// </summary>
        public Android.Widget.Button GetButton(int whichButton)
        {
            Android.Widget.Button button;
            return buttons.TryGetValue(whichButton, out button) ? button : null;
        }

        /// <summary>A tap on a list item; a plain list (not single or multiple choice) closes the dialog after it.</summary>
        public void ClickItem(int which)
        {
            if (multiChoiceListener != null)
            {
                CheckedItems[which] = !CheckedItems[which];
                multiChoiceListener.OnClick(this, which, CheckedItems[which]);
                return;
            }
            CheckedItem = which;
            if (itemsHandler != null) itemsHandler(this, new DialogClickEventArgs(which));
            if (itemsListener != null) itemsListener.OnClick(this, which);
            if (!singleChoice) Dismiss();
        }

        void AddButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler, IDialogInterfaceOnClickListener listener)
        {
            var button = new Android.Widget.Button(Context) { Text = text };
            button.Click += (s, e) =>
            {
                if (handler != null) handler(this, new DialogClickEventArgs((int)which));
                if (listener != null) listener.OnClick(this, (int)which);
                Dismiss();
            };
            buttons[(int)which] = button;
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            readonly List<Action<AlertDialog>> steps = new List<Action<AlertDialog>>();

            public Builder(Context context)
            {
                this.context = context;
            }

            Builder Step(Action<AlertDialog> step)
            {
                steps.Add(step);
                return this;
            }

            static string Text(Context context, int resId)
            {
                return context.Resources.GetString(resId);
            }

            public Builder SetTitle(string title) { return Step(d => d.Title = title); }
            public Builder SetMessage(string message) { return Step(d => d.Message = message); }
            public Builder SetView(View view) { return Step(d => d.View = view); }
            public Builder SetCancelable(bool cancelable) { return Step(d => d.Cancelable = cancelable); }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { return Step(d => d.AddButton(DialogButtonType.Positive, text, handler, null)); }
            public Builder SetPositiveButton(int textId, IDialogInterfaceOnClickListener listener) { return Step(d => d.AddButton(DialogButtonType.Positive, Text(context, textId), null, listener)); }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { return Step(d => d.AddButton(DialogButtonType.Negative, text, handler, null)); }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) { return Step(d => d.AddButton(DialogButtonType.Negative, Text(context, textId), handler, null)); }
            public Builder SetNegativeButton(int textId, IDialogInterfaceOnClickListener listener) { return Step(d => d.AddButton(DialogButtonType.Negative, Text(context, textId), null, listener)); }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { return Step(d => d.AddButton(DialogButtonType.Neutral, text, handler, null)); }

            public Builder SetItems(string[] items, IDialogInterfaceOnClickListener listener) { return Step(d => { d.Items = items; d.itemsListener = listener; }); }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { return Step(d => { d.Items = items; d.itemsHandler = handler; }); }
            public Builder SetSingleChoiceItems(string[] items, int checkedItem, IDialogInterfaceOnClickListener listener) { return Step(d => { d.Items = items; d.CheckedItem = checkedItem; d.itemsListener = listener; d.singleChoice = true; }); }
            public Builder SetMultiChoiceItems(string[] items, bool[] checkedItems, IDialogInterfaceOnMultiChoiceClickListener listener) { return Step(d => { d.Items = items; d.CheckedItems = checkedItems ?? new bool[items.Length]; d.multiChoiceListener = listener; }); }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context);
                foreach (var step in steps)
                {
                    step(dialog);
                }
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        readonly IOnDateSetListener listener;

        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            this.listener = listener;
            Year = year;
            Month = monthOfYear;
            DayOfMonth = dayOfMonth;
        }

        public int Year { get; private set; }
        public int Month { get; private set; }
        public int DayOfMonth { get; private set; }

        /// <summary>The date picked, as the dialog's OK button would give it (month from 0).</summary>
        public void SetDate(int year, int monthOfYear, int dayOfMonth)
        {
            Year = year;
            Month = monthOfYear;
            DayOfMonth = dayOfMonth;
            listener.OnDateSet(new Android.Widget.DatePicker(Context), year, monthOfYear, dayOfMonth);
            Dismiss();
        }

        public interface IOnDateSetListener : Android.Runtime.IJavaObject
        {
            void OnDateSet(Android.Widget.DatePicker view, int year, int month, int dayOfMonth);
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        readonly IOnTimeSetListener listener;
        readonly EventHandler<TimeSetEventArgs> handler;

        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            this.listener = listener;
            HourOfDay = hourOfDay;
            Minute = minute;
        }

        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            handler = callBack;
            HourOfDay = hourOfDay;
            Minute = minute;
        }

        public int HourOfDay { get; private set; }
        public int Minute { get; private set; }

        /// <summary>The time picked, as the dialog's OK button would give it.</summary>
        public void SetTime(int hourOfDay, int minute)
        {
            HourOfDay = hourOfDay;
            Minute = minute;
            var view = new Android.Widget.TimePicker(Context);
            if (listener != null) listener.OnTimeSet(view, hourOfDay, minute);
            if (handler != null) handler(this, new TimeSetEventArgs(view, hourOfDay, minute));
            Dismiss();
        }

        public interface IOnTimeSetListener : Android.Runtime.IJavaObject
        {
            void OnTimeSet(Android.Widget.TimePicker view, int hourOfDay, int minute);
        }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(Android.Widget.TimePicker view, int hourOfDay, int minute)
            {
                View = view;
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public Android.Widget.TimePicker View { get; private set; }
            public int HourOfDay { get; private set; }
            public int Minute { get; private set; }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        NoCreate = 0x20000000,
        UpdateCurrent = 0x08000000,
        CancelCurrent = 0x10000000
    }

    /// <summary>An intent to send later as a broadcast or a service start; one per target, action and request code.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        static readonly Dictionary<string, PendingIntent> existing = new Dictionary<string, PendingIntent>();
        readonly bool broadcast;

        PendingIntent(Context context, Intent intent, bool broadcast)
        {
            Context = context;
            Intent = intent;
            this.broadcast = broadcast;
        }

        public Context Context { get; private set; }
        public Intent Intent { get; private set; }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(context, requestCode, intent, flags, true);
        }

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(context, requestCode, intent, flags, false);
        }

        static PendingIntent Get(Context context, int requestCode, Intent intent, PendingIntentFlags flags, bool broadcast)
        {
            // The key is made of the kind, request code, action, component class and data.
            // Android's intent matching also compares type, categories, package and identifier, so
            // intents that differ only in those share one PendingIntent here but not on Android.
            var key = string.Join("|", broadcast, requestCode, intent.Action,
                intent.Component != null ? intent.Component.ClassName : null, intent.Data);
            lock (existing)
            {
                PendingIntent pending;
                existing.TryGetValue(key, out pending);
                if ((flags & PendingIntentFlags.NoCreate) != 0)
                {
                    return pending;
                }
                if (pending == null || (flags & PendingIntentFlags.CancelCurrent) != 0)
                {
                    pending = new PendingIntent(context, new Intent(intent), broadcast);
                    existing[key] = pending;
                }
                else if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                {
                    pending.Intent = new Intent(intent);
                }
                return pending;
            }
        }

        public void Send()
        {
            Send(new Intent(Intent));
        }

        /// <summary>Sends the intent given (the pending one with extras filled in).</summary>
        internal void Send(Intent intent)
        {
            if (broadcast)
            {
                Context.SendBroadcast(intent);
            }
            else
            {
                Context.StartService(intent);
            }
        }

        public void Cancel()
        {
            lock (existing)
            {
                foreach (var key in existing.Where(e => e.Value == this).Select(e => e.Key).ToList())
                {
                    existing.Remove(key);
                }
            }
        }
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3
    }

    /// <summary>Sends each alarm's pending intent when its time comes; one alarm per pending intent.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        readonly Dictionary<PendingIntent, Timer> alarms = new Dictionary<PendingIntent, Timer>();

        /// <summary>
        /// The Timer fires at the given time. From API 19, Android treats Set as inexact and may
        /// defer the alarm to batch it with others.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            var now = type == AlarmType.ElapsedRealtime || type == AlarmType.ElapsedRealtimeWakeup
                ? SystemClock.ElapsedRealtime()
                : DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Cancel(operation);
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (alarms)
                {
                    Timer current;
                    if (!alarms.TryGetValue(operation, out current) || current != timer)
                    {
                        return;
                    }
                    alarms.Remove(operation);
                }
                timer.Dispose();
                operation.Send();
            });
            lock (alarms)
            {
                alarms[operation] = timer;
            }
            timer.Change(Math.Max(0, triggerAtMillis - now), Timeout.Infinite);
        }

        public void Cancel(PendingIntent operation)
        {
            lock (alarms)
            {
                Timer timer;
                if (alarms.TryGetValue(operation, out timer))
                {
                    timer.Dispose();
                    alarms.Remove(operation);
                }
            }
        }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public NotificationImportance Importance { get; private set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        public IList<NotificationChannel> NotificationChannels { get { lock (channels) { return channels.Values.ToList(); } } }
        readonly Dictionary<string, Notification> active = new Dictionary<string, Notification>();

        /// <summary>The notifications shown and not cancelled, by tag and id ("tag/id").</summary>
        public IDictionary<string, Notification> ActiveNotifications { get { lock (active) { return new Dictionary<string, Notification>(active); } } }

        /// <summary>Whoever plays the status bar is told of each notification shown, with its key ("tag/id").</summary>
        public static event Action<string, Notification> Shown;

        /// <summary>Shows the notification, replacing the one of the same tag and id.</summary>
        public void Notify(string tag, int id, Notification notification)
        {
            lock (active)
            {
                active[tag + "/" + id] = notification;
            }
            var shown = Shown;
            if (shown != null)
            {
                shown(tag + "/" + id, notification);
            }
        }

        public void Cancel(string tag, int id)
        {
            lock (active)
            {
                active.Remove(tag + "/" + id);
            }
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels)
            {
                // A channel with an id already known is replaced whole. Android keeps most
                // settings of an existing channel, such as the importance the user chose, and
                // updates only a few, such as name and description.
                channels[channel.Id] = channel;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool AlwaysRetainTaskState { get; set; }
        public string Label { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Type ParentActivity { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; private set; }
        public string[] Categories { get; set; }
    }
}

namespace Android.App.Job
{
    public enum NetworkType
    {
        None = 0,
        Any = 1,
        Unmetered = 2
    }

    public class JobInfo : Java.Lang.Object
    {
        /// <summary>Android's shortest period for a periodic job: 15 minutes.</summary>
        public static long MinPeriodMillis { get { return 15 * 60 * 1000L; } }

        JobInfo()
        {
        }

        public int Id { get; private set; }
        public ComponentName Service { get; private set; }
        public long IntervalMillis { get; private set; }
        public bool IsPeriodic { get; private set; }
        public bool IsPersisted { get; private set; }
        public NetworkType NetworkType { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly JobInfo info = new JobInfo();

            public Builder(int jobId, ComponentName jobService)
            {
                info.Id = jobId;
                info.Service = jobService;
            }

            public Builder SetPeriodic(long intervalMillis)
            {
                info.IsPeriodic = true;
                info.IntervalMillis = Math.Max(intervalMillis, MinPeriodMillis);
                return this;
            }

            public Builder SetPersisted(bool isPersisted)
            {
                info.IsPersisted = isPersisted;
                return this;
            }

            public Builder SetRequiredNetworkType(NetworkType networkType)
            {
                info.NetworkType = networkType;
                return this;
            }

            public JobInfo Build()
            {
                var built = (JobInfo)info.MemberwiseClone();
                return built;
            }
        }
    }

    public sealed class JobParameters : Java.Lang.Object
    {
        public JobParameters(int jobId)
        {
            JobId = jobId;
        }

        public int JobId { get; private set; }
    }

    /// <summary>Keeps the scheduled jobs, one per id; running them when due is the part of whoever plays Android.</summary>
    public class JobScheduler : Java.Lang.Object
    {
        public const int ResultSuccess = 1;
        public const int ResultFailure = 0;

        readonly List<JobInfo> jobs = new List<JobInfo>();

        public IList<JobInfo> AllPendingJobs { get { lock (jobs) { return jobs.ToList(); } } }

        public int Schedule(JobInfo job)
        {
            lock (jobs)
            {
                jobs.RemoveAll(j => j.Id == job.Id);
                jobs.Add(job);
            }
            return ResultSuccess;
        }

        public void CancelAll()
        {
            lock (jobs)
            {
                jobs.Clear();
            }
        }
    }

    public abstract class JobService : Service
    {
        /// <summary>The jobs reported finished, with whether each asked to be rescheduled.</summary>
        public event EventHandler<KeyValuePair<JobParameters, bool>> Finished;

        public abstract bool OnStartJob(JobParameters @params);

        public abstract bool OnStopJob(JobParameters @params);

        public void JobFinished(JobParameters @params, bool wantsReschedule)
        {
            var finished = Finished;
            if (finished != null)
            {
                finished(this, new KeyValuePair<JobParameters, bool>(@params, wantsReschedule));
            }
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }
}
