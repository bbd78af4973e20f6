using Newtonsoft.Json.Linq;
using System;

namespace CustomForms.Core.Expressions
{
  public class ToBool : Expression
  {
    public ToBool(Context context, JArray expression) : base(context, expression)
    { }

    public override object Apply(string key, JToken json, params object[] arguments)
    {
      // The call needs exactly one argument, as "not" does, and converts it the same way.
      if(arguments.Length != 1)
      {
        throw new ArgumentException ("arguments");
      }
      if(arguments[0] is bool)
      {
        return (bool)arguments[0];
      }
      return Convert.ToBoolean(arguments[0]);
    }
  }
}
