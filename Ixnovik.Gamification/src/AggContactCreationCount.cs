/*
 * Publishes the current user's contact-creation total whenever a contact message concerns a
 * contact that user created. Unlike the company total, no stats baseline is added; the value comes
 * only from Contact.CreatedByUserCount.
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
    class AggContactCreationCount : AggregationBase
    {
        internal override string Code
        {
            get { return "contact_creation_count"; }
        }

        internal override void Subscribe(IMvxMessenger messenger)
        {
            SubscribeSafeHandler<ContactMessage>(messenger, HandleContactSaved);
        }

        private void HandleContactSaved(ContactMessage obj)
        {
            User user = IxnovikInfo.GetUserExOnError();
            // Contacts created by other users are ignored, so no result is published for them.
            if (obj.Sender.LocalCreatedById == user.LocalId)
            {
                int contactCreationCount = Contact.CreatedByUserCount(user);
                Mvx.Resolve<IMvxMessenger>()
                    .Publish(new AggregationResultMessage(this, contactCreationCount));
            }
        }
    }
}
