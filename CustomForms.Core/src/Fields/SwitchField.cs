using Newtonsoft.Json.Linq;
using CustomForms.Core.Extensions;
using CustomForms.Core.Abstractions;

namespace CustomForms.Core.Fields
{
    /// <summary>
    /// Switch field with no members of its own; BooleanField supplies its bool value handling.
    /// </summary>
    public class SwitchField : BooleanField
    {
        public SwitchField(Context context, string pageName, JToken fieldDefinition) : base(context, pageName, fieldDefinition)
        {
        }
    }
}
