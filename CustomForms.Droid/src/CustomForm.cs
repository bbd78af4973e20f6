/*
 * Hosts a form workflow as an Android activity. OnCreate sets the layout and calls Start, which
 * reads intent extras and loads any saved JSON for this form id. It merges that JSON into the
 * definition under "context", then builds a WorkflowController and subscribes to its events before
 * starting it. Controller events drive page display: SetPage swaps in a CustomPage fragment on the
 * UI thread and blocks its caller until the swap is done. Answers are saved on advance, on back
 * and on stop, except while a camera or video capture is pending, and are deleted when the
 * workflow finishes. Controller events are re-raised to outside listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CustomForms.Core;
using CustomForms.Core.Fields;
using Newtonsoft.Json.Linq;
using Android.Text;
using CustomForms.Core.Events;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Droid.Platform;
using Android.Support.V7.Widget;
using CustomForms.Core.Extensions;
using CustomForms.Droid.Events;
using JsonExtensions = CustomForms.Core.Extensions.JsonExtensions;
using Android.Support.V7.App;

namespace CustomForms.Droid
{
    [global::Android.App.Activity(ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTask)]
    public class CustomForm : ActionBarActivity, View.IOnClickListener, ICustomForm
    {
        /// <summary>
        /// Serialises add and remove of StoppedEvent when subscribers come through the
        /// ICustomForm.Stopped interface event.
        /// </summary>
        object stoppedEventLock = new object();

        bool IsLoading { get; set; }
        /// <summary>
        /// True only between launching a camera or video capture and the next OnStart; while true,
        /// OnStop does not persist data.
        /// </summary>
        public bool ActivityForResultRequested { get; set; }
        /// <summary>
        /// Static, so the value from the most recently started form applies to every instance;
        /// Start fills it from the intent.
        /// </summary>
        public static int StyleLabel { get; set; }
        public static int StyleReadOnly { get; set; }
        protected String Id { get; set; }
        CustomFormPersistence Persistence { get; set; }
        protected String FormDefinition { get; set; }
        public WorkflowController Controller { get; private set; }

        public event EventHandler PageCreated;
        public event OnPermissionsResult OnPermissionsResult;
        public event EventHandler Started;
        public event EventHandler Finished;
        public event EventHandler Advanced;
        public event EventHandler Back;
        public event EventHandler StoppedEvent;
        public event EventHandler<ActivityResultEventArgs> ActivityResultReceived;

        /// <summary>
        /// Only these two request codes set ActivityForResultRequested in StartActivityForResult.
        /// </summary>
        public static readonly int REQUEST_CAMERA = 1;
        public static readonly int REQUEST_VIDEO_CAPTURE = 2;

        protected TextView FinishButton { get; private set; }
        protected TextView SendReportButton { get; private set; }

        /// <summary>
        /// Any view that uses this activity as its click listener acts as a back press.
        /// </summary>
        void View.IOnClickListener.OnClick(View v) => OnBackPressed();

        /// <summary>
        /// Explicit interface event that forwards to StoppedEvent under the lock; it is raised from
        /// OnDestroy.
        /// </summary>
        event EventHandler ICustomForm.Stopped {
            add {
                lock (stoppedEventLock) {
                    StoppedEvent += value;
                }
            }
            remove {
                lock (stoppedEventLock) {
                    StoppedEvent -= value;
                }
            }
        }

        #region [ Activity overrides ]

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.custom_navigation);

            FinishButton = FindViewById<TextView>(Resource.Id.custom_form_finish);
            SendReportButton = FindViewById<TextView>(Resource.Id.custom_form_send_report);
           
            // Must follow SetContentView, because page changes look up fragment_area, loading and
            // content_area in this layout.
            Start();
        }

        protected override void OnStop()
        {
            // Timer fields are stopped before saving, so persisted data reflects stopped timers.
            StopTimers();
            base.OnStop();
            if(Controller.CurrentPage != null && !ActivityForResultRequested) {
                PersistData();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Clears the capture flag after returning from the camera, so later stops persist
            // again.
            ActivityForResultRequested = false;
            IsLoading = false;
            SetContentVisibility();

            var activityListener = Mvx.Resolve<IMvxAndroidActivityLifetimeListener>();
            activityListener.OnStart(this);
        }

        protected override void OnRestart()
        {
            base.OnRestart();

            // Re-renders the controller's current page when the activity comes back from being
            // stopped.
            if(Controller.CurrentPage != null) {
                SetPage(Controller.CurrentPage);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The action item advances the workflow; any other item is treated as a page menu
            // entry whose ItemId matches a PagesMenu Id.
            if(item.ItemId == Resource.Id.custom_form_action) {
                Controller.Next();
            }
            else {
                // Running async because SetPage must be on the UI thread,
                // which clashes with the fragment operation triggering it
                ToggleLoading();
                // The loading view is shown before the work and hidden in finally, so it is hidden
                // again even when navigation throws.
                Task.Run(() =>
                {
                    try {
                        GoToPage(item);
                    }
                    catch(Exception) {
                        // Nothing fancy, just ignore it
                    }
                    finally {
                        ToggleLoading();
                    }
                });
            }

            return true;
        }

        public override void StartActivityForResult(Intent intent, int requestCode)
        {
            base.StartActivityForResult(intent, requestCode);
            // Other request codes leave the flag alone, so persistence on stop stays active for
            // them.
            if(requestCode == REQUEST_CAMERA || requestCode == REQUEST_VIDEO_CAPTURE) {
                ActivityForResultRequested = true;
            }
        }

        protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
        {
            // Results go only to ActivityResultReceived subscribers, with the request code so each
            // one can pick out its own request.
            ActivityResultReceived?.Invoke (this, new ActivityResultEventArgs {
                RequestCode = requestCode,
                ResultCode = resultCode,
                Intent = data
            });
        }

        public override void OnBackPressed()
        {
            // Steps back while the controller's stack holds more than one page; with one page
            // left, the activity closes.
            if(Controller.StackCount > 1) {
                Controller.Previous();
            }
            else {
                Finish();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Handlers are detached so the controller holds no reference to this activity; Stopped
            // subscribers are notified only when a controller was built.
            if(Controller != null) {
                Controller.PageCreated -= HandlePageCreated;
                Controller.Started -= WorkflowStarted;
                Controller.Advanced -= WorkflowAdvanced;
                Controller.Back -= WorkflowBack;
                Controller.Finished -= WorkflowFinished;
                StoppedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Grant results are passed on as plain ints inside PermissionsResultArgs.
            this.OnPermissionsResult?.Invoke(this, new PermissionsResultArgs(permissions, Array.ConvertAll(grantResults, value => (int)value)));
        }

        #endregion

        /// <summary>
        /// Registers the field renderers in this assembly with Factory, which CustomPage later uses
        /// to build a renderer per field; call this before any form page is created.
        /// </summary>
        public static void Initialize()
        {
            var asm = Assembly.GetExecutingAssembly();
            Factory.RegisterRenderers(asm);
        }

        protected virtual void Start()
        {
            // Falls back to the given default when the extra is absent.
            CustomForm.StyleLabel = Intent.GetIntExtra("style_label", 16973858);
            CustomForm.StyleReadOnly = Intent.GetIntExtra("style_readonly", 16973858);

            // The form id names the persistence file, e.g. "survey1" is stored as "survey1.json".
            Id = Intent.GetStringExtra("formIdentification");
            Persistence =
                new CustomFormPersistence(this, Id + ".json");

            // A definition already set by a subclass takes precedence over the intent extra.
            if(string.IsNullOrEmpty(FormDefinition)) {
                FormDefinition = Intent.GetStringExtra("formDefinition");
            }

            // Saved data replaces the definition's "context" key, so the workflow resumes with
            // earlier answers.
            JObject data = Persistence.Read();
            if(data != null) {
                FormDefinition = UpdateDefinition(JObject.Parse(FormDefinition), data);
            }

            // Handlers are attached before Start so that events raised during Start reach this
            // activity.
            Controller = new WorkflowController(FormDefinition);
            Controller.PageCreated += HandlePageCreated;
            Controller.Started += WorkflowStarted;
            Controller.Advanced += WorkflowAdvanced;
            Controller.Back += WorkflowBack;
            Controller.Finished += WorkflowFinished;
            Controller.Start();
        }

        #region [ Event handling ]

        private void HandlePageCreated(object sender, EventArgs e)
        {
            PageCreated?.Invoke(sender, e);

			// The sender is expected to be a PageController; SetPage may throw
			// AbortPageChangeException back into the controller if the activity is stopped.
			var controller = sender as PageController;
			SetPage(controller);
        }

        #endregion

        protected void StopTimers(bool manually = false) 
        {
            if(Controller.CurrentPage == null) {
                return;
            }
            // Matches the exact TimerField type, so subclasses of TimerField are not stopped here.
            IEnumerable<CustomField> timers = Controller.CurrentPage.Fields.Where(field => field.GetType() == typeof(TimerField));
            foreach(TimerField timer in timers) {
                timer.StopTimer(manually);
            }
        }

        public void ValidateCurrentPage ()
        {
            Controller.CurrentPage.Validate ();
        }
        #region [ Loading handling ]

        private void ToggleLoading()
        {
            // Each call flips the flag, so callers pair one call before their work with one in
            // finally.
            IsLoading = !IsLoading;
            SetContentVisibility();
        }

        private void SetContentVisibility()
        {
            // Posted to the UI thread because ToggleLoading is also called from background tasks.
            RunOnUiThread (() => 
            {
                try {
                    var progress = FindViewById<View>(Resource.Id.loading);
                    var content = FindViewById<View>(Resource.Id.content_area);
                    progress.Visibility = IsLoading ? ViewStates.Visible : ViewStates.Gone;
                    content.Visibility = IsLoading ? ViewStates.Gone : ViewStates.Visible;
                }
                catch(Java.Lang.IllegalStateException) {
                    // Can't set page right now because Activity is stopped
                    // Nothing fancy, just ignore it
                }
            });
        }

        #endregion

        #region [ Page handling ]

        private void SetPage(PageController controller)
        {             
            ChangeUiOrAbort(() =>
            {
                // ExecutePendingTransactions applies the replacement at once, so the new fragment
                // exists before ChangeUiOrAbort returns.
                var fragment = new CustomPage(controller);
                var fragmentManager = FragmentManager;
                var fragmentTransaction = fragmentManager.BeginTransaction();
                fragmentTransaction.Replace(Resource.Id.fragment_area, fragment);
                fragmentTransaction.Commit();
                fragmentManager.ExecutePendingTransactions();
            });
        }

        private void ChangeUiOrAbort(Action action)
        {
            // Runs the action on the UI thread and blocks the calling thread until it finishes. An
            // IllegalStateException from the action, which the fragment manager throws while the
            // activity is stopped, is rethrown as AbortPageChangeException on the caller's thread.
            ManualResetEventSlim finished = new ManualResetEventSlim(false);
            bool wasStopped = false;
            RunOnUiThread (() => 
            {
                try {
                    action();
                }
                catch(Java.Lang.IllegalStateException) {
                    wasStopped = true;
                }
                finally {
                    finished.Set();
                }
            });
            finished.Wait();
            if(wasStopped) {
                throw new AbortPageChangeException();
            }
        }
        #endregion

        #region [ Workflow handling ]

        private void WorkflowStarted(object sender, EventArgs args)
        {
            Started.Raise(sender, args);
        }

        private void WorkflowAdvanced(object sender, EventArgs args)
        {
            // Data is saved before listeners run, so they see persisted state.
            PersistData();
            Advanced.Raise(sender, args);
        }

        private void WorkflowBack(object sender, EventArgs args)
        {
            // The sender is expected to be the WorkflowController; after saving, its current page
            // is rendered again.
            var controller = sender as WorkflowController;
            PersistData();
            SetPage(controller.CurrentPage);
            Back.Raise(sender, args);
        }

        private void WorkflowFinished(object sender, EventArgs args)
        {
            // Deleting the file means the next launch with the same id starts from the plain
            // definition.
            Persistence.Delete();
            Finish();
            Finished.Raise(sender, args);
        }

        #endregion


        #region [ Alert handling ]

        private void ShowAlert(string message, EventHandler<DialogClickEventArgs> callback)
        {
            // The negative button only dismisses; the positive button runs the callback passed in,
            // such as Restart or End.
            var alert = new Android.App.AlertDialog.Builder(this);
            alert.SetTitle("Aviso!");
            alert.SetMessage(message);
            alert.SetNegativeButton(Resource.String.cancel, (sender, e) =>
            {
                var d = sender as Android.App.AlertDialog;
                d.Dismiss();
            });
            alert.SetPositiveButton("Ok", callback);
            alert.Show();
        }

        private void Restart(object sender, DialogClickEventArgs args)
        {
            // Pops the back stack to the initial page and saves, then restarts the controller on a
            // background task between loading toggles; failures are discarded.
            FragmentManager.PopBackStackImmediate(Controller.InitialPage, PopBackStackFlags.None);
            PersistData();

            ToggleLoading();
            Task.Run(() => 
            {
                try {
                    Controller.Restart();
                }
                catch(Exception) {
                    // Nothing fancy, just ignore it (restarting)
                }
                finally {
                    ToggleLoading();
                }
            });
        }

        private void End(object sender, DialogClickEventArgs args)
        {
            // Finishing the controller raises Finished, which WorkflowFinished handles by deleting
            // data and closing the activity.
            Controller.Finish();
        }

        #endregion

        private void GoToPage (IMenuItem item)
        {
            // Finds the PagesMenu entry whose Id equals the tapped item's ItemId and navigates by
            // its page name.
            var page = Controller.PagesMenu.Where (i => i.Id.Equals (item.ItemId)).First ();
            if (page == null) {
                return;
            }
            Controller.GoToPage (page.PageName);
        }

        private void PersistData ()
        {
            // Saves the controller's context data; Start merges it back into the definition on the
            // next launch.
            Persistence.Save (Controller.Context.Data);
        }

        private string UpdateDefinition(JObject definition, JObject data)
        {
            // Replaces the "context" key with the saved data and returns the whole definition as
            // JSON text for WorkflowController.
            definition.UpdateKey("context", data);
            return definition.ToString();
        }
    }
}
