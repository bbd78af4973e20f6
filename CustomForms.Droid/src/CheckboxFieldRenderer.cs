/*
 * Renders a boolean custom field as an Android CheckBox; only CreateElement is overridden, so
 * everything else comes from BooleanFieldRenderer.
 */
using Android.App;
using Android.Content;
using Android.Util;
using Android.Widget;
using CustomForms.Core.Fields;

namespace CustomForms.Droid
{
    public class CheckboxFieldRenderer : BooleanFieldRenderer
    {
        public CheckboxFieldRenderer(Context context, CustomField field) : base(context, field)
        {
        }

        protected override void CreateElement()
        {
            var element = new CheckBox(Context);
            Element = element;
        }
    }
}
