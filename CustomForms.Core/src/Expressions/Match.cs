using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    /// <summary>
    /// Regex test: the first argument is the pattern, compiled anew on each call, and the second is
    /// matched through its ToString. A null subject gives false, and a match anywhere in the text
    /// counts.
    /// </summary>
    public class Match : Expression
    {
        public Match(Context context, JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, JToken json, params object[] arguments)
        {
            var regex = new Regex(arguments[0].ToString());
            var obj = arguments[1];
            if (obj == null) return false;
            return regex.IsMatch(obj.ToString());
        }

    }
}
