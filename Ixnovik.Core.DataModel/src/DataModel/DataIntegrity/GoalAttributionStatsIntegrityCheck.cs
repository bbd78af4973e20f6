/*
 * Accepts every goal-attribution stats record as valid and receivable, and refuses every one for
 * publishing, without reading its fields.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class GoalAttributionStatsIntegrityCheck : ITypedIntegrityCheck<GoalAttributionStats>
    {
        public bool IsValid(GoalAttributionStats stats)
        {
            return true;
        }

        public bool CanPublish(GoalAttributionStats stats)
        {
            return false;
        }

        public bool CanReceive(GoalAttributionStats stats)
        {
            return true;
        }
    }
}
