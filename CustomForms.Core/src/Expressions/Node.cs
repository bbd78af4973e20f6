/*
 * Base expression node holding the shared Context; Evaluate throws unless a subclass overrides it.
 */
using Newtonsoft.Json.Linq;
using System;

namespace CustomForms.Core.Expressions
{
  public abstract class Node
  {

    protected Context Context { get; set; }

    public Node(Context context, JToken token)
    {
      Context = context;
    }

    public virtual object Evaluate(string key, JToken json)
    {
      throw new NotImplementedException ();
    }

    public static bool IsVariable(string content)
    {
      // Only the first character decides: "a$" is no variable, and empty input gives false.
      return content.StartsWith ("@") || content.StartsWith("$") || content.StartsWith("#");
    }
  }
}
