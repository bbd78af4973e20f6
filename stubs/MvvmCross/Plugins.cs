// Stand-in for MvvmCross 3's Cirrious.CrossCore.Plugins: plugin loaders and the plugin manager, which
// loads a plugin's platform part, the type `Plugin` in the namespace `<loader's namespace>.Droid`.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore.Exceptions;

namespace Cirrious.CrossCore.Plugins
{
    public interface IMvxPluginLoader
    {
        void EnsureLoaded();
    }

    public interface IMvxPlugin
    {
        void Load();
    }

    public interface IMvxPluginManager
    {
        void EnsurePluginLoaded<TLoader>() where TLoader : IMvxPluginLoader;
        void EnsurePlatformAdaptionLoaded<TLoader>() where TLoader : IMvxPluginLoader;
    }

    public class MvxPluginManager : IMvxPluginManager
    {
        public const string PlatformSuffix = "Droid";

        private readonly object loadLock = new object();
        private readonly HashSet<Type> loadedPlugins = new HashSet<Type>();
        private readonly HashSet<Type> loadedAdaptions = new HashSet<Type>();

        /// <summary>
        /// Folder searched for a platform assembly that is not loaded yet.
        /// </summary>
        public string AssemblyFolder { get; set; } = AppContext.BaseDirectory;

        /// <summary>
        /// Runs the loader's EnsureLoaded once, taking its static Instance where it has one.
        /// </summary>
        public void EnsurePluginLoaded<TLoader>() where TLoader : IMvxPluginLoader
        {
            lock (loadLock)
            {
                if (!loadedPlugins.Add(typeof(TLoader)))
                    return;
            }
            var instanceField = typeof(TLoader).GetField("Instance", BindingFlags.Public | BindingFlags.Static);
            // A loader without a public static Instance field is built here with its parameterless
            // constructor, which MvvmCross's plugin manager does not do.
            var loader = instanceField != null
                ? (IMvxPluginLoader)instanceField.GetValue(null)
                : (IMvxPluginLoader)Activator.CreateInstance(typeof(TLoader));
            loader.EnsureLoaded();
        }

        public void EnsurePlatformAdaptionLoaded<TLoader>() where TLoader : IMvxPluginLoader
        {
            lock (loadLock)
            {
                if (loadedAdaptions.Contains(typeof(TLoader)))
                    return;
                var pluginTypeName = typeof(TLoader).Namespace + "." + PlatformSuffix + ".Plugin";
                var pluginType = FindLoadedType(pluginTypeName) ?? LoadTypeFromFolder(typeof(TLoader).Namespace, pluginTypeName);
                if (pluginType == null)
                    throw new MvxException("Could not find the platform plugin " + pluginTypeName);
                var plugin = (IMvxPlugin)Activator.CreateInstance(pluginType);
                plugin.Load();
                loadedAdaptions.Add(typeof(TLoader));
            }
        }

        private static Type FindLoadedType(string fullName)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                            .Select(a => a.GetType(fullName, false))
                            .FirstOrDefault(t => t != null);
        }

        /// <summary>
        /// Loads the assemblies of the folder whose name starts with the plugin's namespace or that
        /// are platform assemblies, and looks for the plugin type in them.
        /// </summary>
        private Type LoadTypeFromFolder(string pluginNamespace, string fullName)
        {
            if (string.IsNullOrEmpty(AssemblyFolder) || !Directory.Exists(AssemblyFolder))
                return null;
            var loadedNames = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            var candidates = Directory.GetFiles(AssemblyFolder, "*.dll")
                                      .Where(f => Path.GetFileNameWithoutExtension(f).StartsWith(pluginNamespace, StringComparison.Ordinal)
                                                  || Path.GetFileNameWithoutExtension(f).EndsWith("." + PlatformSuffix, StringComparison.Ordinal))
                                      .OrderBy(f => Path.GetFileNameWithoutExtension(f) == pluginNamespace + "." + PlatformSuffix ? 0 : 1);
            foreach (var file in candidates)
            {
                if (loadedNames.Contains(Path.GetFileNameWithoutExtension(file)))
                    continue;
                Assembly assembly;
                try
                {
                    assembly = Assembly.Load(AssemblyName.GetAssemblyName(file));
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                var type = assembly.GetType(fullName, false);
                if (type != null)
                    return type;
            }
            return null;
        }
    }
}
