/*
 * Takes one location fix for a visit and stores it as the visit's start or end coordinates, then
 * saves, syncs and publishes. RunForStart and RunForEnd each create a new instance, subscribe it
 * to the four outcome events of the resolved ILocationRequest and start the request. Whichever
 * outcome arrives first unsubscribes all four handlers, so each instance acts at most once.
 * Coordinates that the visit already has are never overwritten.
 */
using System;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Location;
using Ixnovik.Core.DataModel;

namespace Ixnovik.Core {
	public class VisitLocationImproveService {
		private Visit Visit;
		private ILocationRequest LocationRequest;
		/// <summary>
		/// Exactly one of these two flags is set per instance, and it chooses which coordinates a
		/// fix fills.
		/// </summary>
		private bool IsForBeginning;
		private bool IsForEnd;

		public static void RunForStart(Visit visit) {
			var service = new VisitLocationImproveService(Mvx.Resolve<ILocationRequest>());
			service.StartForBeginning(visit);
		}

		public static void RunForEnd(Visit visit) {
			var service = new VisitLocationImproveService(Mvx.Resolve<ILocationRequest>());
			service.StartForEnd(visit);
		}

		private VisitLocationImproveService(ILocationRequest locationRequest) {
			this.LocationRequest = locationRequest;
		}

		private void StartForBeginning (Visit visit) {
			this.Visit = visit;
			this.IsForBeginning = true;

			this.BindEvents(this.LocationRequest);

			this.LocationRequest.StartRequest();
		}

		private void StartForEnd (Visit visit) {
			this.Visit = visit;
			this.IsForEnd = true;

			this.BindEvents(this.LocationRequest);

			this.LocationRequest.StartRequest();
		}

		private void SetVisitStartLocation(MvxGeoLocation location) {
			Visit.StartLatitude = (float)location.Coordinates.Latitude;
			Visit.StartLongitude = (float)location.Coordinates.Longitude;
			// The fix must carry an accuracy value, because .Value on an empty nullable throws.
			Visit.StartAccuracy = (float)location.Coordinates.Accuracy.Value;

			// One connection covers the update, the reload with children and the sync, and it is
			// disposed when the block ends.
			using (var db = IxnovikDatabase.GetConnection()) {
				Visit.UpdateStartCoordinates(this.Visit, db);
				var updatedVisit = Db.GetWithChildren<Visit>(this.Visit.LocalId, db);
				updatedVisit.Sync(db, appointmentPersisted: false);
			}

			SyncService.PublishNow();
			// Only the start path passes the fix on to KeepAliveService.
			KeepAliveService.ProcessLocation(location);
		}

		private void SetVisitEndLocation(MvxGeoLocation location) {
			Visit.EndLatitude = (float)location.Coordinates.Latitude;
			Visit.EndLongitude = (float)location.Coordinates.Longitude;
			Visit.EndAccuracy = (float)location.Coordinates.Accuracy.Value;

			using (var db = IxnovikDatabase.GetConnection()) {
				Visit.UpdateEndCoordinates(this.Visit, db);
				var updatedVisit = Db.GetWithChildren<Visit>(this.Visit.LocalId, db);
				updatedVisit.Sync(db, appointmentPersisted: false);
			}

			SyncService.PublishNow();
		}

		private void BindEvents(ILocationRequest locationRequest) {
			locationRequest.LocationUpdateEvent += this.HandleUpdatedVisitLocationEvent;
			locationRequest.NoLocationEvent += this.HandleNoLocationEvent;
			locationRequest.LocationErrorEvent += this.HandleLocationErrorEvent;
			locationRequest.RequestExcepionEvent += this.HandleRequestExceptionEvent;
		}

		private void HandleUpdatedVisitLocationEvent(object sender, LocationUpdateArgs e) {
			// Unbinding first stops later events from this request reaching the instance.
			this.UnbindEvents(sender);

			var location = e.Location;
			if (location != null) {
				// A null location, or a visit that already has the chosen coordinates, leaves the
				// visit unchanged.
				if (this.IsForBeginning == true && this.Visit.HasStartLocation == false) {
					this.SetVisitStartLocation(location);
				} else if (this.IsForEnd == true && this.Visit.HasEndLocation == false) {
					this.SetVisitEndLocation(location);
				}
			}
		}

		private void HandleNoLocationEvent(object sender, EventArgs e) {
			this.UnbindEvents(sender);
		}

		private void HandleLocationErrorEvent(object sender, LocationRequestErrorArgs e) {
			this.UnbindEvents(sender);
			Mvx.Warning($"Could not improve visit's location: {e.Error}");
		}

		private void HandleRequestExceptionEvent(object sender, LocationRequestExceptionArgs e) {
			this.UnbindEvents(sender);
			Mvx.Warning("VisitLocationImproveService - location request interrupted unexpectedly");
		}

		/// <summary>
		/// Handlers are removed from the request that raised the event, which is the one bound in
		/// BindEvents.
		/// </summary>
		private void UnbindEvents(object sender) {
			(sender as ILocationRequest).LocationUpdateEvent -= this.HandleUpdatedVisitLocationEvent;
			(sender as ILocationRequest).NoLocationEvent -= this.HandleNoLocationEvent;
			(sender as ILocationRequest).LocationErrorEvent -= this.HandleLocationErrorEvent;
			(sender as ILocationRequest).RequestExcepionEvent -= this.HandleRequestExceptionEvent;
		}
	}
}
