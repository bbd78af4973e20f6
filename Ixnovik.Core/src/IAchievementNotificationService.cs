namespace Ixnovik.Core
{
	/// <summary>
	/// The service that notifies unlocked achievements (see AchievementNotificationService).
	/// </summary>
	public interface IAchievementNotificationService
	{
	}
}
