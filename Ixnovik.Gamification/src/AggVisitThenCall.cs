/*
 * When a PhoneCallMessage reports a call on the current user's appointment with both times set and
 * a start after today's midnight, takes the visit that Visit.GetPreviousVisit returns for the user
 * and the appointment's company. If that visit also started today, it publishes the time between
 * the two starts.
 */
using Cirrious.CrossCore;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Cirrious.MvvmCross.Plugins.Messenger;
using System;
using Ixnovik.Core.Shared;
using Ixnovik.Gamification.Aggregations;

namespace Ixnovik.Gamification
{
	internal class AggVisitThenCall : AggregationBase
	{
		internal override string Code => "visit_then_call";

		internal override void Subscribe(IMvxMessenger messenger)
		{
			SubscribeSafeHandler<PhoneCallMessage>(messenger, HandlePhoneCallMessage);
		}

		private void HandlePhoneCallMessage(PhoneCallMessage obj)
		{
			User user = IxnovikInfo.GetUserExOnError();
			PhoneCall call = obj.Sender;

			Appointment appt = Db.GetWithChildren<Appointment>(call.LocalAppointmentId);
			if (appt.LocalPersonId == user.LocalId &&
				call.StartTime != default(DateTime) &&
				call.EndTime != default(DateTime) &&
				call.StartTime > DateTime.Today)
			{

				Visit lastVisitNotDone = Visit.GetPreviousVisit(user, appt.Company);
				if (lastVisitNotDone != null && lastVisitNotDone.StartTime > DateTime.Today)
				{
					// A visit started at 14:00 and a call at 14:30 give a 30-minute TimeSpan.
					var ts = call.StartTime - lastVisitNotDone.StartTime;
					Mvx.Resolve<IMvxMessenger>().Publish(new AggregationResultMessage(this, ts));
				}
			}
		}
	}
}
