/*
 * Checks extra-info metadata. IsValid needs a loaded Account and a non-empty Name and
 * Specification, and CanReceive needs only a nonzero local account id. CanPublish always returns
 * false, so these records never pass a publish check.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class ExtraInfoMetadataIntegrityCheck : ITypedIntegrityCheck<ExtraInfoMetadata>
    {
        public bool IsValid(ExtraInfoMetadata meta)
        {
            if (meta.Account == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(meta.Name))
            {
                return false;
            }

            if (string.IsNullOrEmpty(meta.Specification))
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(ExtraInfoMetadata meta)
        {
            return false;
        }

        public bool CanReceive(ExtraInfoMetadata meta)
        {
            if (meta.LocalAccountId == 0)
            {
                return false;
            }

            return true;
        }
    }
}
