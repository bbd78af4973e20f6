/*
 * Contract for creating an AlertDialog and then showing it on the platform.
 */
namespace Cyroto.MvxPlugins.UI.Core
{
    public interface IAlertDialogBuilder
    {
        AlertDialog Create();

        void Show(AlertDialog alertDialog);
    }
}
