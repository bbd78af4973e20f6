/*
 * Publishes how many phone calls the current user made today whenever a phone call message arrives
 * for a call on that user's appointment with both times set. The day is DateTime.Today, the
 * device's local date when the handler runs, not the call's own date.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Ixnovik.Core.Shared;
using Ixnovik.Gamification.Aggregations;
using Microsoft.AppCenter.Crashes;
using System;

namespace Ixnovik.Gamification
{
    class AggPhoneCallsInDay : AggregationBase
    {
        internal override string Code
        {
            get { return "phone_call_in_day"; }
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
                    // The query day is fixed when the handler runs; e.g. a message handled at
                    // 00:05 queries the new day even if the call ended at 23:58.
                    int callsInDayCount = PhoneCall.CountByUserInDay(user, DateTime.Today);
                    Mvx.Resolve<IMvxMessenger>().Publish(new AggregationResultMessage(this, callsInDayCount));
                }
            }
        }
    }
}
