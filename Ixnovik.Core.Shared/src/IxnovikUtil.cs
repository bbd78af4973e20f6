/*
 * Reflection helpers: GetMemberInfo extracts the member a lambda reads, and GetPropertyValue reads
 * that member's value from an object by name.
 */
using System;
using System.Reflection;
using System.Linq.Expressions;

namespace Ixnovik.Core.Shared
{
    public static class IxnovikUtil
    {
        // http://stackoverflow.com/questions/3750281/how-use-reflection-get-propertyinfo-using-lamba
        public static MemberInfo GetMemberInfo(Expression method)
        {
            LambdaExpression lambda = method as LambdaExpression;
            if (lambda == null)
                throw new ArgumentNullException("method");

            MemberExpression memberExpr = null;

            // A lambda returning object around a value-type member, such as x => x.Id with an int
            // Id, wraps the access in a Convert node, unwrapped here.
            if (lambda.Body.NodeType == ExpressionType.Convert)
            {
                memberExpr =
                    ((UnaryExpression)lambda.Body).Operand as MemberExpression;
            }
            else if (lambda.Body.NodeType == ExpressionType.MemberAccess)
            {
                memberExpr = lambda.Body as MemberExpression;
            }

            if (memberExpr == null)
                throw new ArgumentException("method");

            return memberExpr.Member;
        }

        public static object GetPropertyValue(object src, MemberInfo property)
        {
            object value;
            try
            {
                value = src.GetType().GetRuntimeProperty(property.Name).GetValue(src, null);
            } 
            catch (NullReferenceException)
            {
                // When src lacks a property of that name, the null lookup throws; the property
                // named after the member's declaring type is read instead, and the search repeats
                // on its value.
                return GetPropertyValue(src.GetType().GetRuntimeProperty(property.DeclaringType.Name).GetValue(src, null), property);
            }
            return value;
        }
    }
}
