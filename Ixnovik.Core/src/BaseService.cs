using Cirrious.CrossCore;
using Ixnovik.Core.Shared;
using Cirrious.MvvmCross.Plugins.JsonLocalisation;
using Mirevo.MvxPlugins.Application;
using Ixnovik.Core.DataModel;

namespace Ixnovik.Core
{
	public class BaseService
	{
		/// <summary>
		/// Reads the user afresh from IxnovikInfo on every access; nothing is cached here.
		/// </summary>
		public static User GetUser {
			get {
				return IxnovikInfo.GetUser();
			}
		}
	}
}
