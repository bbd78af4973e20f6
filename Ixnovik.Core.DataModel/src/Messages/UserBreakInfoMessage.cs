/*
 * Typed model message for user break information, whose Sender is cast back to UserBreakInfo.
 */
namespace Ixnovik.Core.Messages
{
	public class UserBreakInfoMessage : BaseModelMessage
	{
		public new DataModel.UserBreakInfo Sender => (DataModel.UserBreakInfo)base.Sender;

		public UserBreakInfoMessage(DataModel.UserBreakInfo breakInfo, bool created)
			: base(breakInfo, created)
		{
		}
	}
}
