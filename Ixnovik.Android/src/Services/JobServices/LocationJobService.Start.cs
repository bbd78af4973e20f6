using System;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Ixnovik.Core;

namespace Ixnovik.Android.Services.JobServices
{
	public partial class LocationJobService
	{
		/// <summary>
		/// Runs one location check of the core service off the main thread; the core service
		/// handles the outcome of the request it starts.
		/// </summary>
		private void StartService()
		{
			Task.Run(() =>
			{
				try
				{
					Mvx.Resolve<ILocationService>().Run();
				}
				catch (Exception e)
				{
					Mvx.Error(LogTag + ".StartService: location check failed: " + e);
				}
			});
		}
	}
}
