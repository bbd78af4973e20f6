/*
 * Renders a boolean custom field as an Android Switch; only the widget differs, and the rest comes
 * from BooleanFieldRenderer.
 */
using Android.Content;
using CustomForms.Core.Fields;

namespace CustomForms.Droid
{
    public class SwitchFieldRenderer : BooleanFieldRenderer
    {
        public SwitchFieldRenderer(Context context, CustomField field) : base(context, field)
        {
        }

        protected override void CreateElement()
        {
            var element = new Android.Widget.Switch(Context);
            Element = element;
        }
    }
}
