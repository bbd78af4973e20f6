/*
 * On each VisitMessage for an ended visit, meaning its EndTime is set, on an appointment whose
 * person is the current user, publishes the user's count from Visit.DistinctCountriesCount less
 * one.
 */
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.Shared;
using Cirrious.CrossCore;
using Ixnovik.Gamification.Aggregations;

namespace Ixnovik.Gamification
{
	internal class AggVisitDistinctCountries : AggregationBase
	{
		internal override string Code => "visit_distinct_countries";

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
					// For example, 3 distinct countries are published as 2.
					int count = Visit.DistinctCountriesCount(user) - 1;

					Mvx.Resolve<IMvxMessenger>().Publish(new AggregationResultMessage(this, count));
				}
			}
		}
	}
}
