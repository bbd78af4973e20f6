using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    /// <summary>
    /// Membership test: returns null when the set argument is null; otherwise returns whether any
    /// element of the set, taken as an object[] or a JArray converted to one, Equals the first
    /// argument.
    /// </summary>
    public class In : Expression
    {
        public In(Context context, JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, JToken json, params object[] arguments)
        {
            var val = arguments[0];
            object set = arguments[1];
            if (set == null) return null;
            return System.Array.Exists(set as object[] ?? (set as JArray).ToObject<object[]>(), obj => obj.Equals(val));
        }
    }
}
