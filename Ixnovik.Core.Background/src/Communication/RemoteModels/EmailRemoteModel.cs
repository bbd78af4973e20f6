/*
 * Maps Email records whose owner is a generic relation: the server sends a content_type and
 * object_id pair, and locally that pair becomes one of four Global…Id properties. Deserialize and
 * the custom SQL deserializers read the pair on the way in. Serialize writes the pair back in
 * place of the per-type foreign key fields that the base serialization produces.
 */
using System;
using Ixnovik.Core.DataModel;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Cirrious.CrossCore;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
	public class EmailRemoteModel : RemoteModel<Email>
	{
		public EmailRemoteModel(string remoteResourceName) : base(remoteResourceName){ }

		public override object Deserialize(JObject json)
		{
			var result = (Email)base.Deserialize (json);
			DeserializeGenericRelation (json, result);
			return result;
		}

		private void DeserializeGenericRelation(JObject json, Email result)
		{
			// An unknown content_type only logs a warning and leaves all four ids as the base
			// deserialization left them.
			string type = json ["fields"].GetString ("content_type");
			int id = json ["fields"].GetInt ("object_id");

			switch (type) {
			case "crm.address":
				result.GlobalAddressId = id;
				break;
			case "crm.company":
				result.GlobalCompanyId = id;
				break;
			case "crm.contact":
				result.GlobalContactId = id;
				break;
			case "common.userprofile":
				result.GlobalUserProfileId = id;
				break;
			default:
				Mvx.Warning ("Unexpected content type `{0}`.", type);
				break;
			}
		}

		/// <summary>
		/// Each column name equals an Email property name, so the generic mapping skips these four
		/// columns. Each value comes from GetGenericRelationId, called with that column's content
		/// type.
		/// </summary>
		public override IEnumerable<JsonToSqlCustomDeserializer> CustomJsonToSqlDeserializers ()
		{
			yield return new JsonToSqlCustomDeserializer ("GlobalAddressId", (fields) => {
				return GetGenericRelationId (fields, "crm.address");
			});
			yield return new JsonToSqlCustomDeserializer ("GlobalCompanyId", (fields) => {
				return GetGenericRelationId (fields, "crm.company");
			});
			yield return new JsonToSqlCustomDeserializer ("GlobalContactId", (fields) => {
				return GetGenericRelationId (fields, "crm.contact");
			});
			yield return new JsonToSqlCustomDeserializer ("GlobalUserProfileId", (fields) => {
				return GetGenericRelationId (fields, "common.userprofile");
			});
		}

		public override JObject Serialize(object obj)
		{
			if (obj is Email)
			{
				var result = base.Serialize (obj);
				FixSerialization ((Email)obj, result);
				return result;
			}
			throw new ArgumentException();
		}

		private void FixSerialization(Email email, JObject json)
		{
			// Because the generic relations could be mapped to different objecs in remote the serialization
			// provided by the base.Serialize() is not useful and we have to add the appropriate foreign
			// keys ourselves.
			var fields = (JObject)json ["fields"];

			// The checks run in the order address, company, contact, user profile, and a later
			// match overwrites content_type and object_id. For example GlobalCompanyId 5 and
			// GlobalContactId 9 give crm.contact with object_id 9, and both the company and
			// contact keys are removed.
			if (email.GlobalAddressId > 0)
			{
				fields.Remove ("address");
				fields ["content_type"] = "crm.address";
				fields ["object_id"] = email.GlobalAddressId;
			}

			if (email.GlobalCompanyId > 0)
			{
				fields.Remove ("company");
				fields ["content_type"] = "crm.company";
				fields ["object_id"] = email.GlobalCompanyId;
			}

			if (email.GlobalContactId > 0)
			{
				fields.Remove ("contact");
				fields ["content_type"] = "crm.contact";
				fields ["object_id"] = email.GlobalContactId;
			}

			if (email.GlobalUserProfileId > 0)
			{
				fields.Remove ("user_profile");
				fields ["content_type"] = "common.userprofile";
				fields ["object_id"] = email.GlobalUserProfileId;
			}
		}
	}
}
