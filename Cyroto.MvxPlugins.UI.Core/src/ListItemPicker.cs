/*
 * Describes a titled list of choices whose selection is reported through a callback.
 */
using System;
using System.Collections.Generic;

namespace Cyroto.MvxPlugins.UI.Core
{
    public class ListItemPicker
    {
        public Action<object> OnItemSelected;
        public ListItemPicker() {
            // A no-op default lets the callback be invoked before anyone assigns one.
            OnItemSelected = item => { };
        }
        public string Title { get; set; }

        public string DismissText { get; set; }

        /// <summary>
        /// Null until set; it maps each item object to its display text.
        /// </summary>
        public IDictionary<object, string> Items { get; set; }
    }
}
