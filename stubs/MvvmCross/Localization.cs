// Stand-in for MvvmCross 3's Cirrious.MvvmCross.Localization (text provider and language binder)
// and its JsonLocalisation plugin: a text provider built from JSON resource files of key/text
// pairs, keyed by namespace, type and name.
using System.Collections.Generic;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Localization;
using Cirrious.MvvmCross.Plugins.Json;
using Cirrious.MvvmCross.Plugins.ResourceLoader;

namespace Cirrious.MvvmCross.Localization
{
    public interface IMvxTextProvider
    {
        string GetText(string namespaceKey, string typeKey, string name);
    }

    public interface IMvxLanguageBinder
    {
        string GetText(string entryKey);
    }

    /// <summary>
    /// Reads the texts of one namespace and type from the registered text provider.
    /// </summary>
    public class MvxLanguageBinder : IMvxLanguageBinder
    {
        private readonly string namespaceName;
        private readonly string typeName;

        public MvxLanguageBinder(string namespaceName = null, string typeName = null)
        {
            this.namespaceName = namespaceName;
            this.typeName = typeName;
        }

        public string GetText(string entryKey)
        {
            return Mvx.Resolve<IMvxTextProvider>().GetText(namespaceName, typeName, entryKey);
        }
    }
}

namespace Cirrious.MvvmCross.Plugins.JsonLocalisation
{
    public interface IMvxTextProviderBuilder
    {
        IMvxTextProvider TextProvider { get; }
        void LoadResources(string whichLocalisationFolder);
    }

    public class MvxDictionaryTextProvider : IMvxTextProvider
    {
        private readonly Dictionary<string, string> entries = new Dictionary<string, string>();

        public void AddOrReplace(string namespaceKey, string typeKey, string name, string text)
        {
            entries[Key(namespaceKey, typeKey, name)] = text;
        }

        /// <summary>
        /// A name without a text is given back as it is, with a warning.
        /// </summary>
        public string GetText(string namespaceKey, string typeKey, string name)
        {
            string text;
            if (entries.TryGetValue(Key(namespaceKey, typeKey, name), out text))
                return text;
            Mvx.Warning("Text not found: {0}.{1}.{2}", namespaceKey, typeKey, name);
            return name;
        }

        private static string Key(string namespaceKey, string typeKey, string name)
        {
            return namespaceKey + "|" + typeKey + "|" + name;
        }
    }

    /// <summary>
    /// Loads "root/file.json" for each resource file, then lets "root/folder/file.json" of the
    /// chosen localisation folder replace its texts.
    /// </summary>
    public abstract class MvxTextProviderBuilder : IMvxTextProviderBuilder
    {
        private readonly string generalNamespaceKey;
        private readonly string rootFolderForResources;
        private readonly MvxDictionaryTextProvider textProvider = new MvxDictionaryTextProvider();

        protected MvxTextProviderBuilder(string generalNamespaceKey, string rootFolderForResources)
        {
            this.generalNamespaceKey = generalNamespaceKey;
            this.rootFolderForResources = rootFolderForResources;
        }

        /// <summary>
        /// Type key to file name (without ".json").
        /// </summary>
        protected abstract IDictionary<string, string> ResourceFiles { get; }

        public IMvxTextProvider TextProvider
        {
            get { return textProvider; }
        }

        public void LoadResources(string whichLocalisationFolder)
        {
            foreach (var file in ResourceFiles)
            {
                LoadFile(file.Key, rootFolderForResources + "/" + file.Value + ".json");
                if (!string.IsNullOrEmpty(whichLocalisationFolder))
                    LoadFile(file.Key, rootFolderForResources + "/" + whichLocalisationFolder + "/" + file.Value + ".json");
            }
        }

        private void LoadFile(string typeKey, string path)
        {
            var loader = Mvx.Resolve<IMvxResourceLoader>();
            if (!loader.ResourceExists(path))
            {
                Mvx.Trace("Text resource not found: {0}", path);
                return;
            }
            var texts = Mvx.Resolve<IMvxJsonConverter>().DeserializeObject<Dictionary<string, string>>(loader.GetTextResource(path));
            foreach (var text in texts)
                textProvider.AddOrReplace(generalNamespaceKey, typeKey, text.Key, text.Value);
        }
    }

    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        /// <summary>
        /// The text provider reads its files through the Json and ResourceLoader plugins.
        /// </summary>
        public void EnsureLoaded()
        {
            var manager = Mvx.Resolve<IMvxPluginManager>();
            manager.EnsurePluginLoaded<Json.PluginLoader>();
            manager.EnsurePluginLoaded<ResourceLoader.PluginLoader>();
        }
    }
}
