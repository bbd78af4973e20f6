using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace CustomForms.Core.Expressions
{
  public class Len : Expression
  {
      
    public Len(Context context, JArray expression) : base(context, expression) {}

    public override object Apply(string key, JToken json, params object[] arguments)
    {
      object argument = arguments[0];
      if(argument == null)
      {
	      return null;
      }
      // JSON arrays and object[] arrays are counted; any other array type makes the cast yield null
      // and the call throw. Otherwise the text length is returned.
      if(argument is JArray)
      {
        return ((JArray)argument).Count;
      }
      if(argument.GetType().IsArray)
      {
        return (argument as object[]).Count();
      }
        return argument.ToString().Length;
    }
  }
}
