/*
 * Checkbox field with no members of its own; BooleanField supplies all its behaviour, including
 * reading its value as a bool.
 */
using Newtonsoft.Json.Linq;
using CustomForms.Core.Extensions;
using CustomForms.Core.Events;
using CustomForms.Core.Constants;
using CustomForms.Core.Abstractions;

namespace CustomForms.Core.Fields
{
    public class CheckboxField : BooleanField
    {
        public CheckboxField(Context context, string pageName, JToken fieldDefinition) : base(context, pageName, fieldDefinition)
        {
        }
    }
}
