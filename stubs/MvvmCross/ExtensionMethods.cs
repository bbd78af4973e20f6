// Stand-in for MvvmCross 3's Cirrious.MvvmCross.ExtensionMethods: turning a parameter object into
// request values, and calling a view model's methods (Init, ReloadState) with values read from a
// bundle by parameter name, or into the properties of a parameter object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cirrious.MvvmCross.ViewModels;

namespace Cirrious.MvvmCross.ExtensionMethods
{
    public static class MvxBundleExtensions
    {
        /// <summary>
        /// The values of a dictionary, a bundle, or the public properties of an object, as strings.
        /// </summary>
        public static IDictionary<string, string> ToSimplePropertyDictionary(this object input)
        {
            var result = new Dictionary<string, string>();
            if (input == null)
                return result;
            var bundle = input as IMvxBundle;
            if (bundle != null)
                return new Dictionary<string, string>(bundle.Data);
            var dictionary = input as IDictionary;
            if (dictionary != null)
            {
                foreach (DictionaryEntry entry in dictionary)
                    result[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = ToText(entry.Value);
                return result;
            }
            foreach (var property in input.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && property.GetIndexParameters().Length == 0)
                    result[property.Name] = ToText(property.GetValue(input));
            }
            return result;
        }

        /// <summary>
        /// Calls each public method of that name (other than the one taking the bundle itself),
        /// with each parameter read from the bundle under the parameter's name.
        /// </summary>
        public static void CallBundleMethods(this object target, string methodName, IMvxBundle bundle)
        {
            var methods = target.GetType()
                                .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                                .Where(m => m.Name == methodName && !m.IsAbstract)
                                .Where(m => !(m.GetParameters().Length == 1
                                              && typeof(IMvxBundle).IsAssignableFrom(m.GetParameters()[0].ParameterType)));
            foreach (var method in methods)
            {
                var parameters = method.GetParameters();
                object[] arguments;
                if (parameters.Length == 1 && !IsSimple(parameters[0].ParameterType))
                    arguments = new[] { bundle.Read(parameters[0].ParameterType) };
                else
                    arguments = parameters.Select(p => ReadParameter(bundle, p)).ToArray();
                method.Invoke(target, arguments);
            }
        }

        /// <summary>
        /// Builds an object of the type and sets each of its writable properties found in the bundle.
        /// </summary>
        public static object Read(this IMvxBundle bundle, Type type)
        {
            var result = Activator.CreateInstance(type);
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                string text;
                if (property.CanWrite && bundle.Data.TryGetValue(property.Name, out text))
                    property.SetValue(result, FromText(text, property.PropertyType));
            }
            return result;
        }

        private static object ReadParameter(IMvxBundle bundle, ParameterInfo parameter)
        {
            string text;
            if (bundle.Data.TryGetValue(parameter.Name, out text))
                return FromText(text, parameter.ParameterType);
            if (parameter.HasDefaultValue)
                return parameter.DefaultValue;
            return DefaultOf(parameter.ParameterType);
        }

        private static bool IsSimple(Type type)
        {
            var inner = Nullable.GetUnderlyingType(type) ?? type;
            return inner.IsPrimitive || inner.IsEnum || inner == typeof(string) || inner == typeof(decimal)
                   || inner == typeof(DateTime) || inner == typeof(Guid) || inner == typeof(TimeSpan);
        }

        private static string ToText(object value)
        {
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object FromText(string text, Type type)
        {
            var inner = Nullable.GetUnderlyingType(type);
            if (text == null)
                return DefaultOf(type);
            if (inner != null)
                type = inner;
            if (type == typeof(string))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            return TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.InvariantCulture, text);
        }

        private static object DefaultOf(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
