/*
 * Registers the Android implementations of the Core builder and map interfaces with the MvvmCross
 * container, so that resolving one of these six interfaces returns a new instance of the matching
 * type here.
 */
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Cyroto.MvxPlugins.UI.Core;
using Cyroto.MvxPlugins.UI.Core.Maps;
using Cyroto.MvxPlugins.UI.Droid.Maps;

namespace Cyroto.MvxPlugins.UI.Droid
{
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            Mvx.RegisterType<ITimePickerBuilder, TimePickerBuilder>();
            Mvx.RegisterType<IDatePickerBuilder, DatePickerBuilder>();
            Mvx.RegisterType<IListItemPickerBuilder, ListItemPickerBuilder>();
            Mvx.RegisterType<IAlertDialogBuilder, AlertDialogBuilder>();
            Mvx.RegisterType<IOverlayMessageBuilder, OverlayMessageBuilder>();
            Mvx.RegisterType<ICyrotoMap, CyrotoMap>();
        }
    }
}
