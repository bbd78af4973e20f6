/*
 * Text field that differs from TextField only in setting its input type to TextInputType.Email
 * when constructed.
 */
using CustomForms.Core.Constants;
using CustomForms.Core.Abstractions;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Fields
{
    public class EmailField : TextField
    {
        public EmailField(Context context, string pageName, JToken fieldDefinition) : base(context, pageName, fieldDefinition)
        {
            InputType = TextInputType.Email;
        }
    }
}
