/*
 * Maps Achievement records and keeps the nested predicate JSON as one compact string, both when
 * building an object and when producing SQL insert values.
 */
using System;
using Ixnovik.Core.DataModel;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Cirrious.CrossCore;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
	public class AchievementRemoteModel : RemoteModel<Achievement>
	{
		public AchievementRemoteModel(string remoteSourceName) : base(remoteSourceName) {}

		public override object Deserialize(JObject json)
		{
			var result = base.Deserialize(json) as Achievement;

			result.Predicate = json.SelectToken("fields.predicate").ToString (Newtonsoft.Json.Formatting.None);

			return result;
		}

		public override IEnumerable<JsonToSqlCustomDeserializer> CustomJsonToSqlDeserializers ()
		{
			yield return new JsonToSqlCustomDeserializer ("Predicate", PredicateAsString);
		}

		/// <summary>
		/// Receives the record's fields object rather than the whole record, so it reads
		/// "predicate" directly where Deserialize uses "fields.predicate".
		/// </summary>
		private string PredicateAsString(JObject obj)
		{
			return obj["predicate"].ToString (Newtonsoft.Json.Formatting.None);
		}
	}
}
