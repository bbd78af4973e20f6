/*
 * Text input field whose Value reads the stored object as a string, for example 42 as "42" and
 * null as an empty string. Its InputType comes from the "input-type" entry.
 */
namespace CustomForms.Core.Fields
{
    using Newtonsoft.Json.Linq;
    using CustomForms.Core.Constants;

    public class TextField : CustomField
    {
		public TextInputType InputType { get; protected set; }

		public string Value
		{
			get { return System.Convert.ToString (base.Value); }
			set { base.Value = value; }
		}

		public TextField (Context context, string pageName, JToken fieldDefinition) : base(context, pageName, fieldDefinition)
		{
			// The comparison is exact and case-sensitive: a missing value, or one such as
			// "Numeric", gives TextInputType.Text.
			var inputType = fieldDefinition.Value<string>("input-type") ?? string.Empty;

			if (inputType.Equals("numeric"))
			{
				InputType = TextInputType.Numeric;

				return;
			}

			if (inputType.Equals("multiline"))
			{
				InputType = TextInputType.Multiline;

				return;
			}

			InputType = TextInputType.Text;
		}
    }
}
