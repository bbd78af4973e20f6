/*
 * Publishes the length of a phone call on one of the current user's appointments. Ownership comes
 * from the appointment loaded by the call's local appointment id, and a result is published only
 * once both call times are set.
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
    class AggPhoneCallDuration : AggregationBase
    {
        internal override string Code
        {
            get { return "phone_call_duration"; }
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
                // Both times must differ from default, DateTime.MinValue.
                if (phoneCall.StartTime != default && phoneCall.EndTime != default)
                {
                    // E.g. a start of 10:00 and an end of 10:07 publishes a TimeSpan of seven
                    // minutes.
                    TimeSpan duration = phoneCall.EndTime - phoneCall.StartTime;
                    Mvx.Resolve<IMvxMessenger>().Publish(new AggregationResultMessage(this, duration));
                }
            }
        }
    }
}
