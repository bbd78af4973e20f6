/*
 * Maps CustomForm records, keeping the nested definition JSON as a string in Definition on both
 * the object path and the SQL insert path.
 */
using Ixnovik.Core.DataModel;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Cirrious.CrossCore;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
	public class CustomFormRemoteModel : RemoteModel<CustomForm>
	{
		public CustomFormRemoteModel(string remoteSourceName) : base(remoteSourceName)
		{
		}

		public override object Deserialize(JObject json)
		{
			var result = base.Deserialize(json) as CustomForm;
			result.Definition = json.SelectToken("fields.definition").ToString();

			return result;
		}

		public override IEnumerable<JsonToSqlCustomDeserializer> CustomJsonToSqlDeserializers ()
		{
			yield return new JsonToSqlCustomDeserializer ("Definition", DefinitionAsString);
		}

		/// <summary>
		/// Reads "definition" from the fields object that GetInsertArguments passes in, not from
		/// the whole record.
		/// </summary>
		private string DefinitionAsString(JObject obj)
		{
			return obj["definition"].ToString();
		}
	}
}
