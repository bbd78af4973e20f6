/*
 * Turns a JSON array predicate into a tree of nodes and evaluates it to a bool against a JObject
 * of named values. AchievementPredicate parses the string, then AchievementExpressionParser.Parse
 * recurses: arrays become function calls picked by their first string, strings starting with "@"
 * become context lookups, and other scalars become literals, with hh:mm strings turned into
 * TimeSpan. Each function node parses its own arguments through Parse in its constructor, so the
 * whole tree and every argument count are checked when the predicate is built. Evaluate walks the
 * tree, computing the arguments first and then ordering them with CompareObjects. Nodes never
 * change after construction, so one predicate can be evaluated against many contexts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Gamification.Achievements
{
    /// <summary>
    /// Both parsing stages run in the constructor, so a malformed predicate fails when it is
    /// created and Evaluate only walks the finished tree.
    /// </summary>
    internal class AchievementPredicate
    {
        /// <summary>
        /// Only the constructor reads this after parsing it.
        /// </summary>
        JArray JsonExpression;
        IAchievementExpressionNode Expression;

        internal AchievementPredicate(string predicate)
        {
            try
            {
                JsonExpression = JArray.Parse(predicate);
            }
            catch (Exception e)
            {
                // JSON syntax errors, and valid JSON that is not an array such as an object or a
                // number, surface as ArgumentException with the parser's exception as
                // InnerException.
                throw new System.ArgumentException("Could not parse predicate as JArray", e);
            }
            // Errors from this stage are not wrapped: an unknown function or a wrong argument
            // count throws InvalidPredicateException directly.
            Expression = AchievementExpressionParser.Parse(JsonExpression);
        }

        internal bool Evaluate(JObject evaluationContext)
        {
            // The root must be a function node. Every defined function returns a bool, so the cast
            // holds.
            return (bool) Expression.Evaluate(evaluationContext);
        }
    }

    internal class AchievementExpressionParser
    {
        internal static IAchievementExpressionNode Parse(JToken token)
        {
            if (token.Type == JTokenType.Array)
            {
                // An array is a nested call whose first element is the function name.
                return ParseExpression(token as JArray);
            }
            else if (token.Type == JTokenType.Object)
            {
                // For example ["eq", {"a": 1}, 1] fails here while the predicate is being built.
                throw new InvalidPredicateException("Json Object not expected");
            }
            else if (token.Type == JTokenType.String && token.Value<string>().StartsWith("@", StringComparison.Ordinal))
            {
                return new AchievementExpressionVariable(token.Value<string>());
            }
            else if (token is JValue value)
            {
                return new AchievementExpressionLiteral(value);
            }
            // Any token that is not an array, an object or a JValue lands here.
            throw new InvalidPredicateException();
        }

        static FunctionCallExpression ParseExpression(JArray jsonExpression)
        {
            if (jsonExpression == null)
            {
                // A null JArray here means the token was not really an array.
                throw new ArgumentException(nameof(jsonExpression));
            }
            else if (jsonExpression.Count == 0 || jsonExpression[0].Type != JTokenType.String)
            {
                // Rejects [] and arrays led by a non-string such as [1, 2]; a string that names no
                // function is left for CreateExpression.
                throw new InvalidPredicateException("Expression not valid");
            }
            return CreateExpression(jsonExpression);
        }

        static FunctionCallExpression CreateExpression(JArray jsonExpression)
        {
            var functionName = jsonExpression[0].Value<string>();
            if (string.IsNullOrEmpty(functionName))
                throw new InvalidPredicateException("Function name is null or empty");

            // Only these six names are known. Any other name is rejected when the predicate is
            // parsed, not when it is evaluated.
            switch (functionName)
            {
                // Names match exactly and case-sensitively, so "EQ" or "Eq" falls through to the
                // error below.
                case Eq.FunctionName:
                    return new Eq(jsonExpression);
                case Lt.FunctionName:
                    return new Lt(jsonExpression);
                case Lte.FunctionName:
                    return new Lte(jsonExpression);
                case Gt.FunctionName:
                    return new Gt(jsonExpression);
                case Gte.FunctionName:
                    return new Gte(jsonExpression);
                case Bt.FunctionName:
                    return new Bt(jsonExpression);
            }
            throw new InvalidPredicateException($"Function name `{functionName}` not defined");
        }
    }

    internal class AchievementExpressionVariable : IAchievementExpressionNode
    {
        private readonly string Name;

        public AchievementExpressionVariable(string name)
        {
            // "@score" is stored as "score", and this key is what Evaluate looks up.
            Name = name.Substring(1); // remove @ sign
        }

        /// <summary>
        /// Returns the raw CLR value: Json.NET holds integers as long and fractions as double, so a
        /// context value 5 comes back as long 5. Unlike literals, a context string such as "01:30"
        /// stays a string.
        /// </summary>
        public object Evaluate(JObject evaluationContext)
        {
            // Looks up the name without "@". A missing key gives null here and throws
            // NullReferenceException before any comparison's try block.
            return (evaluationContext[Name] as JValue).Value;
        }
    }

    internal class AchievementExpressionLiteral : IAchievementExpressionNode
    {
        private readonly object Literal;

        /// <summary>
        /// Matches hh:mm as "01:30", or with a day prefix as "2.01:30". TimeSpan.Parse reads these
        /// as 1 h 30 min and 2 d 1 h 30 min.
        /// </summary>
        static readonly Regex TimeRgx = new Regex(@"^(\d+\.)?\d{2}:\d{2}$");

        /// <summary>
        /// Non-string values keep the raw CLR value, which is a long, a double, a bool or null.
        /// </summary>
        public AchievementExpressionLiteral(JValue literal)
        {
            if (literal.Type == JTokenType.String)
            {
                var value = literal.Value as string;
                // Only a full match is converted: "1:30" has a one-digit hour, so it stays a
                // string and will not compare with a TimeSpan.
                if (TimeRgx.IsMatch(value))
                    Literal = TimeSpan.Parse(value);
                else
                    Literal = value;
            }
            else
                Literal = literal.Value;
        }

        /// <summary>
        /// Returns the same object every time and ignores the context.
        /// </summary>
        public object Evaluate(JObject evaluationContext)
        {
            return Literal;
        }
    }

    internal class FunctionCallExpression : IAchievementExpressionNode
    {
        /// <summary>
        /// Argument nodes in JSON order; subclass constructors check Count only after the base
        /// constructor has filled the list.
        /// </summary>
        protected readonly List<IAchievementExpressionNode> Children;

        /// <summary>
        /// Element 0 is the function name and is skipped. The remaining elements become the
        /// arguments in order.
        /// </summary>
        public FunctionCallExpression(JArray children)
        {
            Children = new List<IAchievementExpressionNode>();
            foreach(var c in children.Skip(1))
            {
                // Recursion depth follows the nesting depth of the JSON.
                Children.Add(AchievementExpressionParser.Parse(c));
            }
        }

        /// <summary>
        /// Two-argument default. Bt overrides this because it takes three.
        /// </summary>
        public virtual object Evaluate(JObject evaluationContext)
        {
            // Arguments are evaluated left to right before any comparison, and exceptions from
            // them pass up unwrapped.
            var v1 = Children[0].Evaluate(evaluationContext);
            var v2 = Children[1].Evaluate(evaluationContext);
            return Evaluate(v1, v2);
        }

        /// <summary>
        /// Each two-argument function overrides this.
        /// </summary>
        protected virtual object Evaluate(object v1, object v2)
        {
            throw new InvalidOperationException("Base Expression does not implement Evaluation");
        }
    }

    internal class ComparisonExpression : FunctionCallExpression
    {
        public ComparisonExpression(JArray children) : base(children)
        {
        }

        /// <summary>
        /// Returns a negative number, zero or a positive number, like IComparable.CompareTo.
        /// </summary>
        protected int CompareObjects(object a, object b)
        {
            // Null values cannot be compared. Eq on null throws instead of returning true.
            if(a == null || b == null)
            {
                throw new EvaluationError("Cannot compare null value");
            }
            // Values of the same type use their own ordering, for example TimeSpan against
            // TimeSpan. Mixed types go through double, so a JSON long 5 equals a double 5.0.
            // Non-numeric mixes throw here.
            if(a.GetType() == b.GetType() && a is IComparable)
            {
                // Two strings use string.CompareTo, and two bools order false before true.
                return (a as IComparable).CompareTo(b);
            }
            else
            {
                return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            }
        }
    }

    /// <summary>
    /// Eq, Lt, Lte, Gt and Gte differ only in their name, their error text and the test applied to
    /// the sign from CompareObjects.
    /// </summary>
    internal class Eq : ComparisonExpression
    {
        internal const string FunctionName = "eq";

        public Eq(JArray children) : base(children)
        {
            // This runs after the base constructor has parsed every argument, so an error inside a
            // nested argument is reported before an arity error.
            if (Children.Count != 2)
                throw new InvalidPredicateException("Eq expects exactly two arguments.");
        }

        protected override object Evaluate(object v1, object v2)
        {
            try
            {
                return CompareObjects(v1, v2) == 0;
            }
            catch (Exception e)
            {
                // Every failure, including the null check's EvaluationError, is wrapped again, so
                // the underlying message ends up in InnerException. A null argument prints as an
                // empty type name.
                throw new EvaluationError($"Could not compute Eq function with types {v1?.GetType()} and {v2?.GetType()}", e);
            }
        }
    }

    internal class Lt : ComparisonExpression
    {
        internal const string FunctionName = "lt";

        public Lt(JArray children) : base(children)
        {
            if (Children.Count != 2)
                throw new InvalidPredicateException("Lt expects exactly two arguments.");
        }

        protected override object Evaluate(object v1, object v2)
        {
            try
            {
                // ["lt", "@score", 100] is true for a score of 99 or 99.5 and false for 100.
                return CompareObjects(v1, v2) < 0;
            }
            catch (Exception e)
            {
                throw new EvaluationError($"Could not compute Lt function with types {v1?.GetType()} and {v2?.GetType()}", e);
            }
        }
    }

    internal class Lte : ComparisonExpression
    {
        internal const string FunctionName = "lte";

        public Lte(JArray children) : base(children)
        {
            if (Children.Count != 2)
                throw new InvalidPredicateException("Lte expects exactly two arguments.");
        }

        protected override object Evaluate(object v1, object v2)
        {
            try
            {
                // Same as Lt except that equal values, such as 100 against 100.0, give true.
                return CompareObjects(v1, v2) <= 0;
            }
            catch (Exception e)
            {
                throw new EvaluationError($"Could not compute Lte function with types {v1?.GetType()} and {v2?.GetType()}", e);
            }
        }
    }

    internal class Gt : ComparisonExpression
    {
        internal const string FunctionName = "gt";

        public Gt(JArray children) : base(children)
        {
            if (Children.Count != 2)
                throw new InvalidPredicateException("Gt expects exactly two arguments.");
        }

        protected override object Evaluate(object v1, object v2)
        {
            try
            {
                // ["gt", "@score", 100] is true for 100.5 and false for 100.
                return CompareObjects(v1, v2) > 0;
            }
            catch (Exception e)
            {
                throw new EvaluationError($"Could not compute Gt function with types {v1?.GetType()} and {v2?.GetType()}", e);
            }
        }
    }

    internal class Gte : ComparisonExpression
    {
        internal const string FunctionName = "gte";

        public Gte(JArray children) : base(children)
        {
            if (Children.Count != 2)
                throw new InvalidPredicateException("Gte expects exactly two arguments.");
        }

        protected override object Evaluate(object v1, object v2)
        {
            try
            {
                // Same as Gt except that equal values give true.
                return CompareObjects(v1, v2) >= 0;
            }
            catch (Exception e)
            {
                throw new EvaluationError($"Could not compute Gte function with types {v1?.GetType()} and {v2?.GetType()}", e);
            }
        }
    }

    /// <summary>
    /// Takes the value to test followed by the lower and upper bound.
    /// </summary>
    internal class Bt : ComparisonExpression
    {
        internal const string FunctionName = "bt";


        public Bt(JArray children) : base(children)
        {
            if (Children.Count != 3)
                throw new InvalidPredicateException("Bt expects exactly three arguments.");
        }

        public override object Evaluate(JObject evaluationContext)
        {
            // All three arguments are evaluated before the try block, so a failing lookup
            // propagates unwrapped, and the bounds are compared even when low exceeds high, which
            // makes the result false.
            var target = Children[0].Evaluate(evaluationContext);
            var v1 = Children[1].Evaluate(evaluationContext);
            var v2 = Children[2].Evaluate(evaluationContext);
            try
            {
                // Both bounds are exclusive. For ["bt","@x",1,5], x = 2, 3 or 4 is true, but 1 and
                // 5 are false.
                return (CompareObjects(v1, target) < 0) && (CompareObjects(target, v2) < 0);
            }
            catch (Exception e)
            {
                // One error covers both comparisons, so the message cannot tell which bound
                // failed.
                throw new EvaluationError($"Could not compute Bt function with types {target?.GetType()}, {v1?.GetType()} and {v2?.GetType()}", e);
            }
        }
    }

    /// <summary>
    /// Function nodes return a bool, while literal and variable nodes return the raw value they
    /// hold.
    /// </summary>
    internal interface IAchievementExpressionNode
    {
        object Evaluate(JObject evaluationContext);
    }

    /// <summary>
    /// Thrown while the tree is being built, for unknown names, wrong argument counts or
    /// unsupported JSON tokens.
    /// </summary>
    internal class InvalidPredicateException : Exception
    {
        internal InvalidPredicateException()
        {
        }
        internal InvalidPredicateException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown during evaluation, usually wrapping the comparison or conversion error as
    /// InnerException.
    /// </summary>
    internal class EvaluationError : Exception
    {
        internal EvaluationError()
        {
        }
        internal EvaluationError(string message) : base(message)
        {
        }
        internal EvaluationError(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
