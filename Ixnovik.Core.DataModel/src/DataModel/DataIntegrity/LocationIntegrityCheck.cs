/*
 * Ties a location's checks to its address alone. IsValid needs the Address object loaded,
 * CanPublish needs a nonzero global address id, and CanReceive needs a nonzero local one; no
 * account is checked.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class LocationIntegrityCheck : ITypedIntegrityCheck<Location>
    {
        public bool IsValid(Location location)
        {
            if (location.Address == null)
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(Location location)
        {
            if (location.GlobalAddressId == 0)
            {
                return false;
            }

            return true;
        }

        public bool CanReceive(Location location)
        {
            if (location.LocalAddressId == 0)
            {
                return false;
            }

            return true;
        }
    }
}
