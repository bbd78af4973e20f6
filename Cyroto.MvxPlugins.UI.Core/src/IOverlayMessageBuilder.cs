/*
 * Contract for creating an OverlayMessage and then showing it on the platform.
 */
namespace Cyroto.MvxPlugins.UI.Core
{
    public interface IOverlayMessageBuilder
    {
        OverlayMessage Create();

        void Show(OverlayMessage overlayMessage);
    }
}
