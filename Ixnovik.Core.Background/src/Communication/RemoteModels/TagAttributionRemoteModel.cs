/*
 * Converts tag attributions between JSON and the local model. The JSON names a tag plus a generic
 * object_id, while the local row holds separate company, opportunity and user profile global ids.
 * Which id receives object_id depends on the flags of the referenced tag, which TagRemoteModel
 * sets from the tag's applicable_to. Serialize reverses this by folding whichever ids are positive
 * back into object_id.
 */
using Cirrious.CrossCore;
using Ixnovik.Core.DataModel;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
    public class TagAttributionRemoteModel : RemoteModel<TagAttribution>
    {
        public TagAttributionRemoteModel(string remoteResourceName) : base(remoteResourceName) { }

        public override object Deserialize(JObject json)
        {
            var result = (TagAttribution)base.Deserialize(json);

            DeserializeGenericRelation(json, result);

            return result;
        }

        private void DeserializeGenericRelation(JObject json, TagAttribution result)
        {
            // The tag is looked up in the local database, so tags must be stored before their
            // attributions are read; if it is missing, an error is logged and no id is set.
            var tagId = json["fields"].GetInt("tag");

            var tag = Db.GetByGlobalId<Tag>(tagId);
            if (tag == null)
            {
                Mvx.Error("Tag gid:`{0}` not found.", tagId);
                return;
            }

            // Flags are checked in the order company, opportunity, salesman, and only the first
            // true one receives object_id.
            if (tag.ApplicableToCompany)
            {
                result.GlobalCompanyId = json["fields"].GetInt("object_id");
            }
            else if (tag.ApplicableToOpportunity)
            {
                result.GlobalOpportunityId = json["fields"].GetInt("object_id");
            }
            else if (tag.ApplicableToSalesman)
            {
                result.GlobalUserProfileId = json["fields"].GetInt("object_id");
            }
            else
            {
                Mvx.Warning("Tag gid:`{0}` not applicable to any model.", tagId);
            }
        }

        public override IEnumerable<JsonToSqlCustomDeserializer> CustomJsonToSqlDeserializers()
        {
            // Because this is an iterator, Tag.GetAll runs when enumeration starts, and all three
            // deserializers share that one list of tags.
            var AllTags = Tag.GetAll();

            var deserializeGenericRelation = new Func<JObject, string, object> ( (fields, content_type) =>
            {
                var tagGlobalId = fields.GetInt("tag");

                var relatedTag = AllTags.FirstOrDefault(t => t.GlobalId == tagGlobalId);
                if (relatedTag == null)
                {
                    Mvx.Error("Tag gid:`{0}` not found.", tagGlobalId);
                    return 0;
                }

                // A column gets object_id only when the tag applies to that column's content type;
                // every other case, including an unknown tag, yields 0. For a company tag with
                // object_id 42, GlobalCompanyId gets 42 and the other two get 0.
                if (relatedTag.ApplicableToCompany && content_type == "crm.company")
                {
                    return fields.GetInt("object_id");
                }
                else if (relatedTag.ApplicableToOpportunity && content_type == "crm.opportunity")
                {
                    return fields.GetInt("object_id");
                }
                else if (relatedTag.ApplicableToSalesman && content_type == "common.userprofile")
                {
                    return fields.GetInt("object_id");
                }
                else
                {
                    return 0;
                }
            });

            yield return new JsonToSqlCustomDeserializer("GlobalCompanyId", fields => deserializeGenericRelation(fields, "crm.company"));
            yield return new JsonToSqlCustomDeserializer("GlobalOpportunityId", fields => deserializeGenericRelation(fields, "crm.opportunity"));
            yield return new JsonToSqlCustomDeserializer("GlobalUserProfileId", fields => deserializeGenericRelation(fields, "common.userprofile"));
        }

        public override JObject Serialize(object obj)
        {
            // Any other type throws ArgumentException.
            if (obj is TagAttribution tagattrib)
            {
                var json = base.Serialize(obj);

                FixSerialization(tagattrib, json);

                return json;
            }
            else throw new ArgumentException();
        }

        private void FixSerialization(TagAttribution tagattrib, JObject json)
        {
            // For each positive id, its direct key is removed and object_id is set. If several are
            // positive, the last one wins: company 5 with user profile 9 sends object_id 9 and
            // drops both company and user_profile.
            var fields = (JObject)json["fields"];
            
            if (tagattrib.GlobalCompanyId > 0)
            {
                fields.Remove("company");
                fields["object_id"] = tagattrib.GlobalCompanyId;
            }

            if (tagattrib.GlobalOpportunityId > 0)
            {
                fields.Remove("opportunity");
                fields["object_id"] = tagattrib.GlobalOpportunityId;
            }

            if (tagattrib.GlobalUserProfileId > 0)
            {
                fields.Remove("user_profile");
                fields["object_id"] = tagattrib.GlobalUserProfileId;
            }
        }
    }
}
