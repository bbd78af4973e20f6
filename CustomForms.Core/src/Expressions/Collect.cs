using System.Linq;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    /// <summary>
    /// Returns the evaluated children as a lazily filtered sequence that drops null results, so
    /// only values that were actually produced remain.
    /// </summary>
    public class Collect : Expression
    {
        public Collect(Context context, JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, JToken json, params object[] arguments)
        {
            return arguments.Where(item => item != null);
        }
    }
}
