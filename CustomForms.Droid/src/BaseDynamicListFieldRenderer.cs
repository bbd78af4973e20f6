/*
 * Renders a field whose value is picked from a separate full-screen list. A read-only text shows
 * the current choice, and tapping it opens DynamicListActivity. The renderer hands itself to the
 * activity through a static property that holds one renderer at a time. The activity writes the
 * chosen index back through SelectedIndex, which stores it in the field and refreshes the text
 * from the field's SelectedItem. Field change events refresh the text the same way.
 */
using System;
using CustomForms.Core.Fields;
using Android.Widget;
using Android.Content;
using Android.Views;
using Android.Net;
using Android.OS;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Graphics;
using Android.Preferences;

namespace CustomForms.Droid
{
    public abstract class BaseDynamicListFieldRenderer : FieldRenderer
    {
        private ThemedTextView ButtonText { get; set; }

        /// <summary>
        /// The setter writes to the field before calling UpdateText, so UpdateText reads the
        /// SelectedItem for the new index.
        /// </summary>
        public int SelectedIndex {
            get { return Field.SelectedIndex; }
            set {
                Field.SelectedIndex = value;
                UpdateText ();
            }
        }

        protected BaseDynamicListField Field {
            get { return base.Field as BaseDynamicListField; }
        }

        public BaseDynamicListFieldRenderer (Context context, CustomField field) : base(context, field)
        {
            var container = RootElement as ViewGroup;
            var label = new ThemedTextView(context) { Text = this.Label };

            // The label goes first and the element second; UpdateText depends on this order
            // because it reads child 1.
            container.AddView (label);
            container.AddView (Element);
        }

        private void OnClick (object sender, EventArgs args)
        {
            var intent = new Intent (Context, typeof(DynamicListActivity));
            // The activity reads this static value to get the list source and to write back the
            // index, and it clears the value in OnDestroy.
            DynamicListActivity.CurrentField = this;
            Context.StartActivity (intent);
        }

        private void UpdateText ()
        {
            // With nothing selected, the select_item text set in CreateElement stays visible.
            if (Field.SelectedItem == null)
                return;

            var layout = RootElement as ViewGroup;
            var field = layout.GetChildAt (1) as TextView;
            field.Text = Field.SelectedItem.ToString ();
        }

        /// <summary>
        /// Does nothing, because the selection reaches the field through SelectedIndex rather than
        /// through element events.
        /// </summary>
        public override void OnElementChanged (object sender, EventArgs args)
        {
        }

        public override void OnFieldChanged (object sender, CustomForms.Core.Events.ValueChangedArgs args)
        {
            UpdateText ();
        }

        protected override void CreateElement ()
        {
            ButtonText = new ThemedTextView(Context, CustomForm.StyleReadOnly);
            ButtonText.SetText (Resource.String.select_item);
            ButtonText.Click += OnClick;
            Element = ButtonText;
        }

        protected override void Dispose (bool disposing)
        {
            // Detaches the handler that CreateElement attached, before the base disposal runs.
            ButtonText.Click -= OnClick;
            base.Dispose (disposing);
        }
    }
}
