using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ixnovik.Core.Shared.Helpers
{
    public static class StringExtensionMethods
    {
        /// <summary>
        /// Converts string to camelCase
        /// </summary>
        /// <param name="snake_case_string">The snake_cased string to convert. Please use snake_case. Things will probably break if you do not.</param>
        /// <returns>The camelCase result as a string</returns>
        public static string ToCamelCase(this string snake_case_string)
        {
            StringBuilder sb = new StringBuilder();
            foreach(string word in snake_case_string.Split('_'))
            {
                sb.Append(string.Concat(char.ToUpper(word[0]), word.Substring(1)));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Converts a camelCased string to snake_case
        /// </summary>
        /// <param name="CamelCaseString">The string to convert.</param>
        /// <returns>The snake_cased string</returns>
        public static string ToSnakeCase(this string CamelCaseString)
        {
            List<string> snake_case = new List<string>();
            string buildString = CamelCaseString[0].ToString();
            foreach(char character in CamelCaseString.Substring(1))
            {
                if (char.IsUpper(character))
                {
                    snake_case.Add(buildString.ToLower());
                    buildString = "";
                }
                buildString += character.ToString();
            }
            snake_case.Add(buildString.ToLower());
            return string.Join("_", snake_case);
        }
    }
}
