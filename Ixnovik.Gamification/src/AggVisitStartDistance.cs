/*
 * For a visit on the current user's appointment that has started with a recorded start location
 * but has not yet ended, publishes the distance from the start position to the last stored
 * location of the visit's address.
 */
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.Shared;
using Cirrious.CrossCore;
using Ixnovik.Gamification.Aggregations;
using System.Linq;

namespace Ixnovik.Gamification
{
	internal class AggVisitStartDistance : AggregationBase
	{
		internal override string Code => "visit_start_distance";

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
				if (visit.HasStartLocation && 
					visit.StartTime != default(System.DateTime) && 
					visit.EndTime == default(System.DateTime))
				{
					Address addr = Db.GetWithChildren<Address>(visit.LocalAddressId);
					// Guards Last(), which throws on an empty sequence.
					if (addr.Locations.Count > 0)
					{
						Location last = addr.Locations.Last();
						var visitloc = new Location
						{
							Latitude = visit.StartLatitude,
							Longitude = visit.StartLongitude,
							Accuracy = visit.StartAccuracy
						};
						// The DistanceTo result is divided by 1000, so 2500 is published as 2.5.
						double distance = visitloc.DistanceTo(last) / 1000;

						Mvx.Resolve<IMvxMessenger>().Publish(new AggregationResultMessage(this, distance));
					}
				}
			}
		}
	}
}
