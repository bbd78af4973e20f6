/*
 * On each VisitMessage for an ended visit, meaning its EndTime is set, on an appointment whose
 * person is the current user, publishes the user's count from Visit.DistinctStatesCount less one.
 */
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.Shared;
using Cirrious.CrossCore;
using Ixnovik.Gamification.Aggregations;

namespace Ixnovik.Gamification
{
	internal class AggVisitDistinctStates : AggregationBase
	{
		internal override string Code => "visit_distinct_states";

		internal override void Subscribe(IMvxMessenger messenger)
		{
			SubscribeSafeHandler<VisitMessage>(messenger, HandleAppointmentChange);
		}

		private void HandleAppointmentChange(VisitMessage obj)
		{
			Visit visit = obj.Sender;
			User user = IxnovikInfo.GetUserExOnError();

			if (Db.Get<Appointment>(visit.LocalAppointmentId).LocalPersonId == user.LocalId)
			{
				if (visit.EndTime != default(System.DateTime))
				{
					// For example, 4 distinct states are published as 3.
					int count = Visit.DistinctStatesCount(user) - 1;

					Mvx.Resolve<IMvxMessenger>().Publish(new AggregationResultMessage(this, count));
				}
			}
		}
	}
}
