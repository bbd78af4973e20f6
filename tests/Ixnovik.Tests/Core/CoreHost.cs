/*
 * Registers in Mvx what core code resolves once the app has started. Start can be called before
 * every test: the text provider, built for "en" from resource files in the test binary's folder,
 * is built only on the first call and then reused. Settings, accent removal and the version proxy
 * are registered again on every call, so each test starts with empty settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Localization;
using Cirrious.MvvmCross.Plugins.Json;
using Cirrious.MvvmCross.Plugins.ResourceLoader;
using Cyroto.MvxPlugins.Extensions.Core;
using Ixnovik.Core;
using Mirevo.MvxPlugins.Application;
using Mirevo.MvxPlugins.Settings.Interfaces;

namespace Ixnovik.Tests.Core
{
    /// <summary>
    /// What core's jobs find registered once the app has started: the app's text (loaded as
    /// App.InitializeText loads it), and, standing in for the Android plugins, settings kept in
    /// memory (fresh for each test), accent removal and the app's version.
    /// </summary>
    public static class CoreHost
    {
        /// <summary>
        /// Serializes Start across test classes that run in parallel, so the text is built only
        /// once and registrations do not interleave.
        /// </summary>
        static readonly object Gate = new object();
        static IMvxTextProvider texts;

        public static void Start()
        {
            lock (Gate)
            {
                // A null texts means this is the first call; the resource loader and JSON
                // converter are registered before the text is loaded.
                if (texts == null)
                {
                    Mvx.RegisterSingleton<IMvxResourceLoader>(new MvxFileResourceLoader(AppContext.BaseDirectory));
                    Mvx.RegisterSingleton<IMvxJsonConverter>(new MvxJsonConverter());
                    var textProviderBuilder = new TextProviderBuilder();
                    textProviderBuilder.LoadResources("en");
                    texts = textProviderBuilder.TextProvider;
                }
                Mvx.RegisterSingleton<IMvxTextProvider>(texts);
                Mvx.RegisterSingleton<ISettings>(new MemorySettings());
                Mvx.RegisterSingleton<IStringExtensions>(new Accents());
                Mvx.RegisterSingleton<IApplication>(DispatchProxy.Create<IApplication, AppVersion>());
            }
        }

        class MemorySettings : ISettings
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();
            /// <summary>
            /// The stored object is cast to T, so reading a key with a type other than the one it
            /// was stored with throws InvalidCastException.
            /// </summary>
            public T GetValue<T>(string key, T defaultValue) => values.TryGetValue(key, out var v) ? (T)v : defaultValue;
            public void AddOrUpdateValue<T>(string key, T value) => values[key] = value;
            public bool Contains(string key) => values.ContainsKey(key);
            public void ClearAllValues() => values.Clear();
        }

        class Accents : IStringExtensions
        {
            /// <summary>
            /// FormD splits an accented letter into its base letter and combining marks, and the
            /// marks (NonSpacingMark) are dropped: "é" becomes "e" plus U+0301, which leaves "e".
            /// </summary>
            public string RemoveAccents(string text) => new string(text.Normalize(NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray());
        }

        /// <summary>The installed app as far as version checks read it: version 2.0, build 20.</summary>
        public class AppVersion : DispatchProxy
        {
            /// <summary>
            /// Property reads arrive as get_ methods; any other member throws
            /// NotSupportedException, so an unexpected call fails the test.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
            {
                "get_VersionName" => "2.0",
                "get_VersionCode" => 20,
                _ => throw new NotSupportedException(method.Name)
            };
        }
    }
}
