using System;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    /// <summary>
    /// Conditional value: when the first argument converts to true, returns the second as a string,
    /// or null if that argument is null; otherwise returns null.
    /// </summary>
    public class Val : Expression
    {
        public Val(Context context, JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, JToken json, params object[] arguments)
        {
            var predicate = Convert.ToBoolean(arguments[0]);
            if (!predicate) return null;

            return arguments[1]?.ToString();
        }
    }
}
