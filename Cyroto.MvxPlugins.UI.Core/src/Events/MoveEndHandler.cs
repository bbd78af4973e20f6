/*
 * Signature for handlers of a map's end-of-move event.
 */
namespace Cyroto.MvxPlugins.UI.Core.Events
{
    public delegate void MoveEndHandler(object sender, MoveEndArgs args);
}
