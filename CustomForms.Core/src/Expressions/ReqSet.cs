/*
 * Tests whether its single argument holds a value.
 */
using System;
using Newtonsoft.Json.Linq;
using CustomForms.Core.Extensions;

namespace CustomForms.Core.Expressions
{
  public class ReqSet : Expression
  {
    public ReqSet(Context context, JArray expression) : base(context, expression) 
    { }

    public override object Apply(string key, JToken json, params object[] arguments)
    {
      if(arguments.Length != 1)
      {
        throw new ArgumentException ("arguments");
      }
      // Strings must be non-empty; any other non-null value, including false or 0, counts as set.
      if(arguments[0] is string)
      {
        return !string.IsNullOrEmpty((string)arguments[0]);
      }
      return arguments [0] != null;
    }
  }
}
