using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{    
    /// <summary>
    /// Expression node for the "call" function name; the base constructor parses each of its
    /// arguments into a child.
    /// </summary>
    public class Call : Expression
    {
        public Call(Context context, JArray expression) : base(context, expression)
        {
        }

    }
}
