/*
 * Shows a native list dialog whose rows are the values of a ListItemPicker's Items. A tapped row
 * is mapped back to its key, which is handed to OnItemSelected. A neutral button labelled
 * DismissText closes the dialog without making a selection.
 */
using System.Linq;
using Android.App;
using Android.Widget;
using Android.Content;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore;
using Cyroto.MvxPlugins.UI.Core;

namespace Cyroto.MvxPlugins.UI.Droid
{
    public class ListItemPickerBuilder : IListItemPickerBuilder
    {
        internal class ListItemClickListener : Java.Lang.Object, IDialogInterfaceOnClickListener
        {
            public ListItemPicker ListItemPicker { get; private set; }

            public ListItemClickListener(ListItemPicker listItemPicker)
            {
                ListItemPicker = listItemPicker;
            }

            public void OnClick(IDialogInterface dialog, int which)
            {
                // Which is the row's index in the Values array given to SetItems, so reading the
                // key at the same index relies on Keys and Values enumerating in the same order.
                var keyWhich = ListItemPicker.Items.Keys.ElementAt(which);
                ListItemPicker.OnItemSelected(keyWhich);
            }
        }

        public ListItemPicker Create()
        {
            return new ListItemPicker();
        }

        public void Show(ListItemPicker listItemPicker)
        {
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            var listDialog = new Android.App.AlertDialog.Builder(activity);
            // The dismiss button's handler is empty; tapping it only closes the dialog, and
            // OnItemSelected is not called.
            listDialog.SetNeutralButton(
                listItemPicker.DismissText,
                delegate (object sender, DialogClickEventArgs e)
                {
                }
            );
            listDialog.SetTitle(listItemPicker.Title);
            // Row labels come from Values, and the listener later turns a row index back into a
            // key.
            listDialog.SetItems(listItemPicker.Items.Values.ToArray(), new ListItemClickListener(listItemPicker));
            activity.RunOnUiThread(() => listDialog.Show());
        }
    }
}
