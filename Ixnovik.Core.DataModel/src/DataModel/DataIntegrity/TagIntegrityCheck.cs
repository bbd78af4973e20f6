/*
 * Checks a tag through its account and its CreatedBy user. IsValid needs both objects loaded,
 * CanPublish needs both global ids nonzero, and CanReceive needs both local ids nonzero. Each
 * method tests the account first and returns false at the first gap.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class TagIntegrityCheck : ITypedIntegrityCheck<Tag>
    {
        public bool IsValid(Tag tag)
        {
            if (tag.Account == null)
            {
                return false;
            }

            if (tag.CreatedBy == null)
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(Tag tag)
        {
            if (tag.GlobalAccountId == 0)
            {
                return false;
            }

            if (tag.GlobalCreatedById == 0)
            {
                return false;
            }

            return true;
        }

        public bool CanReceive(Tag tag)
        {
            if (tag.LocalAccountId == 0)
            {
                return false;
            }

            if (tag.LocalCreatedById == 0)
            {
                return false;
            }

            return true;
        }
    }
}
