/*
 * Checks a form-data media record in three ways. IsValid needs the loaded Account and FormData
 * objects, CanPublish needs nonzero global account and form-data ids, and CanReceive needs the
 * matching nonzero local ids. Each method returns false at the first missing link, and a zero id
 * counts as not set.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class CustomFormDataMediaIntegrityCheck : ITypedIntegrityCheck<CustomFormDataMedia>
    {
        public bool IsValid(CustomFormDataMedia customFormMedia)
        {
            if (customFormMedia.Account == null)
            {
                return false;
            }
            if (customFormMedia.FormData == null)
            {
                return false;
            }
            return true;
        }
        
        public bool CanPublish(CustomFormDataMedia customFormMedia)
        {
            if (customFormMedia.GlobalAccountId == 0)
            {
                return false;
            }
            if (customFormMedia.GlobalFormDataId == 0)
            {
                return false;
            }
            return true;
        }

        public bool CanReceive(CustomFormDataMedia customFormMedia)
        {
            if (customFormMedia.LocalAccountId == 0)
            {
                return false;
            }
            if (customFormMedia.LocalFormDataId == 0)
            {
                return false;
            }
            return true;
        }
    }
}
