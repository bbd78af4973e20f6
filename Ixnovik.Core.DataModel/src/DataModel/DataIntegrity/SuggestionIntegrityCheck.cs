/*
 * Checks a suggestion through four links: the account, the SuggestedTo target, the company and the
 * address. IsValid needs the four objects loaded, CanPublish needs the four global ids nonzero,
 * and CanReceive needs the four local ids nonzero. None of the four links is optional.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class SuggestionIntegrityCheck : ITypedIntegrityCheck<Suggestion>
    {
        public bool IsValid(Suggestion suggestion)
        {
            if (suggestion.Account == null)
            {
                return false;
            }

            if (suggestion.SuggestedTo == null)
            {
                return false;
            }

            if (suggestion.Company == null)
            {
                return false;
            }

            if (suggestion.Address == null)
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(Suggestion suggestion)
        {
            if (suggestion.GlobalAccountId == 0)
            {
                return false;
            }

            // The global checks run in the order account, address, company, SuggestedTo, which
            // differs from IsValid. The result is the same because every link is required.
            if (suggestion.GlobalAddressId == 0)
            {
                return false;
            }

            if (suggestion.GlobalCompanyId == 0)
            {
                return false;
            }

            if (suggestion.GlobalSuggestedToId == 0)
            {
                return false;
            }

            return true;
        }

        public bool CanReceive(Suggestion suggestion)
        {
            if (suggestion.LocalAccountId == 0)
            {
                return false;
            }

            if (suggestion.LocalAddressId == 0)
            {
                return false;
            }

            if (suggestion.LocalCompanyId == 0)
            {
                return false;
            }

            if (suggestion.LocalSuggestedToId == 0)
            {
                return false;
            }

            return true;
        }
    }
}
