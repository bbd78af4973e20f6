/*
 * Registers HttpWebRequestWrapper as the IHttpWebRequest implementation when MvvmCross loads the
 * plugin, so each resolve yields a fresh single-use instance.
 */
using Cyroto.MvxPlugins.Net.Core;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;

namespace Cyroto.MvxPlugins.Net.Droid
{
	public class Plugin : IMvxPlugin
	{
		public void Load ()
		{
			Mvx.RegisterType<IHttpWebRequest, HttpWebRequestWrapper>();
		}
	}
}
