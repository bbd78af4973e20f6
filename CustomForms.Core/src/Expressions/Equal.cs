using System;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    /// <summary>
    /// Equality on the first two evaluated children: a null on either side gives false; otherwise
    /// the left value's Equals decides, so values of different types compare unequal.
    /// </summary>
    public class Equal : Expression
    {
        public Equal(Context context, JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, JToken json, params object[] arguments)
        {
            var left = arguments[0];
            var right = arguments[1];
            if (left == null || right == null) return false;
            return left.Equals(right);
        }

    }
}
