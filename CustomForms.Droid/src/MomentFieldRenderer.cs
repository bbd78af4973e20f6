/*
 * Base for the date and time renderers. It shows a label and a tappable read-only text, and
 * subclasses open a picker in ShowPicker and then set SelectedDate and MomentText. Every text
 * change runs OnElementChanged, which stores SelectedDate as Value. Subclasses must therefore
 * update SelectedDate before they change the text.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using CustomForms.Core.Fields;

namespace CustomForms.Droid
{
    public abstract class MomentFieldRenderer : FieldRenderer
    {
        public TextView MomentText { get; private set; }
        public DateTime SelectedDate { get; protected set; }

        public MomentFieldRenderer (Context context, CustomField field) : base(context, field)
        {
            if (Field.Value != null) {
                // A value that fails to parse as a date falls back to the current time, the same
                // as a null value.
                try { SelectedDate = Convert.ToDateTime (Field.Value); } catch (FormatException) { SelectedDate = DateTime.Now; }
            } else {
                SelectedDate = DateTime.Now;
            }

            var container = RootElement as ViewGroup;

            var label = new ThemedTextView (context) { Text = this.Label };

            container.AddView (label);
            container.AddView (MomentText);
        }

        public override void OnElementChanged (object sender, EventArgs args)
        {
            Value = SelectedDate;
            base.OnElementChanged (sender, args);
        }

        protected abstract void ShowPicker (object sender, EventArgs args);

        protected override void CreateElement ()
        {
            MomentText = new ThemedTextView (Context, CustomForm.StyleReadOnly);
            // The text change, not the picker callback, is what pushes SelectedDate into Value.
            MomentText.TextChanged += OnElementChanged;
            MomentText.Click += ShowPicker;
            Element = MomentText;
        }

        protected override void Dispose (bool disposing)
        {
            MomentText.TextChanged -= OnElementChanged;
            MomentText.Click -= ShowPicker;
            base.Dispose (disposing);
        }
    }
}
