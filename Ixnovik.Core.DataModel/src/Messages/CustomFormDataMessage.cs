/*
 * Model message for custom form data; its Sender stays untyped.
 */
namespace Ixnovik.Core.Messages
{
	public class CustomFormDataMessage : BaseModelMessage
	{
		public CustomFormDataMessage(DataModel.CustomFormData model, bool created)
			: base(model, created)
		{
		}
	}
}
