/*
 * Field for "message" definitions; it only forwards construction to CustomField.
 */
namespace CustomForms.Core.Fields
{
    using Newtonsoft.Json.Linq;

    public class MessageField : CustomField
    {
		public MessageField (Context context, string pageName, JToken fieldDefinition) : base (context, pageName, fieldDefinition)
		{
		}
    }
}
