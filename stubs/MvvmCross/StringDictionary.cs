// Stand-in for MvvmCross 3's Cirrious.MvvmCross.Parse.StringDictionary: a string-to-string dictionary
// as text, e.g. {'Type':'Ixnovik.Core.LoginViewModel','Params':'{}'}: quoted keys and values ('
// or "), null for a null value, and a backslash before a quote or backslash inside a quoted string.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cirrious.CrossCore.Exceptions;

namespace Cirrious.MvvmCross.Parse.StringDictionary
{
    public class MvxStringDictionaryParser
    {
        public IDictionary<string, string> Parse(string text)
        {
            var result = new Dictionary<string, string>();
            var i = 0;
            SkipSpace(text, ref i);
            Expect(text, ref i, '{');
            SkipSpace(text, ref i);
            if (i < text.Length && text[i] == '}')
                return result;
            while (true)
            {
                var key = ReadValue(text, ref i);
                SkipSpace(text, ref i);
                Expect(text, ref i, ':');
                result[key] = ReadValue(text, ref i);
                SkipSpace(text, ref i);
                if (i < text.Length && text[i] == ',')
                {
                    i++;
                    continue;
                }
                Expect(text, ref i, '}');
                return result;
            }
        }

        static string ReadValue(string text, ref int i)
        {
            SkipSpace(text, ref i);
            if (string.CompareOrdinal(text, i, "null", 0, 4) == 0)
            {
                i += 4;
                return null;
            }
            if (i >= text.Length || (text[i] != '\'' && text[i] != '"'))
                throw new MvxException("Quoted string expected at " + i + " in " + text);
            var quote = text[i++];
            var builder = new StringBuilder();
            while (i < text.Length && text[i] != quote)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                    i++;
                builder.Append(text[i++]);
            }
            Expect(text, ref i, quote);
            return builder.ToString();
        }

        static void SkipSpace(string text, ref int i)
        {
            while (i < text.Length && char.IsWhiteSpace(text[i]))
                i++;
        }

        static void Expect(string text, ref int i, char c)
        {
            if (i >= text.Length || text[i] != c)
                throw new MvxException("'" + c + "' expected at " + i + " in " + text);
            i++;
        }
    }

    public class MvxStringDictionaryWriter
    {
        public string Write(IDictionary<string, string> values)
        {
            if (values == null)
                return "{}";
            return "{" + string.Join(",", values.Select(v => Quote(v.Key) + ":" + Quote(v.Value))) + "}";
        }

        static string Quote(string text)
        {
            if (text == null)
                return "null";
            return "'" + text.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
        }
    }
}
