/*
 * Maps CustomFormData records, keeping the nested data JSON as a string in Data for both object
 * deserialization and SQL insert arguments.
 */
using Ixnovik.Core.DataModel;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Cirrious.CrossCore;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
    public class CustomFormDataRemoteModel : RemoteModel<CustomFormData>
    {
        public CustomFormDataRemoteModel(string remoteSourceName) : base(remoteSourceName)
        {
        }

        public override object Deserialize(JObject json)
        {
            var result = base.Deserialize(json) as CustomFormData;
            // JToken.ToString() with no argument writes indented JSON, unlike the compact form the
            // achievement model stores.
            result.Data = json.SelectToken("fields.data").ToString();
            return result;
        }

        public override IEnumerable<JsonToSqlCustomDeserializer> CustomJsonToSqlDeserializers ()
        {
            // Named as the property, as CustomFormRemoteModel does: the base mapping skips a
            // property only when its name matches exactly.
            yield return new JsonToSqlCustomDeserializer ("Data", DefinitionAsString);
		}

        /// <summary>
        /// Gets the fields object, so it reads "data" without the "fields." prefix.
        /// </summary>
        private string DefinitionAsString(JObject obj)
        {
            return obj["data"].ToString();
        }
    }
}
