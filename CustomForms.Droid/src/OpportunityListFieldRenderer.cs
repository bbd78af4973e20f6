/*
 * A concrete dynamic-list renderer that only passes the context and field to
 * BaseDynamicListFieldRenderer.
 */
using CustomForms.Core.Fields;
using Android.Widget;
using Android.Content;
using Android.Views;
using Android.Net;

namespace CustomForms.Droid
{
    public class OpportunityListFieldRenderer : BaseDynamicListFieldRenderer
    {
        public OpportunityListFieldRenderer (Context context, CustomField field) : base(context, field)
        {
        }
    }
}
