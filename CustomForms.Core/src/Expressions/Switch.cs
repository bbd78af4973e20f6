using System;
using Newtonsoft.Json.Linq;


namespace CustomForms.Core.Expressions
{
    /// <summary>
    /// Picks a value from cases: each evaluated child is cast to an object[] pair of predicate and
    /// result. The result paired with the first predicate that converts to true is returned, or
    /// null when none do.
    /// </summary>
    public class Switch : Expression
    {
        public Switch(Context context, JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, JToken json, params object[] arguments)
        {
            foreach (object[] argument in arguments)
            {
                var predicate = Convert.ToBoolean(argument[0]);
                if (predicate)
                {
                    return argument[1];
                }
            }

            return null;
        }
    }
}
