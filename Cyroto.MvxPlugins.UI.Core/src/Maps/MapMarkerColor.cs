namespace Cyroto.MvxPlugins.UI.Core.Maps
{
    /// <summary>
    /// The fixed set of colours a map marker can use.
    /// </summary>
    public enum MapMarkerColor
    {
        Blue,
        Orange,
        Red,
        Green,
        White
    }
}
