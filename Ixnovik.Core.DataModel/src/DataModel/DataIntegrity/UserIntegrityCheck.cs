/*
 * Accepts every user as valid, publishable and receivable without reading any field.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class UserIntegrityCheck : ITypedIntegrityCheck<User>
    {
        public bool IsValid(User user)
        {
            return true;
        }

        public bool CanPublish(User user)
        {
            return true;
        }

        public bool CanReceive(User user)
        {
            return true;
        }
    }
}
