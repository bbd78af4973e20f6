/*
 * Orders strings ordinally with case ignored, after both pass through an accent-removing string
 * service resolved from the Mvx container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cirrious.CrossCore;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using SQLite;

using Cyroto.MvxPlugins.Extensions.Core;

namespace Ixnovik.Core.DataModel {
    public class CaseInsensitiveComparer : IComparer<string> {
        public int Compare(string x, string y) {

			x = stringExtension.RemoveAccents(x);
			y = stringExtension.RemoveAccents(y);
            return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
        }

		/// <summary>
		/// Resolved once, when the comparer is constructed.
		/// </summary>
		internal readonly IStringExtensions stringExtension = Mvx.Resolve<IStringExtensions>();
    }
}
