/*
 * Expression node holding a fixed boolean, read from its JSON token at construction; evaluation
 * ignores the key and the data.
 */
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
  public class BooleanLiteral : Node
  {

    private bool Value { get; set; }

    public BooleanLiteral(Context context, JToken token) : base(context, token)
    {
      Value = (bool)token;
    }

    public override object Evaluate(string key, JToken json)
    {
      return Value;
    }
  }
}
