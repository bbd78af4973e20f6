/*
 * Contract for creating a TimePicker and then showing it on the platform.
 */
namespace Cyroto.MvxPlugins.UI.Core
{
    public interface ITimePickerBuilder
    {
        TimePicker Create();

        void Show(TimePicker timePicker);
    }
}
