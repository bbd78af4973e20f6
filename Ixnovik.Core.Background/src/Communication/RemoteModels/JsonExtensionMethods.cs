/*
 * Provides JToken helpers for reading typed values and for converting a token to a runtime Type,
 * with special handling for nulls, time-of-day strings and dates.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
	internal static class JsonExtensionMethods
	{
		/// <summary>
		/// Matches two or more digits followed by two-digit minutes and seconds, such as "08:30:00"
		/// or "100:00:00"; a shorter form such as "8:30" does not match.
		/// </summary>
		static readonly Regex TimeSpanString = new Regex ("^[0-9]{2,}:[0-9]{2}:[0-9]{2}$");

		public static string GetString (this JToken json, string key)
		{
			return json [key].ToObject<string> ();
		}

		public static int GetInt (this JToken json, string key)
		{
			return json [key].ToObject<int> ();
		}

		public static bool GetBool (this JToken json, string key)
		{
			return json [key].ToObject<bool> ();
		}

		public static DateTime GetDateTime (this JToken json, string key)
		{
			return json [key].ToObject<DateTime> ();
		}

		/// <summary>
		/// The checks run in order. A JSON null gives targetType.GetNullOrDefault(). A matching
		/// time string bound for Int64 becomes its TimeSpan ticks, so "08:30:00" gives
		/// 306000000000. A Date token goes through DeserializeDateTime. Anything else uses a
		/// default JsonSerializer.
		/// </summary>
		public static Object ToObject (this JToken token, Type targetType)
		{
			if (token.Type == JTokenType.Null)
				return targetType.GetNullOrDefault ();

			if (token.IsTimeSpanString() && targetType == typeof(Int64))
				return TimeSpan.Parse (token.Value<String> ()).Ticks;

			if (token.Type == JTokenType.Date) {
				return DeserializeDateTime (token);
			}

			var serializer = new JsonSerializer ();
	
			using (var jObjectReader = new JTokenReader (token)) {
				return serializer.Deserialize (jObjectReader, targetType);
			}
		}

		/// <summary>
		/// Reads the date as a DateTimeOffset so its offset is kept, then returns it converted to
		/// local clock time.
		/// </summary>
		private static object DeserializeDateTime(JToken token)
		{
			var serializer = new JsonSerializer ();
			serializer.DateParseHandling = DateParseHandling.DateTimeOffset;
			serializer.DateFormatHandling = DateFormatHandling.IsoDateFormat;
			serializer.DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind;

			DateTimeOffset offset;

			using (var jObjectReader = new JTokenReader (token)) {
				offset = (DateTimeOffset)serializer.Deserialize (jObjectReader, typeof(DateTimeOffset));
			}

			return offset.LocalDateTime;
		}

		private static bool IsTimeSpanString(this JToken token)
		{
			return (token.Type == JTokenType.String && TimeSpanString.IsMatch(token.ToString()));
		}
	}
}
