/*
 * Publishes the number of the current user's done appointments in the week each time a visit
 * message arrives for a visit with an end time. The visit's appointment is loaded by its local id
 * to check ownership; the published value is recomputed from stored appointments, not taken from
 * the visit itself.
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
    class AggCountVisitsDoneInWeek : AggregationBase
    {
        internal override string Code => "done_visits_in_week";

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
                // Only the end time is checked here, so a visit with an end but no start still
                // triggers a recount.
                if (visit.EndTime > DateTime.MinValue)
                {
                    int visitsDoneCount = Appointment.DoneAppointmentsInWeekCount(user);
                    Mvx.Resolve<IMvxMessenger>()
                        .Publish(new AggregationResultMessage(this, visitsDoneCount));
                }
            }
        }
    }
}
