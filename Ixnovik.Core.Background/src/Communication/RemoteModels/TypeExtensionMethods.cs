/*
 * Reflection helpers that give a type's default value and test whether a property carries an
 * attribute.
 */
using System;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
    public static class TypeExtensionMethods
    {
		internal static object GetNullOrDefault(this Type type)
		{
			// Value types get a boxed default from Activator, such as 0 for int; reference types
			// get null.
			if(type.GetTypeInfo().IsValueType)
			{
				return Activator.CreateInstance(type);
			}
			else
			{
				return null;
			}
		}

		internal static bool HasAttribute(this PropertyInfo p, Type attributeType)
		{
			return p.GetCustomAttributes(attributeType, true).Count() > 0;
		}
    }
}
