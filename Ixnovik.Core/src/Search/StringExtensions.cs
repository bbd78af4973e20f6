using System;

namespace Ixnovik.Core.Search
{
	public static class StringExtensions
	{
		/// <summary>
		/// The string as a composite format, for example "over {0} items".FormatString(1000).
		/// </summary>
		public static string FormatString(this string format, params object[] args)
		{
			return String.Format(format, args);
		}
	}
}
