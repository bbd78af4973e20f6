/*
 * Typed model message for a tag attribution. Its Sender property hides the base property and casts
 * the base sender back to TagAttribution.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.DataModel;

namespace Ixnovik.Core.Messages
{
	public class TagAttributionMessage : BaseModelMessage
	{
		public new DataModel.TagAttribution Sender => (DataModel.TagAttribution)base.Sender;

		public TagAttributionMessage(DataModel.TagAttribution tagAttribution, bool created)
			: base(tagAttribution, created)
		{
		}
	}
}
