/*
 * Publishes the current user's company-creation total when a company message concerns a company
 * that user created. The total combines the stored stats baseline with a live count, in the same
 * way as the accepted-proposal aggregation.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Ixnovik.Core.Shared;
using Ixnovik.Gamification.Aggregations;
using Microsoft.AppCenter.Crashes;

namespace Ixnovik.Gamification
{
    class AggCompanyCreationCount : AggregationBase
    {
        internal override string Code
        {
            get { return "company_creation_count"; }
        }

        internal override void Subscribe(IMvxMessenger messenger)
        {
            SubscribeSafeHandler<CompanyMessage>(messenger, HandleCompanySaved);
        }

        private void HandleCompanySaved(CompanyMessage obj)
        {
            User user = IxnovikInfo.GetUserExOnError();
            if (obj.Sender.LocalCreatedById == user.LocalId)
            {
                UserStats userStats = UserStats.GetForUser(user);
                // Date truncates the baseline timestamp to midnight before the query; e.g. 8
                // stored plus 2 returned by CreatedByUserCount publishes 10.
                int companyCreationCount = userStats.CreatedCompaniesCount + Company.CreatedByUserCount(user, userStats.ModificationTimestamp.Date);
                Mvx.Resolve<IMvxMessenger>()
                    .Publish(new AggregationResultMessage(this, companyCreationCount));
            }
        }
    }
}
