/*
 * Publishes a value of 1 for each tag attribution message about a company attribution that has no
 * global id yet. Each qualifying message yields a separate 1 rather than a running total.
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
    class AggCompanyTagAttributionCount : AggregationBase
    {
        internal override string Code
        {
            get { return "company_tag_attribution_count"; }
        }

        internal override void Subscribe(IMvxMessenger messenger)
        {
            SubscribeSafeHandler<TagAttributionMessage>(messenger, HandleTagAttributionMessage);
        }

        private void HandleTagAttributionMessage(TagAttributionMessage obj)
        {
            TagAttribution attr = obj.Sender;
            // These two conditions are the only filter; no user check is made, so attributions
            // made by any user qualify.
            if (attr.GlobalId == 0 && attr.LocalCompanyId > 0)
            {
                Mvx.Resolve<IMvxMessenger>().Publish(new AggregationResultMessage(this, 1));
            }
        }
    }
}
