/*
 * Adapts the generic reflection mapping for phones, which point to an address, company, contact or
 * user profile through a content_type/object_id pair instead of one key per relation. Deserialize
 * lets the base converter build the Phone first, and that converter ignores the pair.
 * DeserializeGenericRelation then copies object_id into the Global*Id property matching
 * content_type. Serialize lets the base write every field, and FixSerialization replaces the bare
 * relation keys with the pair. CustomJsonToSqlDeserializers gives the same rule per database
 * column via GetGenericRelationId.
 */
using System.Collections.Generic;
using Cirrious.CrossCore;
using Ixnovik.Core.DataModel;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
    public class PhoneRemoteModel : RemoteModel<Phone>
    {
        public PhoneRemoteModel(string remoteResourceName)
            : base(remoteResourceName)
        {
        }

        public override object Deserialize(JObject json)
        {
            // The base step must come first, since it creates or loads the entity and fills
            // everything except the pair.
            var result = (Phone)base.Deserialize(json);
            this.DeserializeGenericRelation(json, result);

            return result;
        }

        private void DeserializeGenericRelation(JObject json, Phone result)
        {
            var relationContentType = json["fields"].GetString("content_type");
            var relationId = json["fields"].GetInt("object_id");

            // Example: content_type "crm.contact" with object_id 7 sets GlobalContactId to 7 and
            // nothing else here.
            switch (relationContentType)
            {
                case "crm.address":
                    result.GlobalAddressId = relationId;
                    break;
                case "crm.company":
                    result.GlobalCompanyId = relationId;
                    break;
                case "crm.contact":
                    result.GlobalContactId = relationId;
                    break;
                case "common.userprofile":
                    result.GlobalUserProfileId = relationId;
                    break;
                default:
                    // An unknown type is only logged, and the phone is returned without a relation
                    // id from this step.
                    Mvx.Warning("Unexpected content type `{0}`.", relationContentType);
                    break;
            }
        }

        public override IEnumerable<JsonToSqlCustomDeserializer> CustomJsonToSqlDeserializers()
        {
            // Each lambda yields object_id only when content_type equals its own type and 0
            // otherwise, so for a known type exactly one column gets the id.
            yield return new JsonToSqlCustomDeserializer("GlobalAddressId", (fields) => GetGenericRelationId(fields, "crm.address"));
            yield return new JsonToSqlCustomDeserializer("GlobalCompanyId", (fields) => GetGenericRelationId(fields, "crm.company"));
            yield return new JsonToSqlCustomDeserializer("GlobalContactId", (fields) => GetGenericRelationId(fields, "crm.contact"));
            yield return new JsonToSqlCustomDeserializer("GlobalUserProfileId", (fields) => GetGenericRelationId(fields, "common.userprofile"));
        }

        public override JObject Serialize(object obj)
        {
            // This type check precedes the cast in FixSerialization, so a wrong argument raises
            // ArgumentException.
            if (!(obj is Phone))
                throw new System.ArgumentException();

            var json = base.Serialize(obj);
            this.FixSerialization((Phone)obj, json);

            return json;
        }

        private void FixSerialization(Phone phone, JObject json)
        {
            var fields = (JObject)json["fields"];

            // Only positive ids are rewritten. Blocks run in order, so with several positive ids
            // all their bare keys are dropped, but content_type and object_id end up holding the
            // last one: user profile, then contact, then company, then address.
            if (phone.GlobalAddressId > 0)
            {
                fields.Remove("address");
                fields["content_type"] = "crm.address";
                fields["object_id"] = phone.GlobalAddressId;
            }

            if (phone.GlobalCompanyId > 0)
            {
                fields.Remove("company");
                fields["content_type"] = "crm.company";
                fields["object_id"] = phone.GlobalCompanyId;
            }

            if (phone.GlobalContactId > 0)
            {
                fields.Remove("contact");
                fields["content_type"] = "crm.contact";
                fields["object_id"] = phone.GlobalContactId;
            }

            if (phone.GlobalUserProfileId > 0)
            {
                // The key removed here is the one the converter derives from GlobalUserProfileId
                // after stripping Global and Id.
                fields.Remove("user_profile");
                fields["content_type"] = "common.userprofile";
                fields["object_id"] = phone.GlobalUserProfileId;
            }
        }
    }
}
