
/*
 * Integrity rules for CustomFormData: valid with Account and Form loaded, and publishable or
 * receivable when the account and form ids on that side are both nonzero.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
	public class CustomFormDataIntegrityCheck : ITypedIntegrityCheck<CustomFormData>
	{
		public bool IsValid(CustomFormData customFormData)
		{
			if (customFormData.Account == null) {
				return false;
			}

			if (customFormData.Form == null) {
				return false;
			}

			return true;
		}

		public bool CanPublish (CustomFormData customFormData)
		{
			if (customFormData.GlobalAccountId == 0) {
				return false;
			}

			if (customFormData.GlobalFormId == 0) {
				return false;
			}

			return true;
		}

		public bool CanReceive (CustomFormData customFormData)
		{
			if (customFormData.LocalAccountId == 0) {
				return false;
			}

			if (customFormData.LocalFormId == 0) {
				return false;
			}

			return true;
		}
	}
}
