/*
 * When the plugin loads, one FileWrapper and one DirectoryWrapper are registered as singletons for
 * Core.IFile and Core.IDirectory.
 */
using Cirrious.CrossCore.Plugins;
using Cirrious.CrossCore;

namespace Cyroto.MvxPlugins.IO.Droid
{
	public class Plugin : IMvxPlugin
	{
		public void Load ()
		{
			Mvx.RegisterSingleton<Core.IFile> (new FileWrapper ());
			Mvx.RegisterSingleton<Core.IDirectory>(new DirectoryWrapper());
		}
	}
}
