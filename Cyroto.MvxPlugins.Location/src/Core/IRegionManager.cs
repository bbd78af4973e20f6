/*
 * Declares how proximity alerts for radars are added and removed, plus perimeter checks by raw
 * values or Coordinate.
 */
namespace Cyroto.MvxPlugins.Location.Core
{
    public interface IRegionManager
    {
        void AddProximityAlert(RegionRadar radar);
        void RemoveProximityAlert(RegionRadar radar);
        bool IsInPerimeter(double latitude, double longitude, Region region);
        bool IsInPerimeter(Coordinate coordinate, Region region);
    }
}
