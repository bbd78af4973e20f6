/*
 * Contract for creating a DatePicker and then showing it on the platform.
 */
namespace Cyroto.MvxPlugins.UI.Core
{
    public interface IDatePickerBuilder
    {
        DatePicker Create();

        void Show(DatePicker datePicker);
    }
}
