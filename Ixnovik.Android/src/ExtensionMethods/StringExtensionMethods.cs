/*
 * Strips accents. FormD splits "É" into 'E' plus a combining acute mark, the NonSpacingMark is
 * dropped, and FormC recomposes what remains, so "Émile" becomes "Emile".
 */
using System;
using System.Globalization;

using System.Text;

namespace Ixnovik.Android.ExtensionMethods
{
	internal static class StringExtensionMethods
    {
		public static string RemoveDiacritics(this String text)
		{
			var normalizedString = text.Normalize(NormalizationForm.FormD);
			var sb = new StringBuilder();

			foreach (var c in normalizedString)
			{
				var ui = CharUnicodeInfo.GetUnicodeCategory(c);

				if (ui != UnicodeCategory.NonSpacingMark)
				{
					sb.Append(c);
				}
			}

			return sb.ToString().Normalize(NormalizationForm.FormC);
		}
	}
}
