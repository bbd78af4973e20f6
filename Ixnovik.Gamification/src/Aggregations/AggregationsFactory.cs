/*
 * Maps aggregation codes to new aggregation objects. Each factory builds one instance of every
 * aggregation class listed and checks that their codes are distinct. GetAggregation returns the
 * first instance whose Code equals the requested code, or null when none does.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixnovik.Gamification.Aggregations
{
	internal class AggregationsFactory
    {
        internal readonly List<AggregationBase> AggregationList;

        public AggregationsFactory()
        {
            // Each factory creates its own instances, so separate factories never share an
            // aggregation object.
            AggregationList = new List<AggregationBase>
            {
                new AggCountVisitsDone(),
                new AggCountVisitsDoneInWeek(),
                new AggCountSuggestionVisits(),
                new AggCalcDoneVisitDuration(),
                new AggCompanyCreationCount(),
                new AggContactCreationCount(),
                new AggOpportunityCreationCount(),
                new AggAcceptedProposalsCount(),
                new AggProposalAcceptanceTime(),
                new AggCompletedGoalsCount(),
                new AggFailedGoalsCount(),
                new AggGoalCompletionTimeRatio(),
                new AggVisitDistinctCities(),
                new AggVisitDistinctStates(),
                new AggVisitDistinctCountries(),    
                new AggVisitSameCity(),
                new AggVisitStartDistance(),
                new AggVisitSpecificCountry(),
                new AggProposalsCount(),
                new AggBreakCount(),
                new AggCompanyTagAttributionCount(),
                new AggOpportunityInviteCount(),
                new AggPhoneCallDuration(),
                new AggPhoneCallCount(),
                new AggVisitThenCall(),
                new AggPhoneCallsInDay(),
                new AggVisitReportSendTime(),
				new AggAchievementsUnlockCount()
			};

			// Duplicate codes are reported but kept. One duplicate makes the list count exceed the
			// set count by one, and GetAggregation then returns the earlier entry in list order.
			if (AggregationList.Count != new HashSet<string>(AggregationList.Select(a => a.Code)).Count)
			{
				Crashes.TrackError(new Exception("Aggregation codes not unique"));
			}
		}
		
        internal AggregationBase GetAggregation(string aggregationCode)
        {
            // String equality here is ordinal and case-sensitive, so codes must match exactly.
            AggregationBase agg = AggregationList.FirstOrDefault(x => x.Code == aggregationCode);

			if (agg == null)
			{
				return null;
			}

			return agg;
        }
    }
}
