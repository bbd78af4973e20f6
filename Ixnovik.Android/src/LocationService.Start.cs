using System;
using System.Threading.Tasks;
using Android.Util;
using Cirrious.CrossCore;

namespace Ixnovik.Android
{
	public partial class LocationService
	{
		/// <summary>
		/// Runs one location check of the core service off the main thread. The check only starts a
		/// request whose outcome the core service handles itself, so the Android service stops once
		/// it returns.
		/// </summary>
		private void StartService()
		{
			Task.Run(() =>
			{
				try
				{
					Mvx.Resolve<Ixnovik.Core.ILocationService>().Run();
				}
				catch (Exception e)
				{
					Log.Error(LogTag, "location check failed: " + e);
					Mvx.Error("LocationService.StartService: location check failed: " + e);
				}
				finally
				{
					StopSelf();
				}
			});
		}
	}
}
