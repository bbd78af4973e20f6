/*
 * Logical AND over the already-evaluated children: Apply converts each argument with
 * Convert.ToBoolean and returns false at the first falsy one, otherwise true, including when there
 * are no arguments.
 */
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    public class And : Expression
    {
        public And(Context context, JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, JToken json, params object[] arguments)
        {
            foreach (object condition in arguments)
            {
                if (!System.Convert.ToBoolean(condition))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
