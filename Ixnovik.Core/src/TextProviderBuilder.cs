/*
 * Configures MvvmCross JSON localization so that the app's text comes from one resource file.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.ExtensionMethods;
using Cirrious.MvvmCross.Localization;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Json;
using Cirrious.MvvmCross.Plugins.JsonLocalisation;
using Cirrious.CrossCore;

namespace Ixnovik.Core
{
    public class TextProviderBuilder : MvxTextProviderBuilder
    {
        /// <summary>
        /// This reads localized JSON text from IxnovikResources/Text under the "Ixnovik" namespace.
        /// </summary>
        public TextProviderBuilder()
            : base("Ixnovik", "IxnovikResources/Text")
        {
        }

		/// <summary>
		/// Only one entry is registered, with "strings" as both key and name, so each lookup
		/// through this builder resolves against that single file.
		/// </summary>
		protected override IDictionary<string, string> ResourceFiles
		{
			get
			{
				return new Dictionary<string, string>
				{
					{"strings", "strings"}
				};
			}
		}
    }
}
