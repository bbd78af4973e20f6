/*
 * Typed model message for a company, whose Sender is cast back to Company.
 */
namespace Ixnovik.Core.Messages
{
	public class CompanyMessage : BaseModelMessage
	{
		public new DataModel.Company Sender => (DataModel.Company)base.Sender;

		public CompanyMessage(DataModel.Company company, bool created)
			: base(company, created)
		{
		}
	}
}
