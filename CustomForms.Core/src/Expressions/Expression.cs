/*
 * Base for function nodes of an expression tree written as JSON arrays such as ["eq", a, b]. The
 * constructor turns each token of the array it receives into a child node through Factory; Factory
 * has already removed the function name by then. Evaluate computes the children in order with the
 * same key and json, then hands the results to Apply, which each subclass overrides to combine
 * them. The name constants are the strings Factory switches on.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    public abstract class Expression : Node
    {
        /// <summary>
        /// Names that Factory also accepts with a leading "!", wrapping the call in Not; e.g.
        /// ["!eq", a, b] evaluates as not(eq(a, b)).
        /// </summary>
        public static readonly string[] BoolFunctions = new string[] { MATCH, GREATER_THAN, LESS_THAN, GREATER_THAN_EQUAL, LESS_THAN_EQUAL, EQUAL, NOT, AND, OR, IN, REQSET, BOOL };

        public const string MATCH = "match";
        public const string GREATER_THAN = "gt";
        public const string LESS_THAN = "lt";
        public const string GREATER_THAN_EQUAL = "gte";
        public const string LESS_THAN_EQUAL = "lte";
        public const string EQUAL = "eq";
        public const string VAL = "val";
        public const string SWITCH = "switch";
        public const string COLLECT = "collect";
        public const string NOT = "not";
        public const string AND = "and";
        public const string OR = "or";
        public const string CALL = "call";
        public const string IN = "in";
        public const string LEN = "len";
        public const string REQSET = "reqset";
        public const string BOOL = "bool";

        /// <summary>
        /// One node per argument token, in source order; Apply receives the results positionally in
        /// this same order.
        /// </summary>
        public List<Node> Children { get; private set; }

        public Expression(Context context, string expression) : this(context, JArray.Parse(expression))
        {
        }

        public Expression(Context context, JArray arguments) : base(context, arguments)
        {
            Children = new List<Node>();
            foreach (var token in arguments)
            {
                var child = Factory.CreateNode(context, token);
                Children.Add(child);
            }
        }

        /// <summary>
        /// Builds named nodes from the items of source, returning null for a null source. Each node
        /// comes from the item's first token. Its name comes from that token when it is a
        /// JProperty, otherwise from the item itself. For a JObject, each item is a JProperty whose
        /// First is its value, so the property's own name is used. For an array of objects, each
        /// object's first property supplies both the name and the node.
        /// </summary>
        public static List<KeyValuePair<string, Node>> ParseExpressions(Context context, JToken source)
        {
            if (source == null) return null;
            var columns = new List<KeyValuePair<string, Node>>();
            foreach (var item in source)
            {
                var first = item.First;
                var prop = first as JProperty ?? (item as JProperty);
                var node = Factory.CreateNode(context, first);
                columns.Add(new KeyValuePair<string, Node>(prop.Name, node)); 
            }
            return columns;
        }

        /// <summary>
        /// Every child is evaluated before Apply runs, so all arguments are computed even when
        /// Apply, as in And or Or, stops at an early result.
        /// </summary>
        public override object Evaluate(string key, JToken json)
        {
            var results = new List<object>();
            foreach (var child in Children)
            {
                results.Add(child.Evaluate(key, json));
            }

            return Apply(key, json, results.ToArray());
        }

        /// <summary>
        /// Subclasses override this to combine the evaluated arguments; the base version throws
        /// NotImplementedException.
        /// </summary>
        public virtual object Apply(string key, JToken json, params object[] arguments)
        {
            throw new NotImplementedException();
        }
    }
}
