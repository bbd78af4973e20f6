/*
 * Serves as the periodic entry point once the initial sync is done. It starts a location request
 * at most once per interval, then sends late-appointment and open-invitation notifications. The
 * request's outcome comes back asynchronously through the four ILocationRequest events. Handlers
 * are bound before StartRequest, and each handler unbinds all four, so one outcome per request
 * reaches KeepAliveService; a found position also goes to AgendaService. isBound, guarded by
 * eventBindLock, keeps handlers from being attached twice.
 */
using System;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Plugins.Location;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core
{
	public class LocationService : BaseService, ILocationService
	{
		private DateTime LastRunTime;
		private ILocationRequest locationRequest;
		private bool isBound;
		private object runLock = new object();
		private object eventBindLock = new object();

		private bool IsInitialSyncComplete
		{
			get { return IxnovikInfo.GetSetting<bool>("initial_sync_complete"); }
		}

		internal static TimeSpan LocationFixMinInterval
		{
			get {
				// Four fifths of the keepalive short period in minutes, with integer division
				// first: 10 gives 8 minutes, 7 gives 4, and any value under 5 gives zero.
				return TimeSpan.FromMinutes(IxnovikInfo.GetSetting<int>("keepalive_short_period", Constants.KeepAlive.SHORT_PERIOD_DEFAULT_VALUE) / 5 * 4);
			}
		}

		private bool IsNewRunAllowed
		{
			get { return DateTime.Now - LastRunTime > LocationFixMinInterval; }
		}

		public LocationService()
		{
			locationRequest = Mvx.Resolve<ILocationRequest>();
			// MinValue makes the first Run always allowed to attempt a fix.
			LastRunTime = DateTime.MinValue;
		}

		/**
		 * Attention: called from BackgroundLocationPoller so it must run on any
		 * thread without relying on GUI or UI stuff/messages.
		 * This code is also ran by BackgroundService which could run on 'killed'
		 * Android/iOS apps.
		 */
		public void Run()
		{
			// Serializes concurrent callers; the notifications run on every call after initial
			// sync, even when the fix is skipped for the interval.
			lock (runLock) {
				if (IsInitialSyncComplete) {
					if (IsNewRunAllowed) {
						// Set before LocationFix's own checks, so a run that skips the fix for
						// user, keepalive or working-hour reasons still waits a full interval.
						LastRunTime = DateTime.Now;
						LocationFix();
					}
					NotifyLateAppointments();
					NotifyOpportunityInvitations();
				}
			}
		}

		public void Stop()
		{
			// Cancelling first means the request publishes no result; unbinding then drops the
			// handlers.
			locationRequest.Cancel();
			UnbindEvents(locationRequest);
		}

		private void LocationFix()
		{
			// A fix is only requested for a signed-in user, when KeepAliveService needs a position
			// and within working hours.
			if (GetUser == null || !KeepAliveService.IsNewLocationRequired || !AccountWorkingDay.IsInWorkingHour())
				return;

			Mvx.Trace("LocationService: running location fix");
			BindEvents(locationRequest);
			locationRequest.StartRequest();
		}

		private void BindEvents(ILocationRequest locationRequest)
		{
			lock (eventBindLock) {
				// Repeated fixes while a request is outstanding do not add a second set of
				// handlers, which would process one result twice.
				if (!isBound) {
					locationRequest.LocationUpdateEvent += HandleLocationUpdateEvent;
					locationRequest.NoLocationEvent += HandleNoLocationEvent;
					locationRequest.LocationErrorEvent += HandleLocationErrorEvent;
					locationRequest.RequestExcepionEvent += HandleRequestExceptionEvent;
					isBound = true;
				}
			}
		}

		private void HandleLocationUpdateEvent(object sender, LocationUpdateArgs e)
		{
			// Unbinding first means later events from the same request reach no handler.
			UnbindEvents(sender);
			RunFix(e.Location);
		}

		private void HandleNoLocationEvent(object sender, EventArgs e)
		{
			UnbindEvents(sender);
			Mvx.Trace("LocationService: position not found");
			KeepAliveService.ProcessWithoutLocation();
		}

		private void HandleLocationErrorEvent(object sender, LocationRequestErrorArgs e)
		{

			UnbindEvents(sender);
			Mvx.Error("LocationService - could not fetch location: " + e.Error.ToString());
			KeepAliveService.ProcessWithoutLocation();
		}

		private void HandleRequestExceptionEvent(object sender, LocationRequestExceptionArgs e)
		{
			UnbindEvents(sender);
			Mvx.Error("LocationService - location request interrupted unexpectedly");
			KeepAliveService.ProcessWithoutLocation();
		}

		private void UnbindEvents(object sender)
		{
			lock (eventBindLock) {
				// The sender is cast to ILocationRequest; Stop passes the service's own request.
				if (isBound) {
					(sender as ILocationRequest).LocationUpdateEvent -= HandleLocationUpdateEvent;
					(sender as ILocationRequest).NoLocationEvent -= HandleNoLocationEvent;
					(sender as ILocationRequest).LocationErrorEvent -= HandleLocationErrorEvent;
					(sender as ILocationRequest).RequestExcepionEvent -= HandleRequestExceptionEvent;
					isBound = false;
				};
			}
		}

		private void RunFix(MvxGeoLocation location)
		{
			Mvx.Trace("LocationService - Position found, checking if there's something to do");
			KeepAliveService.ProcessLocation(location);
			AgendaService.ProcessLocation(location);
		}

		public void NotifyLateAppointments()
		{
			if (GetUser == null) return;

			Mvx.Trace("LocationService: fetching late appointments");

			// Each appointment is reloaded with its children, and a failure on one is logged
			// without stopping the rest.
			foreach (Appointment apt in Appointment.GetAppointmentsToDo(GetUser)) {
				try {
					Appointment appointment = Db.GetWithChildren<Appointment>(apt);
					if (appointment.IsComplete() && appointment.IsLate()) {
						IxnovikNotification.NotifyAppointment(
							Localization.LocalizeText("notification_appointment_late_title"),
							Localization.LocalizeText("notification_appointment_late"),
							appointment);
					}
				}
				catch (Exception ex) {
					Mvx.Error("LocationService - late appointment has something wrong: " + ex.ToString());
				}
			}
		}

		public void NotifyOpportunityInvitations()
		{
			if (GetUser == null) return;

			Mvx.Trace("LocationService: fetching opportunity invites");

			foreach (OpportunityInvite oppINV in OpportunityInvite.GetNotifyingInvites(GetUser)) {
				try {
					// Only invites still in OPEN status after reloading produce a notification.
					OpportunityInvite invite = Db.GetWithChildren<OpportunityInvite>(oppINV);
					if (invite.Status == OpportunityInviteStatus.OPEN)
						IxnovikNotification.NotifyOpportunityInvite(invite);
				}
				catch (Exception ex) {
					Mvx.Error("LocationService - opportunity invite has something wrong: " + ex.ToString());
				}
			}
		}

		internal void ResetLastRunTime()
		{
			// Lets the next Run attempt a fix immediately instead of waiting for the interval.
			LastRunTime = DateTime.MinValue;
		}
	}

}
