/*
 * Publishes how long after a visit's end its appointment was last modified, for the current user's
 * appointments that are Done.
 */
using Cirrious.CrossCore;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.Shared;
using System;
using Ixnovik.Gamification.Aggregations;

namespace Ixnovik.Gamification
{
	internal class AggVisitReportSendTime : AggregationBase
	{
		internal override string Code => "report_send_interval";

		internal override void Subscribe(IMvxMessenger messenger)
		{
			SubscribeSafeHandler<VisitMessage>(messenger, HandleVisitDone);
		}

		private void HandleVisitDone(VisitMessage obj)
		{
			User user = IxnovikInfo.GetUserExOnError();
			Visit visit = obj.Sender;
			Appointment appt = Db.GetWithChildren<Appointment>(visit.LocalAppointmentId);

			// The visit must have a start and end after it, and the modification must follow the
			// end, so the span is positive. A visit ending at 10:00 and modified at 10:45 gives 45
			// minutes.
			if (appt.LocalPersonId == user.LocalId &&
				appt.Status == AppointmentStatus.Done &&
				visit.StartTime > default(DateTime) &&
				visit.EndTime > visit.StartTime &&
                appt.ModificationTimestamp > visit.EndTime)
			{
				var ts = appt.ModificationTimestamp - visit.EndTime;
				Mvx.Resolve<IMvxMessenger>().Publish(new AggregationResultMessage(this, ts));
			}
		}
	}
}
