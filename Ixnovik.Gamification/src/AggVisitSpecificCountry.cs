/*
 * Listens for visit messages and, when a visit on one of the current user's appointments has
 * finished and has a stored address, publishes that address's country as the aggregation result.
 */
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.Shared;
using Cirrious.CrossCore;
using Ixnovik.Gamification.Aggregations;

namespace Ixnovik.Gamification
{
	internal class AggVisitSpecificCountry : AggregationBase
	{
		internal override string Code => "visit_specific_country";

		internal override void Subscribe(IMvxMessenger messenger)
		{
			SubscribeSafeHandler<VisitMessage>(messenger, HandleAppointmentChange);
		}

		private void HandleAppointmentChange(VisitMessage obj)
		{
			Visit visit = obj.Sender;
			User user = IxnovikInfo.GetUserExOnError();

			// Visits on appointments belonging to other people publish nothing.
			if (Db.Get<Appointment>(visit.LocalAppointmentId).LocalPersonId == user.LocalId)
			{
				// An unset EndTime means the visit is still open, and a non-positive address id
				// means no address to load.
				if (visit.EndTime != default(System.DateTime) &&
					visit.LocalAddressId > 0)
				{
					Address addr = Db.Get<Address>(visit.LocalAddressId);
					// An empty or missing country publishes nothing; otherwise the country name
					// itself is the value.
					if (!string.IsNullOrEmpty(addr.Country))
					{
						Mvx.Resolve<IMvxMessenger>().Publish(new AggregationResultMessage(this, addr.Country));
					}
				}
			}
		}
	}
}
