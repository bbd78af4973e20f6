/*
 * Publishes the duration of a finished visit when the visit's appointment belongs to the current
 * user. The appointment is loaded from the database by the visit's local appointment id, because
 * the owner is recorded on the appointment rather than on the visit.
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
    class AggCalcDoneVisitDuration : AggregationBase
    {
        internal override string Code
        {
            get { return "done_visit_duration"; }
        }

        internal override void Subscribe(IMvxMessenger messenger)
        {
            SubscribeSafeHandler<VisitMessage>(messenger, HandleVisitDone);
        }

        private void HandleVisitDone(VisitMessage obj)
        {
            User user = IxnovikInfo.GetUserExOnError();

            Visit visit = obj.Sender;
            Appointment appointment = Db.GetWithChildren<Appointment>(visit.LocalAppointmentId);

            if (appointment.LocalPersonId == user.LocalId)
            {
                // A start still at MinValue, or an end not after the start (e.g. 10:00 to 10:00),
                // publishes nothing, so any published span is positive.
                if (visit.StartTime > DateTime.MinValue && visit.EndTime > visit.StartTime)
                {
                    Mvx.Resolve<IMvxMessenger>()
                        .Publish(new AggregationResultMessage(this, visit.EndTime - visit.StartTime));
                }
            }
        }
    }
}
