using System.Globalization;
using System.Text;
using Cyroto.MvxPlugins.Extensions.Core;

namespace Cyroto.MvxPlugins.Extensions.Droid
{
	public class StringExtensions : IStringExtensions
	{
		/// <summary>
		/// Decomposes the text, drops the combining marks and composes it again, so "ação" becomes
		/// "acao". A null text stays null.
		/// </summary>
		public string RemoveAccents(string text)
		{
			if (text == null)
				return null;

			var builder = new StringBuilder();
			foreach (var c in text.Normalize(NormalizationForm.FormD))
			{
				if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
					builder.Append(c);
			}
			return builder.ToString().Normalize(NormalizationForm.FormC);
		}
	}
}
