/*
 * Logical negation of its single evaluated argument.
 */
using Newtonsoft.Json.Linq;
using System;

namespace CustomForms.Core.Expressions
{
  public class Not : Expression
  {
    public Not(Context context, JArray expression) : base(context, expression) 
    { }

    public override object Apply(string key, JToken json, params object[] arguments)
    {
      if(arguments.Length != 1)
      {
        throw new ArgumentException ("arguments");
      }
      if(arguments[0] is bool)
      {        
        return !(bool)arguments[0];
      }
      // Other values pass through Convert.ToBoolean: "true" gives false, 0 and null give true, and
      // unparsable strings throw.
      return !Convert.ToBoolean(arguments[0]);
    }
  }
}
