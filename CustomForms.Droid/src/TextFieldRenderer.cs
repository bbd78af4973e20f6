/*
 * Renders a text field as a labelled EditText. Every text change is written to the field, and
 * numeric fields switch the keyboard to numbers.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using CustomForms.Core.Constants;
using CustomForms.Core.Fields;

using ArgumentNullException = System.ArgumentNullException;

namespace CustomForms.Droid
{
    public class TextFieldRenderer : FieldRenderer
    {
        EditText editText { get; set; }
        public TextField Field => base.Field as TextField;

        public TextFieldRenderer(Context context, CustomField field)
            : base(context, field)
        {
            ViewGroup root = RootElement as ViewGroup;
            var tvName = new ThemedTextView(context);
            tvName.Text = Label;
            root.AddView(tvName);
            root.AddView(Element);
            // Runs after the base constructor, when Element already exists.
            DefineInputType();
        }

        void DefineInputType()
        {
            EditText ev = Element as EditText;
            // Only the numeric type changes the input type; others keep the EditText default.
            if(Field.InputType == TextInputType.Numeric) {
                ev.InputType = InputTypes.ClassNumber;
            }
        }

        public override void OnElementChanged(object sender, EventArgs args)
        {
            var et = sender as EditText;
            // Stores the text, then the base call sends it to the field as an element update.
            Value = et.Text;
            base.OnElementChanged(sender, args);
        }
        protected override void CreateElement()
        {
            editText = new EditText(Context);
            // The initial text is set before TextChanged is attached, so it is not echoed back to
            // the field.
            editText.Text = Field.Value;
            editText.TextChanged += OnElementChanged;
            Element = editText;
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches the handler from CreateElement before the base removes the field
            // subscription.
            editText.TextChanged -= OnElementChanged;
            base.Dispose(disposing);
        }
    }
}
