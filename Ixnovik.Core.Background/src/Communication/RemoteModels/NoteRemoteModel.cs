/*
 * Adapts the generic reflection mapping for notes, whose link to a company, opportunity or
 * appointment travels as a content_type/object_id pair rather than a per-relation key. When
 * reading, the base converter fills the ordinary fields and skips those two keys;
 * DeserializeGenericRelation then stores object_id in the single Global*Id property that
 * content_type names. When writing, FixSerialization rewrites the base output so the relation goes
 * out as that pair. CustomJsonToSqlDeserializers exposes the same mapping column by column through
 * GetGenericRelationId.
 */
using System.Collections.Generic;
using Cirrious.CrossCore;
using Ixnovik.Core.DataModel;
using Newtonsoft.Json.Linq;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
    public class NoteRemoteModel : RemoteModel<Note>
    {
        public NoteRemoteModel(string remoteResourceName)
            : base(remoteResourceName)
        {
        }

        public override object Deserialize(JObject json)
        {
            // The base call must run first: it creates or loads the Note and sets GlobalId and
            // plain fields, and the relation is layered on top.
            var result = (Note)base.Deserialize(json);
            this.DeserializeGenericRelation(json, result);

            return result;
        }

        private void DeserializeGenericRelation(JObject json, Note result)
        {
            var relationContentType = json["fields"].GetString("content_type");
            var relationId = json["fields"].GetInt("object_id");

            // Example: content_type "crm.opportunity" with object_id 12 sets GlobalOpportunityId
            // to 12 and leaves the other two ids as the base step left them.
            switch (relationContentType)
            {
                case "crm.company":
                    result.GlobalCompanyId = relationId;
                    break;
                case "crm.opportunity":
                    result.GlobalOpportunityId = relationId;
                    break;
                case "calendr.appointment":
                    result.GlobalAppointmentId = relationId;
                    break;
                default:
                    // An unrecognised type is only logged, and the note is still returned with no
                    // relation id from this step.
                    Mvx.Warning("Unexpected content type `{0}`.", relationContentType);
                    break;
            }
        }

        public override IEnumerable<JsonToSqlCustomDeserializer> CustomJsonToSqlDeserializers()
        {
            // Each entry pairs a column with a lambda that returns object_id when content_type
            // matches that column's type and 0 otherwise, so at most one of the three columns
            // receives the id.
            yield return new JsonToSqlCustomDeserializer("GlobalCompanyId", (fields) => GetGenericRelationId(fields, "crm.company"));
            yield return new JsonToSqlCustomDeserializer("GlobalOpportunityId", (fields) => GetGenericRelationId(fields, "crm.opportunity"));
            yield return new JsonToSqlCustomDeserializer("GlobalAppointmentId", (fields) => GetGenericRelationId(fields, "calendr.appointment"));
        }

        public override JObject Serialize(object obj)
        {
            // This check runs before the cast in FixSerialization, so a wrong type fails with
            // ArgumentException.
            if (!(obj is Note))
                throw new System.ArgumentException();

            var json = base.Serialize(obj);
            this.FixSerialization((Note)obj, json);

            return json;
        }

        private void FixSerialization(Note note, JObject json)
        {
            var fields = (JObject)json["fields"];

            // The base converter writes a positive Global*Id under a bare relation key, and each
            // block swaps the key it removes for the pair. The blocks run in order, so when
            // several ids are positive, all their bare keys are removed and the last one wins:
            // opportunity over company over appointment.
            if (note.GlobalAppointmentId > 0)
            {
                fields.Remove("appointment");
                fields["content_type"] = "calendr.appointment";
                fields["object_id"] = note.GlobalAppointmentId;
            }

            if (note.GlobalCompanyId > 0)
            {
                fields.Remove("company");
                fields["content_type"] = "crm.company";
                fields["object_id"] = note.GlobalCompanyId;
            }

            if (note.GlobalOpportunityId > 0)
            {
                fields.Remove("opportunity");
                fields["content_type"] = "crm.opportunity";
                fields["object_id"] = note.GlobalOpportunityId;
            }
        }
    }
}
