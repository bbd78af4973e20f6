/*
 * Opens and closes the user's in-office events from location fixes. If an event is open, it ends
 * and a sync starts once the fix is far from that event's address, using the quit distance. If no
 * event is open, the first account address near the fix, within the enter distance, starts a new
 * event.
 */
using Cirrious.MvvmCross.Plugins.Location;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Cirrious.CrossCore;

namespace Ixnovik.Core {
	public class UserInOfficeService : BaseService {
		private static int EnterOfficeDistance;
		private static int QuitOfficeDistance;

		public static void ProcessLocation(MvxGeoLocation location) {
			Mvx.Trace("LocationService -> Checking if user is in office");
			// The distances are reread from settings on every fix, so changed settings apply to
			// the next call.
			LoadSettings();

			var addresses = Address.GetAccountAddresses();

			var userInOffice = UserInOfficeEvent.GetLastEvent();
			if (userInOffice != null) {
				userInOffice.Address = Db.GetWithChildren<Address>(userInOffice.LocalAddressId);
				var distanceResult = LocationHelper.AddressNearLocation(location, userInOffice.Address, QuitOfficeDistance);
				if (distanceResult == DistanceResult.Far) {
					QuitOffice(userInOffice);
				}
			} else {
				foreach (var addr in addresses) {
					var address = Db.GetWithChildren<Address>(addr.LocalId);
					var distanceResult = LocationHelper.AddressNearLocation(location, address, EnterOfficeDistance);
					if (distanceResult == DistanceResult.Near) {
						UserInOfficeEvent.CreateEvent(GetUser, LocationHelper.ConvertMvxGeoLocation(location), address);

						// At most one event is created per fix, for the first nearby address in
						// list order.
						return;
					}
				}
			}
		}

		public static void QuitOffice() {
			var userInOffice = UserInOfficeEvent.GetLastEvent();
			QuitOffice(userInOffice);
		}

		private static void QuitOffice(UserInOfficeEvent userInOffice) {
			if (userInOffice != null) {
				UserInOfficeEvent.EndEvent(userInOffice);
				SyncService.PublishNow();
			}
		}

		private static void LoadSettings() {
			EnterOfficeDistance = IxnovikInfo.GetSetting<int>("enter_office_distance");
			QuitOfficeDistance = IxnovikInfo.GetSetting<int>("quit_office_distance");
		}
	}
}
