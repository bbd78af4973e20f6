/*
 * Turns JSON tokens into expression tree nodes. CreateNode picks a node type from the token type
 * and hands arrays to CreateExpression. CreateExpression reads the first element as a function
 * name and builds the matching Expression subclass from the remaining elements. An empty array, or
 * one whose first element is not a known name, becomes a PlainArray instead. Building is
 * recursive, because each Expression constructor calls CreateNode again for its own arguments.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    public static class Factory
    {
        public static Node CreateNode(Context context, JToken token)
        {
            if (token.Type == JTokenType.Boolean)
            {
                return new BooleanLiteral(context, token);
            }
            else if (token.Type == JTokenType.Array)
            {
                // CreateExpression removes the name from the array it receives, so a deep clone is
                // passed and the caller's token stays whole; the PlainArray fallback then gets
                // that untouched original.
                var expression = CreateExpression(context, token.DeepClone() as JArray);
                return expression == null ? new PlainArray(context, token as JArray) : expression;
            }
            else if (token.Type == JTokenType.String)
            {
                // Strings that Node.IsVariable accepts become Variable nodes; all other strings
                // become string literals.
                if (Node.IsVariable(token.ToString()))
                {
                    return new Variable(context, token);
                }
                else
                {
                    return new StringLiteral(context, token);
                }
            }
            else if(token.Type == JTokenType.Integer)
            {
                return new IntegerLiteral(context, token);
            }
            else if (token.Type == JTokenType.Property)
            {
                // A property is built from its value, never from its name.
                return CreateNode(context, token.First);
            }
            else
            {
                // Other token types, such as floats, nulls and objects, end here with an
                // exception.
                throw new Exception("Could not create node for " + token);
            }
        }

        /// <summary>
        /// Consumes the name at index 0 of the array it is given, and returns null for an empty
        /// array or an unrecognised name.
        /// </summary>
        public static Expression CreateExpression(Context context, JArray expression)
        {
            if (expression.Count == 0)
            {
                return null;
            }
            var function = expression[0];
            expression.RemoveAt(0);

            var literal = function.ToString();
            // "!gt" is accepted because "gt" is in BoolFunctions. "!val" is not, so it falls
            // through to the switch, matches no case, and yields null.
            if(!String.IsNullOrEmpty(literal) && literal.StartsWith("!") && Expression.BoolFunctions.Contains(literal.Substring(1)))
            {
                // The stripped name is put back and the whole array is wrapped once more, so Not
                // gets one child that parses as the positive expression; e.g. ["!in", x, s]
                // becomes Not over [["in", x, s]].
                expression.Insert(0, new JValue(literal.Substring(1)));
                var notExpression = new JArray();
                notExpression.Add(expression);
                return new Not(context, notExpression);
            }

            switch (literal) 
            {
            case Expression.MATCH:
                return new Match(context, expression);
            case Expression.GREATER_THAN:
                return new GreaterThan(context, expression);
            case Expression.LESS_THAN:
                return new LessThan(context, expression);
            case Expression.GREATER_THAN_EQUAL:
                return new GreaterThanEqual(context, expression);
            case Expression.LESS_THAN_EQUAL:
                return new LessThanEqual(context, expression);
            case Expression.EQUAL:
                return new Equal(context, expression);
            case Expression.VAL:
                return new Val(context, expression);
            case Expression.SWITCH:
                return new Switch(context, expression);
            case Expression.COLLECT:
                return new Collect(context, expression);
            case Expression.NOT:
                return new Not(context, expression);
            case Expression.AND:
                return new And(context, expression);
            case Expression.OR:
                return new Or(context, expression);
            case Expression.CALL:
                return new Call(context, expression);
            case Expression.IN:
                return new In(context, expression);
            case Expression.LEN:
                return new Len(context, expression);
            case Expression.REQSET:
                return new ReqSet(context, expression);
            case Expression.BOOL:
                return new ToBool(context, expression);
            }

            return null;
        }
    }
}
