/*
 * Checks an unlocked achievement through the achievement it refers to and the user who holds it,
 * with no account check. IsValid needs both objects loaded, CanPublish needs both global ids
 * nonzero, and CanReceive needs both local ids nonzero. Every method tests the achievement before
 * the user and returns false at the first missing link.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class UnlockedAchievementIntegrityCheck : ITypedIntegrityCheck<UnlockedAchievement>
    {
        public bool IsValid(UnlockedAchievement unlockedAchievement)
        {
            if (unlockedAchievement.Achievement == null)
            {
                return false;
            }

            if (unlockedAchievement.User == null)
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(UnlockedAchievement unlockedAchievement)
        {
            if (unlockedAchievement.GlobalAchievementId == 0)
            {
                return false;
            }

            if (unlockedAchievement.GlobalUserId == 0)
            {
                return false;
            }

            return true;
        }

        public bool CanReceive(UnlockedAchievement unlockedAchievement)
        {
            if (unlockedAchievement.LocalAchievementId == 0)
            {
                return false;
            }

            if (unlockedAchievement.LocalUserId == 0)
            {
                return false;
            }

            return true;
        }
    }
}
