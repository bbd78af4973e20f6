/*
 * Converts tags between JSON and the local model, turning the applicable_to content type into one
 * of three boolean flags for company, opportunity or salesman.
 */
using System;
using System.Collections.Generic;
using Cirrious.CrossCore;
using Ixnovik.Core.DataModel;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
    public class TagRemoteModel : RemoteModel<Tag>
    {
		public TagRemoteModel(string remoteResourceName) : base(remoteResourceName) { }

        public override object Deserialize(JObject json)
        {
            var result = (Tag)base.Deserialize(json);

			DeserializeGenericRelation(json, result);

            return result;
        }

        private void DeserializeGenericRelation(JObject json, Tag result)
		{
			var applicableTo = json["fields"].GetString("applicable_to");

            // A known content type sets exactly one flag; any other value logs a warning and
            // leaves all three flags false.
            switch (applicableTo)
			{
				case "crm.company":
					result.ApplicableToCompany = true;
					return;

				case "crm.opportunity":
					result.ApplicableToOpportunity = true;
					return;

				case "common.userprofile":
					result.ApplicableToSalesman = true;
					return;
			}

			Mvx.Warning("Unexpected content type `{0}`.", applicableTo);
        }

		public override IEnumerable<JsonToSqlCustomDeserializer> CustomJsonToSqlDeserializers()
		{
            // Each flag column is true when applicable_to equals its content type string. These
            // are the same strings that TagAttributionRemoteModel matches against.
            var GetApplicableTo = new Func<JObject, string, object>( (fields, applicableTo) => (fields.GetString("applicable_to") == applicableTo));

			yield return new JsonToSqlCustomDeserializer("ApplicableToCompany", fields => GetApplicableTo(fields, "crm.company"));
			yield return new JsonToSqlCustomDeserializer("ApplicableToOpportunity", fields => GetApplicableTo(fields, "crm.opportunity"));
			yield return new JsonToSqlCustomDeserializer("ApplicableToSalesman", fields => GetApplicableTo(fields, "common.userprofile"));
		}
    }
}
