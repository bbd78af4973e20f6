/*
 * Date field with no members of its own; everything, including how its value is stored, comes from
 * CustomField.
 */
using CustomForms.Core.Constants;
using CustomForms.Core.Extensions;
using CustomForms.Core.Abstractions;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Fields
{
    public class DateField : CustomField
    {
        public DateField(Context context, string pageName, JToken fieldDefinition) : base(context, pageName, fieldDefinition)
        {
        }
    }
}
