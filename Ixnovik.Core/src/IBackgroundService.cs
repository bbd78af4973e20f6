namespace Ixnovik.Core
{
	/// <summary>
	/// Starts and stops the platform's background sync; implemented by the Android app.
	/// </summary>
	public interface IBackgroundService
	{
		void RegisterAndStart();

		void UnregisterAndStop();

		void SyncNow();

		void ConnectNow();

		void KeepSyncConnected();

		void StopSyncWhenIdle();
	}
}
