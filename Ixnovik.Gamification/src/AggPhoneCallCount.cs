/*
 * Publishes the current user's total phone call count when a phone call message arrives for a call
 * on that user's appointment. The appointment is fetched with Db.Get to find its owner, and calls
 * whose start or end time is still unset publish nothing.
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
    class AggPhoneCallCount : AggregationBase
    {
        internal override string Code
        {
            get { return "phone_call_count"; }
        }

        internal override void Subscribe(IMvxMessenger messenger)
        {
            SubscribeSafeHandler<PhoneCallMessage>(messenger, HandlePhoneCallMessage);
        }

        private void HandlePhoneCallMessage(PhoneCallMessage obj)
        {
            User user = IxnovikInfo.GetUserExOnError();
            PhoneCall phoneCall = obj.Sender;
            Appointment appointment = Db.Get<Appointment>(phoneCall.LocalAppointmentId);
            if (appointment.LocalPersonId == user.LocalId)
            {
                if (phoneCall.StartTime != default && phoneCall.EndTime != default)
                {
                    // Requeried from stored calls rather than incremented, so one call reported
                    // twice publishes the same total.
                    int callsCount = PhoneCall.CountByUser(user);
                    Mvx.Resolve<IMvxMessenger>().Publish(new AggregationResultMessage(this, callsCount));
                }
            }
        }
    }
}
