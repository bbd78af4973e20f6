/*
 * Expression node with fixed text, taken from its token's ToString at construction and returned
 * for any key or data.
 */
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
  public class StringLiteral : Node
  {
    private string Value { get; set; }

    public StringLiteral(Context context, JToken token) : base (context, token)
    {
      Value = token.ToString();
    }

    public override object Evaluate(string key, JToken json)
    {
      return Value;
    }
  }
}
