namespace Cyroto.MvxPlugins.IO.Core
{
    /// <summary>
    /// Directory operations; the Android implementation is DirectoryWrapper. No caller uses a
    /// member yet.
    /// </summary>
    public interface IDirectory
    {
    }
}
