/*
 * Renders a custom text field as an EditText set up for e-mail entry.
 */
using Android.Content;
using Android.Text;
using Android.Widget;
using CustomForms.Core.Fields;

namespace CustomForms.Droid
{
    public class EmailFieldRenderer : TextFieldRenderer
    {
        public new EditText Element
        {
            get { return base.Element as EditText; }
        }

        public EmailFieldRenderer(Context context, CustomField field) : base(context, field)
        {
        }

        /// <summary>
        /// base.CreateElement builds the EditText first; the input type then combines the text
        /// class with the e-mail address variation.
        /// </summary>
        protected override void CreateElement()
        {
            base.CreateElement();

            Element.InputType = InputTypes.TextVariationEmailAddress | InputTypes.ClassText;
        }
    }
}
