/*
 * Expression node holding a fixed integer, converted from its JSON token once and returned
 * unchanged by every evaluation.
 */
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
  public class IntegerLiteral : Node
  {

    private int Value { get; set; }

    public IntegerLiteral(Context context, JToken token) : base(context, token)
    {
      Value = token.ToObject<int> ();
    }

    public override object Evaluate(string key, JToken json)
    {
      return Value;
    }
  }
}
