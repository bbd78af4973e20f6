namespace Ixnovik.Core.Messages
{
	/// <summary>
	/// Change notice for a company; Created tells a new record from an update.
	/// </summary>
	public class CompanyMessage : BaseModelMessage
	{
		public CompanyMessage(DataModel.Company company, bool created)
			: base(company, created)
		{
		}
	}
}
