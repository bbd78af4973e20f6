/*
 * Field for "rating" definitions; it only forwards construction to CustomField.
 */
namespace CustomForms.Core.Fields
{
	using Newtonsoft.Json.Linq;

    public class RatingField : CustomField
    {
		public RatingField (Context context, string pageName, JToken fieldDefinition) : base (context, pageName, fieldDefinition)
		{
		}
    }
}
