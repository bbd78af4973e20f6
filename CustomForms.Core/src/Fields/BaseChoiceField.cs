using System.Collections.Generic;
using CustomForms.Core;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Fields
{
    /// <summary>
    /// Choice field that reads the definition's "options" array into two parallel lists: Options
    /// gets each item's "option" and Values its "value", so equal indexes pair an option with its
    /// value.
    /// </summary>
    public class BaseChoiceField : CustomField
    {
        public List<object> Options { get; private set; }
        public List<object> Values { get; private set; }

        public BaseChoiceField(Context context, string pageName, JToken fieldDefinition) : base(context, pageName, fieldDefinition)
        {
            Options = new List<object>();
            Values = new List<object>();

            foreach(JToken option in fieldDefinition["options"])
            {
                Options.Add(option["option"].ToObject<object>());
                Values.Add(option["value"].ToObject<object>());
            }
		}
	}
}
