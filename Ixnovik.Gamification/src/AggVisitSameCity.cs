/*
 * On each VisitMessage for an ended visit on the current user's appointment, loads the visit's
 * address and publishes Visit.CityVisitsCount for the user and that address.
 */
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.Shared;
using Cirrious.CrossCore;
using Ixnovik.Gamification.Aggregations;

namespace Ixnovik.Gamification
{
	internal class AggVisitSameCity : AggregationBase
	{
		internal override string Code => "visit_same_city";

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
				// A positive LocalAddressId is needed before the address is loaded, and an address
				// with an empty City publishes nothing.
				if (visit.EndTime != default(System.DateTime) &&
					visit.LocalAddressId > 0)
				{
					Address addr = Db.Get<Address>(visit.LocalAddressId);
					if (!string.IsNullOrEmpty(addr.City))
					{
						var count = Visit.CityVisitsCount(user, addr);

						Mvx.Resolve<IMvxMessenger>().Publish(new AggregationResultMessage(this, count));
					}
				}
			}
		}
	}
}
