/*
 * Turns server records of account working days into AccountWorkingDay objects, storing the start
 * and end hours as TimeSpan tick counts rather than text. The object path and the SQL insert path
 * parse the same two fields the same way, so both store equal values.
 */
using System;
using System.Collections.Generic;
using Ixnovik.Core.DataModel;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
	public class AccountWorkingDayRemoteModel : RemoteModel<AccountWorkingDay>
	{
		public AccountWorkingDayRemoteModel(string remoteResourceName) : base(remoteResourceName) { }

		public override object Deserialize(JObject json)
		{
			var result = (AccountWorkingDay)base.Deserialize(json);

			// For example "09:00:00" parses to 9 hours and is stored as 324000000000 ticks.
			result.StartHour = System.TimeSpan.Parse (json ["fields"].GetString ("start_hour")).Ticks;
			result.EndHour = System.TimeSpan.Parse (json ["fields"].GetString ("end_hour")).Ticks;

			return result;
		}

		public override IEnumerable<JsonToSqlCustomDeserializer> CustomJsonToSqlDeserializers ()
		{
			yield return new JsonToSqlCustomDeserializer("StartHour", (fields) => {
				return TimeSpan.Parse(fields.GetString("start_hour")).Ticks;
			});
			yield return new JsonToSqlCustomDeserializer("EndHour", (fields) => {
				return TimeSpan.Parse(fields.GetString("end_hour")).Ticks;
			});
		}
	}
}
