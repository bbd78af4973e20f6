/*
 * Choice field for "dropdown" definitions; its behaviour comes entirely from its base classes.
 */
namespace CustomForms.Core.Fields
{
    using Newtonsoft.Json.Linq;

    public class DropdownField : BaseChoiceField
    {
		public DropdownField (Context context, string pageName, JToken fieldDefinition) : base (context, pageName, fieldDefinition)
		{
		}
    }
}
