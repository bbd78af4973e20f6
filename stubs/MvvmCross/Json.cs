// Stand-in for MvvmCross 3's Json plugin (Cirrious.MvvmCross.Plugins.Json), on Newtonsoft.Json,
// and its ResourceLoader plugin (Cirrious.MvvmCross.Plugins.ResourceLoader), which reads the app's
// bundled text resources from files under a resource folder.
using System;
using System.IO;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Newtonsoft.Json;

namespace Cirrious.MvvmCross.Plugins.Json
{
    public interface IMvxJsonConverter
    {
        T DeserializeObject<T>(string inputText);
        string SerializeObject(object toSerialise);
    }

    public class MvxJsonConverter : IMvxJsonConverter
    {
        public T DeserializeObject<T>(string inputText)
        {
            return JsonConvert.DeserializeObject<T>(inputText);
        }

        public string SerializeObject(object toSerialise)
        {
            return JsonConvert.SerializeObject(toSerialise);
        }
    }

    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            Mvx.RegisterSingleton<IMvxJsonConverter>(new MvxJsonConverter());
        }
    }
}

namespace Cirrious.MvvmCross.Plugins.ResourceLoader
{
    public interface IMvxResourceLoader
    {
        bool ResourceExists(string resourcePath);
        string GetTextResource(string resourcePath);
    }

    public class MvxFileResourceLoader : IMvxResourceLoader
    {
        public MvxFileResourceLoader(string resourceFolder)
        {
            ResourceFolder = resourceFolder;
        }

        public string ResourceFolder { get; private set; }

        public bool ResourceExists(string resourcePath)
        {
            return System.IO.File.Exists(Path.Combine(ResourceFolder, resourcePath));
        }

        public string GetTextResource(string resourcePath)
        {
            return System.IO.File.ReadAllText(Path.Combine(ResourceFolder, resourcePath));
        }
    }

    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        /// <summary>
        /// Resources are read from the program's folder; a platform may register its own loader.
        /// </summary>
        public void EnsureLoaded()
        {
            // Plain files under the program's folder are registered directly as the resource
            // loader. The library's loader instead loads a platform adaption that reads the app's
            // bundled resources.
            Mvx.RegisterSingleton<IMvxResourceLoader>(new MvxFileResourceLoader(AppContext.BaseDirectory));
        }
    }
}
