/*
 * Asks the background service singleton to run a sync immediately.
 */
using Cirrious.CrossCore;

namespace Ixnovik.Core {
	public class SyncService {
		public static void PublishNow() {
			Mvx.GetSingleton<IBackgroundService>().SyncNow();
		}
	}
}
