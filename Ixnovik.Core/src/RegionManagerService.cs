/*
 * Watches areas around the current user's to-do appointments and shows a local notification when
 * the user enters or leaves one. Visit and scheduling messages go through HandleAppointment. An
 * on-time to-do appointment gets one location fix, which either fires the entry event at once or
 * registers a radar. A to-do appointment that is not on time gets a radar, and any other status
 * has its radar removed. monitoredRegions, keyed by appointment LocalId, is kept in step with
 * RegionManager's proximity alerts, and each radar's identifier is that LocalId as text so events
 * can be mapped back to their appointment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mirevo.MvxPlugins.Application;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Location;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Ixnovik.Core.Shared;
using Cyroto.MvxPlugins.Location.Core;

namespace Ixnovik.Core {
	public class RegionManagerService : BaseService, IRegionManagerService {
		protected IMvxMessenger messenger;
		private MvxSubscriptionToken tokenVisit;
		private MvxSubscriptionToken tokenScheduling;

		public IRegionManager RegionManager { get; private set; }
		private Appointment CurrentAppointment { get; set; }

		/// <summary>
		/// Pairs each watched appointment with its radar. RegisterRadar and UnregisterRadar add or
		/// remove the entry together with the RegionManager alert, so each entry matches one active
		/// alert.
		/// </summary>
		internal Dictionary<int, Tuple<Appointment, RegionRadar>> monitoredRegions = new Dictionary<int, Tuple<Appointment, RegionRadar>>();

		/// <summary>
		/// Radius of every geofence this service builds, read from settings once per instance.
		/// </summary>
		private int AppointmentAutoStartDistance = IxnovikInfo.GetSetting<int>("appointment_auto_start_distance");

		public RegionManagerService(IMvxMessenger messenger, IRegionManager regionManager) {
			this.messenger = messenger;
			RegionManager = regionManager;
			tokenVisit = messenger.Subscribe<VisitMessage>(HandleVisits);
			tokenScheduling = messenger.Subscribe<SchedulingMessage>(HandleScheduling);
		}

		/// <summary>
		/// Removes only the alerts recorded in monitoredRegions, then empties the map.
		/// </summary>
		public async void ClearGeofences() {
			if (RegionManager == null) {
				Mvx.Error("Cannot clear geofences because RegionManager is null!");
				return;
			}

			foreach (var geoFence in monitoredRegions) {
				RegionManager.RemoveProximityAlert(geoFence.Value.Item2);
			}

			monitoredRegions.Clear();
		}

		public async void RegisterGeofences() {
			try {
				User user;

				try {
					user = GetUser;
				} catch (NotSupportedException) {
					Mvx.Warning("RegionManagerService: Error fetching user from db");
					return;
				}

				if (user == null) {
					Mvx.Warning("RegionManagerService: User not found on db");
					return;
				}

				// CheckRadars unsubscribes itself on the first update, so this hook acts once per
				// call, over whatever monitoredRegions holds when that update arrives.
				Mvx.Resolve<ILocationRequest>().LocationUpdateEvent += CheckRadars;
				var appointments = Appointment.GetAppointmentsToDo(user);
				foreach (Appointment appointment in appointments) {
					try {
						appointment.GetDetails();

						// Appointments already watched are skipped, so calling this again adds no
						// duplicate alerts. One failing appointment is logged and does not stop
						// the rest.
						if (monitoredRegions.ContainsKey(appointment.LocalId)) {
							continue;
						}
						RegisterRadar(appointment);

					} catch (Exception ex) {
						Mvx.Error("Error trying to register GeoFence", ex);
					}
				}
			} catch (Exception ex) {
				Mvx.Trace(ex.Message);
			}
		}

		public RegionRadar CreateGeofence(Appointment appointment) {
			var visit = appointment.Visit;
			if (visit == null) return null;

			var address = visit.Address;
			if (address == null) return null;
			if (address.Locations.Count == 0) return null;

			// Only the address's last location is used as the centre.
			var location = address.Locations.Last();

			var region = new Region(location.Latitude, location.Longitude, AppointmentAutoStartDistance);
			// The identifier is the LocalId as text; GetAppointment parses it back with int.Parse.
			var radar = new RegionRadar(region, appointment.LocalId.ToString());
			radar.RegionEntered += HandleRegionEntered;
			radar.RegionLeft += HandleRegionLeft;

			return radar;
		}

		private void HandleRegionEntered(object sender, EventArgs e) {
			var radar = sender as RegionRadar;
			var appointment = GetAppointment(radar);
			if (appointment == null) {
				return;
			}

			var application = Mvx.Resolve<IApplication>();
			var notification = application.CreateNotification();
			notification.Title = "Ixnovik";
			notification.Message = string.Format("Você entrou no perimetro do compromisso \"{0}\" às {1}.", appointment.Name, DateTime.Now);
			application.ShowNotification(notification);
		}

		private void HandleRegionLeft(object sender, EventArgs e) {
			var radar = sender as RegionRadar;
			var appointment = GetAppointment(radar);
			if (appointment == null) {
				return;
			}

			var application = Mvx.Resolve<IApplication>();
			var notification = application.CreateNotification();
			notification.Title = "Ixnovik";
			notification.Message = string.Format("Você saiu do perimetro do compromisso \"{0}\" às {1}.", appointment.Name, DateTime.Now);
			application.ShowNotification(notification);
		}

		private Appointment GetAppointment(RegionRadar radar) {
			var appointmentId = int.Parse(radar.Identifier);
			// The appointment waiting for a fix is raised without an alert kept (OnNewLocation).
			if (CurrentAppointment != null && CurrentAppointment.LocalId == appointmentId) {
				return CurrentAppointment;
			}
			// An alert that is neither the pending appointment nor in the map is stale, so it is
			// removed and no notification is shown.
			if (!monitoredRegions.ContainsKey(appointmentId)) {
				RegionManager.RemoveProximityAlert(radar);
				return null;
			}

			var monitoredRegion = monitoredRegions[appointmentId];
			return monitoredRegion.Item1;
		}

		private async void HandleVisits(VisitMessage message) {
			var visit = message.Sender;
			Db.GetChild<Visit>(visit, "Appointment");
			await HandleAppointment(visit.Appointment);
		}

		private async void HandleScheduling(SchedulingMessage message) {
			var scheduling = message.Sender as Scheduling;
			Db.GetChild<Scheduling>(scheduling, "Appointment");
			await HandleAppointment(scheduling.Appointment);
		}

		private async Task HandleAppointment(Appointment appointment) {
			if (appointment == null) return;
			// Only the current user's appointments are handled, and the one already waiting for a
			// location fix is not requested again.
			if (appointment.GlobalPersonId != GetUser.GlobalId) return;
			if (CurrentAppointment != null && CurrentAppointment.LocalId == appointment.LocalId) return;

			appointment.GetDetails();
			if (!appointment.IsComplete()) return;

			if (appointment.Status == AppointmentStatus.ToDo) {
				if (Appointment.IsOnTime(appointment)) {
					RequestCurrentLocation(appointment);
				} else {
					RegisterRadar(appointment);
				}
			} else {
				UnregisterRadar(appointment);
			}
		}

		private void RegisterRadar(Appointment appointment) {
			// Unregistering first removes the old alert and keeps monitoredRegions.Add from
			// throwing on a duplicate key.
			if (monitoredRegions.ContainsKey(appointment.LocalId)) {
				UnregisterRadar(appointment);
			}

			var regionRadar = CreateGeofence(appointment);
			// An appointment without a visit address location has no area to watch.
			if (regionRadar == null) return;

			var monitoredRegion = new Tuple<Appointment, RegionRadar>(appointment, regionRadar);
			monitoredRegions.Add(appointment.LocalId, monitoredRegion);

			RegionManager.AddProximityAlert(regionRadar);
		}

		private void UnregisterRadar(Appointment appointment) {
			if (!monitoredRegions.ContainsKey(appointment.LocalId)) {
				return;
			}

			var monitoredRegion = monitoredRegions[appointment.LocalId];

			RegionManager.RemoveProximityAlert(monitoredRegion.Item2);
			monitoredRegions.Remove(appointment.LocalId);
		}

		private void RequestCurrentLocation(Appointment appointment) {
			// Only one appointment can wait for a fix. A call for a different appointment before
			// the fix arrives replaces it and subscribes OnNewLocation again.
			CurrentAppointment = appointment;

			var locationRequest = Mvx.Resolve<ILocationRequest>();
			locationRequest.LocationUpdateEvent += OnNewLocation;
			locationRequest.StartRequest();
		}

		private async void OnNewLocation(object sender, LocationUpdateArgs args) {
			(sender as ILocationRequest).LocationUpdateEvent -= OnNewLocation;

			if (CurrentAppointment == null) {
				return;
			}

			var coordinates = args.Location.Coordinates;
			var regionRadar = CreateGeofence(CurrentAppointment);

			// Inside the perimeter, the entry event fires directly. HandleRegionEntered then finds
			// the appointment through CurrentAppointment, which is still set at this point.
			// Outside the perimeter, a radar is registered to watch for a later entry.
			if (RegionManager.IsInPerimeter(coordinates.Latitude, coordinates.Longitude, regionRadar.Region)) {
				regionRadar.PerformRegionEntered();
			} else {
				RegisterRadar(CurrentAppointment);
			}

			CurrentAppointment = null;
		}

		private async void CheckRadars(object sender, LocationUpdateArgs args) {
			(sender as ILocationRequest).LocationUpdateEvent -= CheckRadars;
			var coordinates = args.Location.Coordinates;

			Appointment appointment = null;
			bool foundAppointment = false;
			// Stops at the first monitored appointment that is on time and inside its perimeter.
			// The entry event fires while the entry is still in the map, so GetAppointment can
			// resolve it.
			foreach (KeyValuePair<int, Tuple<Appointment, RegionRadar>> pair in monitoredRegions) {
				appointment = pair.Value.Item1;
				var radar = pair.Value.Item2;

				if (Appointment.IsOnTime(appointment) && RegionManager != null && RegionManager.IsInPerimeter(coordinates.Latitude, coordinates.Longitude, radar.Region)) {
					radar.PerformRegionEntered();
					foundAppointment = true;
					break;
				}
			}

			// appointment holds the last item iterated even when nothing matched, hence the flag.
			// Unregistering after the loop avoids changing the dictionary while it is being
			// enumerated.
			if (foundAppointment) {
				UnregisterRadar(appointment);
			}
		}
	}
}
