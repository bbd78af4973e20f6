namespace Ixnovik.Core
{
	/// <summary>
	/// The service that watches the regions around the day's addresses (see RegionManagerService).
	/// </summary>
	public interface IRegionManagerService
	{
		void RegisterGeofences();
		void ClearGeofences();
	}
}
