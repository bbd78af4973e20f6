// Stand-in for MvvmCross 3's DownloadCache plugin (Cirrious.MvvmCross.Plugins.DownloadCache): the file
// downloader contract and the plugin loader, whose platform part registers the downloader.
using System;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.Plugins.DownloadCache
{
    public interface IMvxHttpFileDownloader
    {
        void RequestDownload(string url, string downloadPath, Action success, Action<Exception> error);
    }

    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        /// <summary>
        /// Downloads land in the file store, so the File plugin comes first.
        /// </summary>
        public void EnsureLoaded()
        {
            var manager = Mvx.Resolve<IMvxPluginManager>();
            manager.EnsurePluginLoaded<File.PluginLoader>();
            manager.EnsurePlatformAdaptionLoaded<PluginLoader>();
        }
    }
}
