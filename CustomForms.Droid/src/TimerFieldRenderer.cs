/*
 * Shows a timer field as a single themed text view that serves as both root and element, so Value
 * is the text it currently displays. Any field change resets that text to the field's label.
 */
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using CustomForms.Core;
using CustomForms.Core.Events;
using CustomForms.Core.Fields;

namespace CustomForms.Droid
{
    public class TimerFieldRenderer : FieldRenderer
    {
        public override object Value => Element.Text;

        public new TextView Element
        {
            get { return base.Element as TextView; }
            set { base.Element = value; }
        }

        public TimerFieldRenderer(Context context, CustomField field) : base(context, field)
        {
        }

        public override void OnFieldChanged(object sender, ValueChangedArgs args)
        {
            Element.Text = Field.Label;
        }

        protected override void CreateRootElement()
        {
            var rootElement = new ThemedTextView(Context);
            rootElement.Text = Field.Label;

            RootElement = rootElement;
        }

        protected override void CreateElement()
        {
            // Reuses the root view, so CreateRootElement must have run first.
            Element = RootElement as TextView;
        }
    }
}
