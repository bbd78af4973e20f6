// Stand-in for MvvmCross 3's File plugin (Cirrious.MvvmCross.Plugins.File): a file store on
// System.IO, with every relative path taken under one data folder.
using System;
using System.Collections.Generic;
using System.IO;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.Plugins.File
{
    public interface IMvxFileStore
    {
        bool TryReadTextFile(string path, out string contents);
        void WriteFile(string path, string contents);
        bool Exists(string path);
        void EnsureFolderExists(string folderPath);
        string PathCombine(string items0, string items1);
        string NativePath(string path);
        void DeleteFile(string path);
        IEnumerable<string> GetFilesIn(string folderPath);
    }

    public class MvxFileStore : IMvxFileStore
    {
        /// <summary>
        /// The environment variable that, when set, names the data folder.
        /// </summary>
        public const string RootFolderVariable = "MVX_DATA_FOLDER";

        public MvxFileStore(string rootFolder)
        {
            RootFolder = Path.GetFullPath(rootFolder);
        }

        public string RootFolder { get; private set; }

        /// <summary>
        /// The data folder named by MVX_DATA_FOLDER, else a "data" folder beside the program.
        /// </summary>
        public static string DefaultRootFolder
        {
            get
            {
                var configured = Environment.GetEnvironmentVariable(RootFolderVariable);
                return string.IsNullOrEmpty(configured) ? Path.Combine(AppContext.BaseDirectory, "data") : configured;
            }
        }

        public bool TryReadTextFile(string path, out string contents)
        {
            var fullPath = NativePath(path);
            if (!System.IO.File.Exists(fullPath))
            {
                contents = null;
                return false;
            }
            contents = System.IO.File.ReadAllText(fullPath);
            return true;
        }

        public void WriteFile(string path, string contents)
        {
            System.IO.File.WriteAllText(NativePath(path), contents);
        }

        public bool Exists(string path)
        {
            return System.IO.File.Exists(NativePath(path));
        }

        public void EnsureFolderExists(string folderPath)
        {
            Directory.CreateDirectory(NativePath(folderPath));
        }

        public string PathCombine(string items0, string items1)
        {
            return Path.Combine(items0, items1);
        }

        /// <summary>
        /// A relative path is taken under the data folder; a full path stays as it is.
        /// </summary>
        public string NativePath(string path)
        {
            return Path.GetFullPath(Path.Combine(RootFolder, path));
        }

        public void DeleteFile(string path)
        {
            System.IO.File.Delete(NativePath(path));
        }

        public IEnumerable<string> GetFilesIn(string folderPath)
        {
            return Directory.GetFiles(NativePath(folderPath));
        }
    }

    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            var store = new MvxFileStore(MvxFileStore.DefaultRootFolder);
            Directory.CreateDirectory(store.RootFolder);
            Mvx.RegisterSingleton<IMvxFileStore>(store);
        }
    }
}
