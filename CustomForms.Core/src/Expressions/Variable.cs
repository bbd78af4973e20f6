/*
 * Resolves a prefixed name: '@' gives the current key's entry as text, '$' a field value, and '#'
 * the page name itself.
 */
using CustomForms.Core.Extensions;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
  public class Variable : Node
  {
    public enum VarType
    {
      Field,
      Value,
      Page
    }

    private string Name { get; set; }
    private VarType Type { get; set; } 

    public Variable(Context context, JToken token) : base(context, token)
    {
      string name = token.ToString();
      string header = name.Substring (0, 1);
      if(header.Equals("@"))
      {
        Type = VarType.Value;
      }
      else if(header.Equals("$"))
      {
        Type = VarType.Field;
        // Every ".value" is removed, so "$a.value" names field "a".
        name = string.Join (".", name.Replace (".value", "").Split ('.'));
      }
      else if(header.Equals("#"))
      {
        Type = VarType.Page;
        name = name.Replace (".value", "");
      }
      // Other first characters leave Type at Field, the zero default.
      Name = name.Substring (1);
    }

    public override object Evaluate(string key, JToken json)
    {
      switch(Type)
        {
      case VarType.Value:
        var node = json [key];
        return (node != null) ? node.ToString() : null;        
        case VarType.Field:
        return ParseValue (key, json);
      case VarType.Page:
        return Name;
      default:
        return null;
      }
    }

    private object ParseValue(string key, JToken json)
    {
      // Tries Name in json, then as a path in Context.Data, then under the current key; for
      // example, key "p1" with Name "a" gives "p1.a".
      JToken node = json [Name];
      if (node == null) {
        node = Context.Data.SelectToken (Name);
        if (node == null) {
          //Field is not in the main state; we need to prefix the state's key
          string newKey = string.Format ("{0}.{1}", key, Name);
          node = Context.Data.SelectToken (newKey);
        }
      }
      // Unfound fields evaluate to null.
      return node?.ToObject<object> ();
    }
  }
}
