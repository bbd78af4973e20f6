/*
 * Strips accents by decomposing text, dropping combining marks and recomposing, so "É" becomes
 * "E".
 */
using System.Globalization;
using System.Linq;
using System.Text;

namespace CustomForms.Droid.Extensions
{
    public static class StringExtensionMethods
    {
        public static string RemoveDiacritics(this string text) => string.Concat(
            text.Normalize(NormalizationForm.FormD)
                .Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
        ).Normalize(NormalizationForm.FormC);

    }
}
