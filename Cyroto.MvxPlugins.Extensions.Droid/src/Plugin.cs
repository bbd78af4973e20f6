/*
 * Registers one StringExtensions instance as the IStringExtensions singleton when MvvmCross loads
 * this plugin.
 */
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Cyroto.MvxPlugins.Extensions.Core;

namespace Cyroto.MvxPlugins.Extensions.Droid
{
	public class Plugin : IMvxPlugin
	{
		public void Load()
		{
			Mvx.RegisterSingleton<IStringExtensions>(new StringExtensions());
		}
	}
}
