/*
 * Renders one workflow page as a fragment with one FieldRenderer per field, stacked vertically
 * inside a ScrollView with an error area at the top. The page controller comes from the
 * constructor or, on recreation, from the hosting CustomForm's current page when the fragment is
 * attached. OnCreate builds the views through Initialize, and OnCreateView only returns the
 * ScrollView built there. While attached, the fragment listens for ValidationFailed to list the
 * errors. Any field value change re-evaluates the read-only state of every renderer, and the
 * renderers are disposed when the fragment is destroyed.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CustomForms.Core;
using CustomForms.Core.Fields;
using Android.Content;
using CustomForms.Droid.UI;
using CustomForms.Droid.Extensions;
using Newtonsoft.Json.Linq;

namespace CustomForms.Droid
{
    public class CustomPage : Fragment
    {
        /// <summary>
        /// Keyed by renderer Name; a second field with the same name makes Add throw.
        /// </summary>
        private Dictionary<string, FieldRenderer> fields;
        /// <summary>
        /// Keeps ShowErrors from being subscribed twice when both OnAttach overloads run.
        /// </summary>
        private bool showErrorsCallbackIsBound;

        internal ScrollView scrollView;
        internal LinearLayout errorsSection;

        /// <summary>
        /// Used when Android recreates the fragment; the controller is then taken from the activity
        /// in OnAttach.
        /// </summary>
        public CustomPage()
        {
        }

        public CustomPage(PageController controller)
        {
            Controller = controller;
        }

        /// <summary>
        /// Copies the activity's current page only when this fragment has no controller yet, and
        /// uses its title for the activity.
        /// </summary>
        private void LoadPageController(CustomForm cf)
        {
            if(Controller != null) {
                return;
            }
            if(cf.Controller != null && cf.Controller.CurrentPage != null) {
                Controller = cf.Controller.CurrentPage;
            }
            cf.Title = Controller.Title;
        }

        protected CustomForm Parent
        {
            get
            {
                // Null when the host activity is not a CustomForm.
                if(Activity is CustomForm) {
                    return Activity as CustomForm;
                }
                return null;
            }
        }

        protected bool IsLastPage
        {
            get
            {
                // Without a CustomForm parent the page counts as last, which hides the options
                // menu.
                if(Parent == null) {
                    return true;
                }
                return Parent.Controller.IsLastPage;
            }
        }

        protected PageController Controller { get; set; }

        /// <summary>
        /// Throws KeyNotFoundException for a name with no renderer.
        /// </summary>
        public FieldRenderer this[string fieldName] => fields[fieldName];
        public ICollection<FieldRenderer> Fields => fields.Values;
        public LinearLayout Root { get; protected set; }

        public JObject ToJson()
        {
            JObject data = new JObject();
            foreach(var field in fields) {
                // Each property takes the renderer's current Value under the field name.
                JProperty prop = new JProperty(field.Key, field.Value.Value);
                data.Add(prop);
            }
            return data;
        }

        private void Initialize()
        {
            if(Controller == null) {
                throw new InvalidOperationException("Controller is not set");
            }
            if(Controller.Fields == null) {
                throw new InvalidOperationException("Controller.Fields is not set"); 
            }
            // Initialize may run again; old renderers are unsubscribed and disposed first.
            if(fields != null && fields.Count > 0) {
                DisposeFields();
            }

            fields = new Dictionary<string, FieldRenderer>();
            Root = new LinearLayout(Android.App.Application.Context);
            Root.Orientation = Orientation.Vertical;
            SetRootPadding();

            errorsSection = new LinearLayout(Activity);
            errorsSection.Orientation = Orientation.Vertical;
            // A 12dp bottom gap separates the errors from the first field.
            errorsSection.SetPadding(0, 0, 0, Resources.DisplayMetrics.DpToPx(12));
            Root.AddView(errorsSection);

            foreach(CustomField field in Controller.Fields) {
                // Factory picks the renderer type registered for this field by
                // CustomForm.Initialize.
                FieldRenderer renderer = Factory.CreateElement(Activity, field);
                if(renderer == null) {
                    throw new InvalidOperationException("Renderer is not set");
                }
                if(renderer.Field == null) {
                    throw new InvalidOperationException("Renderer.Field is not set");
                }
                renderer.Field.ValueChanged += HandleFieldChanged;
                fields.Add(renderer.Name, renderer);
                // Only fields after the first get top padding, so the first field sits at the
                // root's own padding.
                if(fields.Count > 1) {
                    SetElementPadding(renderer.RootElement);
                }
                Root.AddView(renderer.RootElement);
            }

            scrollView = new ScrollView(Activity);
            scrollView.AddView(Root);
        }

        private void SetElementPadding(View element)
        {
            var scale = Application.Context.Resources.DisplayMetrics.Density;
            // Converts 14dp to pixels with rounding; at density 2.0 this is 14 * 2 + 0.5 = 28.5,
            // truncated to 28.
            int px12 = (int)(14 * scale + 0.5f);
            element.SetPadding(0, px12, 0, 0);
        }

        private void SetRootPadding()
        {
            var scale = Application.Context.Resources.DisplayMetrics.Density;
            int px12 = (int)(14 * scale + 0.5f);
            Root.SetPadding(px12, px12, px12, px12);
        }

        /// <summary>
        /// Any field change re-evaluates read-only for all renderers, since a field's read-only
        /// rule is evaluated against the shared context data.
        /// </summary>
        private void HandleFieldChanged(object sender, Core.Events.ValueChangedArgs args)
        {
            var field = sender as CustomField;
            foreach(var renderer in fields.Values) {
                renderer.SetReadOnly();
            }
        }

        private void DisposeFields()
        {
            foreach(var field in fields.Values) {
                field.Field.ValueChanged -= HandleFieldChanged;
                field.Dispose();
            }
            fields.Clear();
        }

        private void ClearErrors()
        {
            errorsSection.RemoveAllViews();
            errorsSection.Visibility = ViewStates.Gone;
        }

        private void ShowErrors(object sender, EventArgs args)
        {
            ClearErrors();

            // Each error's Value becomes one line of text; nothing is added when the fragment has
            // no activity.
            foreach(var error in Controller.Errors) {
                if(Activity == null) {
                    continue;
                }

                TextView textView = new TextView(Activity);
                textView.Text = error.Value;
                textView.SetTextAppearance(Resource.Style.CustomFormsErrorMessage);

                errorsSection.AddView(textView);
            }

            errorsSection.Visibility = ViewStates.Visible;
            // Scrolls to the top so the error list is visible.
            scrollView.SmoothScrollTo(0, 0);
        }

        [Obsolete]
        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);

            // A null Controller here means the fragment was built with the default constructor.
            if(activity is CustomForm && Controller == null) {
                LoadPageController((CustomForm)activity);
            }
            if(Controller != null && !showErrorsCallbackIsBound) {
                Controller.ValidationFailed += ShowErrors;
                showErrorsCallbackIsBound = true;
            }
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);

            if(context is CustomForm && Controller == null) {
                LoadPageController((CustomForm)context);
            }
            if(Controller != null && !showErrorsCallbackIsBound) {
                Controller.ValidationFailed += ShowErrors;
                showErrorsCallbackIsBound = true;
            }
        }

        public override void OnDetach()
        {
            base.OnDetach();

            // Unsubscribed on detach so a detached page does not react to validation failures.
            if(Controller != null && showErrorsCallbackIsBound) {
                Controller.ValidationFailed -= ShowErrors;
                showErrorsCallbackIsBound = false;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view is built in OnCreate, which runs before OnCreateView.
            return scrollView;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetHasOptionsMenu(true);
            Initialize();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // The last page gets no next action, so its menu is cleared.
            if(IsLastPage) {
                menu.Clear();
                return;
            }

            inflater.Inflate(Resource.Menu.custom_form_actions, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            var cf = Activity as CustomForm;
            if(cf == null) {
                return;
            }

            var toolbar = cf.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.main_toolbar);
            if(toolbar == null) {
                return;
            }

            // Toolbar title follows the page title when the layout has a main_toolbar.
            toolbar.Title = Controller.Title;
        }

        public override void OnPause()
        {
            base.OnPause();
            // Pause is forwarded to each renderer.
            foreach(var field in fields) {
                field.Value.OnPause();
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            DisposeFields();
        }
    }
}
