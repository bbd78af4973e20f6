// Stands in for Android.Content and Android.Content.Res (Mono.Android): contexts and the assets folder.
using System;
using System.IO;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        static readonly Android.Content.Res.AssetManager SharedAssets = new Android.Content.Res.AssetManager();

        public virtual Android.Content.Res.AssetManager Assets { get { return SharedAssets; } }
    }

    public class ContextWrapper : Context
    {
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        /// <summary>The folder the assets are read from: the app's base directory's Assets/ unless set.</summary>
        public static string DefaultRootDirectory { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");

        string root;

        public string RootDirectory
        {
            get { return root ?? DefaultRootDirectory; }
            set { root = value; }
        }

        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(RootDirectory, fileName.Replace('/', Path.DirectorySeparatorChar)));
        }

        public string[] List(string path)
        {
            var dir = Path.Combine(RootDirectory, path ?? string.Empty);
            if (!Directory.Exists(dir))
            {
                return new string[0];
            }
            return Array.ConvertAll(Directory.GetFileSystemEntries(dir), Path.GetFileName);
        }
    }
}
