/*
 * Contract for creating a ListItemPicker and then showing it on the platform.
 */
namespace Cyroto.MvxPlugins.UI.Core
{
    public interface IListItemPickerBuilder
    {
        ListItemPicker Create();

        void Show(ListItemPicker listItemPicker);
    }
}
