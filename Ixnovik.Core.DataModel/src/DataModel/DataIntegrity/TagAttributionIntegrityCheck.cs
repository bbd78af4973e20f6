/*
 * Checks a tag attribution. IsValid and CanReceive look only at the tag link, as a loaded object
 * or a local id. CanPublish also needs a nonzero global tag id and a global id for at least one
 * target among company, opportunity and user profile.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class TagAttributionIntegrityCheck : ITypedIntegrityCheck<TagAttribution>
    {
        public bool IsValid(TagAttribution tagAttribution)
        {
            if (tagAttribution.Tag == null)
            {
                return false;
            }
            return true;
        }

        public bool CanPublish(TagAttribution tagAttribution)
        {
            if (tagAttribution.GlobalCompanyId == 0 && tagAttribution.GlobalOpportunityId == 0 && tagAttribution.GlobalUserProfileId == 0)
            {
                return false;
            }

            if (tagAttribution.GlobalTagId == 0)
            {
                return false;
            }

            return true;
        }

        public bool CanReceive(TagAttribution tagAttribution)
        {
            if (tagAttribution.LocalTagId == 0)
            {
                return false;
            }
            return true;
        }
    }
}
