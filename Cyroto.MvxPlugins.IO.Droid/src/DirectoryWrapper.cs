using Cyroto.MvxPlugins.IO.Core;

namespace Cyroto.MvxPlugins.IO.Droid
{
	/// <summary>
	/// Directory operations; IDirectory declares none that a caller uses.
	/// </summary>
	public class DirectoryWrapper : IDirectory
	{
	}
}
