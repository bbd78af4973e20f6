using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    /// <summary>
    /// Less-or-equal comparison of the first two evaluated children as Int32 values; e.g. 4 and 5
    /// give true, and a null argument counts as 0.
    /// </summary>
    public class LessThanEqual : Expression
    {
        public LessThanEqual(Context context, JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, JToken json, params object[] arguments)
        {
            int left = System.Convert.ToInt32(arguments[0]);
            int right = System.Convert.ToInt32(arguments[1]);
            return left <= right;
        }
    }
}
