/*
 * Messenger message that carries a model as its sender, along with the created flag the caller
 * passed.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.DataModel;

namespace Ixnovik.Core.Messages
{
	public class BaseModelMessage : MvxMessage
	{
		public bool Created{ get; private set; }

		public BaseModelMessage (IDualPrimaryKey model, bool created) : base (model)
		{
			Created = created;
		}
	}
}
