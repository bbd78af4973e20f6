/*
 * Shows a single button captioned with the field's label, with no separate label view, and
 * forwards clicks to the field's RaiseClicked. The button holds no value, so element change
 * notifications are ignored.
 */
using System;
using CustomForms.Core.Fields;
using Android.Widget;
using Android.Content;
using Android.Views;

namespace CustomForms.Droid
{
    public class ButtonFieldRenderer : FieldRenderer
    {
        private Button button { get; set; }

        protected ButtonField Field {
            get { return base.Field as ButtonField; }
        }

        public ButtonFieldRenderer (Context context, CustomField field) : base(context, field)
        {
            var container = RootElement as ViewGroup;
            container.AddView(Element);
        }

        private void OnClick (object sender, EventArgs args)
        {
            this.Field.RaiseClicked ();
        }

        public override void OnElementChanged (object sender, EventArgs args)
        {
        }

        protected override void CreateElement ()
        {
            button = new Button (Context);
            button.Text = Field.Label;
            button.Click += OnClick;
            Element = button;
        }

        protected override void Dispose (bool disposing)
        {
            // Detaches the click handler that CreateElement attached before the base disposal
            // runs.
            button.Click -= OnClick;
            base.Dispose (disposing);
        }
    }
}
