/*
 * Reacts to each location fix by deciding whether the user's current appointment should end and
 * whether another should start. ProcessLocation reloads the distance thresholds into static
 * fields. It ends the current appointment only when the fix is far from it, then looks for a due
 * appointment whose address is near. If one starts, the user quits the office; otherwise
 * UserInOfficeService receives the fix. Any exception inside ProcessLocation is logged and
 * reported to App Center instead of being rethrown.
 */
using System;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Location;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core
{
	public class AgendaService : BaseService
	{
		/// <summary>
		/// Distance thresholds for the LocationHelper checks. LoadSettings re-reads them on every
		/// ProcessLocation call, so they must be loaded before any distance check runs.
		/// </summary>
		private static int AppointmentAutoStartDistance;
		private static int AppointmentAutoStopDistance;

		public static void ProcessLocation(MvxGeoLocation location)
		{
			try
			{
				Mvx.Trace ("LocationService -> started");
				LoadSettings();

				Appointment appointment = Ixnovik.Core.DataModel.Appointment.GetCurrentAppointment(GetUser);
				if (appointment != null)
				{
					appointment = GetAppointmentDetails(appointment);
					// If the running appointment cannot be finished, the method returns at once.
					// No other appointment is started, and UserInOfficeService gets no fix while
					// one is still running.
					if (CanFinishAppointment(location, appointment))
						FinishAppointment(appointment, location);
					else
						return;
				}

				Appointment startedAppointment = StartAppointmentFromLocation(location);
				if (startedAppointment != null)
					UserInOfficeService.QuitOffice();
				else
					UserInOfficeService.ProcessLocation(location);
			}
			catch (Exception e)
			{
				Mvx.Error ("AgendaService.ProcessLocation - unhandled exception: " + e.ToString());
				Microsoft.AppCenter.Crashes.Crashes.TrackError (e);
			}
		}


		private static void LoadSettings()
		{
			AppointmentAutoStartDistance = IxnovikInfo.GetSetting<int>("appointment_auto_start_distance");
			AppointmentAutoStopDistance = IxnovikInfo.GetSetting<int>("appointment_auto_stop_distance");
		}

		/// <summary>
		/// Reloads the appointment, its visit and, when set, the visit address, all with their
		/// children. Callers must use the returned instance, not the one they passed in.
		/// </summary>
		private static Appointment GetAppointmentDetails(Appointment appointment)
		{
			appointment = Db.GetWithChildren<Appointment>(appointment.LocalId);
			appointment.Visit = Db.GetWithChildren<Visit>(appointment.Visit.LocalId);
			if (appointment.Visit.Address != null) 
				appointment.Visit.Address = Db.GetWithChildren<Address>(appointment.Visit.Address.LocalId);

			return appointment;
		}

		private static bool CanFinishAppointment(MvxGeoLocation location, Appointment appointment)
		{
			// Only Far ends the appointment. A manually started visit with no start location
			// yields Uncertain, so location never ends it. Without a start location the address is
			// measured; otherwise the visit itself is.
			DistanceResult distance;
			if (!appointment.Visit.HasStartLocation)
			{
				if (appointment.Visit.ManuallyStarted)
					distance = DistanceResult.Uncertain;
				else
					distance = LocationHelper.AddressNearLocation(location, appointment.Visit.Address, AppointmentAutoStopDistance);
			}
			else
				distance = LocationHelper.VisitNearLocation(location, appointment.Visit, AppointmentAutoStopDistance);

			return distance == DistanceResult.Far;
		}


		private static void FinishAppointment(Appointment appointment, MvxGeoLocation geolocation)
		{
			Location location = LocationHelper.ConvertMvxGeoLocation(geolocation);
			// ManuallyStopped is cleared before EndAppointment runs, so the visit is recorded as
			// stopped by location.
			appointment.Visit.ManuallyStopped = false;
			Appointment.EndAppointment(appointment, location);

			SyncService.PublishNow();
			string title = Localization.LocalizeText("notification_appointment_ended_title");
			string message = Localization.LocalizeText("notification_appointment_ended");
			string endTime = appointment.Visit.EndTime.ToString("t");
			IxnovikNotification.CancelAppointmentNotification(appointment);
			IxnovikNotification.NotifyAppointment(title, message, appointment, endTime);
		}


		private static Appointment StartAppointmentFromLocation(MvxGeoLocation location)
		{
			Mvx.Trace("LocationService -> checking Appointments and Suggestions to start");
			// The first appointment that is on time and Near within the start distance is started
			// and returned. A failure on one appointment is logged and the loop moves on. Null
			// means nothing started.
			foreach (var appointment in Appointment.GetAppointmentsToDo(GetUser))
			{
				try
				{
					Appointment detailedAppointment = GetAppointmentDetails(appointment);
					if (Appointment.IsOnTime(detailedAppointment) && 
						LocationHelper.AddressNearLocation(location, detailedAppointment.Visit.Address, AppointmentAutoStartDistance) == DistanceResult.Near)
					{
						Location gps = LocationHelper.ConvertMvxGeoLocation(location);
						return StartAppointment(detailedAppointment, gps);
					}
				}
				catch (Exception)
				{
					Mvx.Error("Could not check appointment to start: " + appointment.LocalId.ToString());
				}
			}
			return null;
		}


		private static Appointment StartAppointment(Appointment appointment, Location location)
		{
			Appointment.StartAppointment(appointment, location);
			NotifyStartedAppointment(appointment);
			Mvx.Trace("Appointment started from geolocation.");

			return appointment;
		}


		private static void NotifyStartedAppointment(Appointment startedAppointment)
		{
			string title = Localization.LocalizeText("notification_appointment_started_title");
			string message = Localization.LocalizeText("notification_appointment_started");
			string startTime = startedAppointment.Visit.StartTime.ToString("t");
			IxnovikNotification.CancelAppointmentNotification(startedAppointment);
			IxnovikNotification.NotifyAppointment(title, message, startedAppointment, startTime);
		}
	}
}
