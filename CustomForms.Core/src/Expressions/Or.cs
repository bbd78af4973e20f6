using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    /// <summary>
    /// Logical OR over the evaluated children: each is converted with Convert.ToBoolean and the
    /// first true one returns true; no arguments, or none true, gives false.
    /// </summary>
    public class Or : Expression
    {
        public Or(Context context, JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, JToken json, params object[] arguments)
        {
            foreach (object condition in arguments)
            {
                if (System.Convert.ToBoolean(condition))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
