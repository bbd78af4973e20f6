/*
 * When an AppointmentMessage reports a Done appointment whose person is the current user,
 * publishes the user's count of done appointments plus the VisitsCount kept in their UserStats.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Ixnovik.Core.Shared;

namespace Ixnovik.Gamification.Aggregations
{
    internal class AggCountVisitsDone : AggregationBase
    {
        internal override string Code => "done_visits_count";

        internal override void Subscribe(IMvxMessenger messenger)
        {
			SubscribeSafeHandler<AppointmentMessage>(messenger, HandleAppointmentDone);
		}

        private void HandleAppointmentDone(AppointmentMessage obj)
        {
            User user = IxnovikInfo.GetUserExOnError();
            Appointment appointment = obj.Sender;

            if (appointment.LocalPersonId == user.LocalId &&
                appointment.Status == AppointmentStatus.Done)
            {
				// For example, 12 done appointments and a VisitsCount of 30 publish 42.
				int count = Appointment.DoneAppointmentsCount(user) + UserStats.GetForUser(user).VisitsCount;

				Mvx.Resolve<IMvxMessenger>().Publish(new AggregationResultMessage(this, count));
            }
        }
    }
}
