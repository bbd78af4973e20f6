/*
 * Expression node for a JSON array of sub-expressions. Each element becomes a child node at
 * construction, and evaluation returns the children's results in order.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace CustomForms.Core.Expressions
{
  public class PlainArray : Node
  {

    public List<Node> Children { get; private set; }

    public PlainArray(Context context, JToken arguments) : base(context, arguments)
    {
      Children = new List<Node> ();
      foreach(JToken child in arguments)
      {
        Node node = Factory.CreateNode (context, child);
        Children.Add (node);
      }
    }

    public override object Evaluate(string key, JToken json)
    {
      var result = new List<object> ();
      foreach(Node node in Children)
      {
        object value = node.Evaluate (key, json);
        result.Add (value);
      }
      // Returned as object[], which Len counts as an array.
      return result.ToArray ();
    }
  }
}
