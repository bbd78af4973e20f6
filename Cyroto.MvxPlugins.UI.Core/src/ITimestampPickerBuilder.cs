/*
 * Contract for creating a TimestampPicker and then showing it on the platform.
 */
namespace Cyroto.MvxPlugins.UI.Core
{
    public interface ITimestampPickerBuilder
    {
        TimestampPicker Create();

        void Show(TimestampPicker timestampPicker);
    }
}
