/*
 * Starts and finishes appointments with localized notifications, and decides from a geolocation
 * whether a running appointment is far enough away to end. StartAppointment and FinishAppointment
 * hand the state change to the Appointment class. They then cancel any notification already shown
 * for that appointment and post a new one with the start or end time. Finishing also publishes
 * pending changes through SyncService at once. The distance settings are read once, when the class
 * is first used, and CanFinishAppointment measures against the stop distance.
 */
using Cyroto.MvxPlugins.UI.Core;
using Cyroto.MvxPlugins.Location.Core;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Cirrious.MvvmCross.Plugins.Location;

namespace Ixnovik.Core
{
    public static class AppointmentHelper
    {
        private static int AppointmentAutoStartDistance = IxnovikInfo.GetSetting<int>("appointment_auto_start_distance");
        /// <summary>
        /// Radius passed to the location helpers in CanFinishAppointment.
        /// </summary>
        private static int AppointmentAutoStopDistance = IxnovikInfo.GetSetting<int>("appointment_auto_stop_distance");

        public static Appointment StartAppointment(Appointment appointment, Location location)
        {
            // The state change runs before the notification, so the notification formats the
            // visit's start time as it stands after this call.
            Appointment.StartAppointment(appointment, location);
            NotifyStartedAppointment(appointment);
            Mvx.Trace("Appointment started from geolocation.");

            return appointment;
        }

        public static void FinishAppointment(Appointment appointment, Location location)
        {
            // Marks the stop as not manual before EndAppointment records the end.
            appointment.Visit.ManuallyStopped = false;

            Appointment.EndAppointment(appointment, location);
            // Publishes right after ending, so the finished visit goes out without waiting for a
            // later sync.
            SyncService.PublishNow();

            string endedAppointmentTitle = Localization.LocalizeText("notification_appointment_ended_title");
            string endedAppointmentActionMessage = Localization.LocalizeText("notification_appointment_ended");
            // "t" is the current culture's short time pattern, for example 14:05 or 2:05 PM.
            string endTime = appointment.Visit.EndTime.ToString("t");
            // Cancelling first leaves only the new notification for this appointment instead of
            // stacking a second one.
            IxnovikNotification.CancelAppointmentNotification(appointment);
            IxnovikNotification.NotifyAppointment(
                                       endedAppointmentTitle,
                                       endedAppointmentActionMessage,
                                       appointment,
                                       endTime);
        }

        private static void NotifyStartedAppointment(Appointment startedAppointment)
        {
            string startAppointmentTitle = Localization.LocalizeText("notification_appointment_started_title");
            string startAppointmentActionMessage = Localization.LocalizeText("notification_appointment_started");
            string startTime = startedAppointment.Visit.StartTime.ToString("t");
            IxnovikNotification.CancelAppointmentNotification(startedAppointment);
            IxnovikNotification.NotifyAppointment(
                                       startAppointmentTitle,
                                       startAppointmentActionMessage,
                                       startedAppointment,
                                       startTime);
        }

        public static bool CanFinishAppointment(MvxGeoLocation location, Appointment appointment)
        {
            // There are three cases. A visit with a start location is measured from where it
            // started. A manually started visit with no start location is Uncertain. Otherwise the
            // distance is measured to the visit's address.
            var result = appointment.Visit.HasStartLocation
                ? LocationHelper.VisitNearLocation(location, appointment.Visit, AppointmentAutoStopDistance)
                : appointment.Visit.ManuallyStarted ? DistanceResult.Uncertain
                        : LocationHelper.AddressNearLocation(location, appointment.Visit.Address, AppointmentAutoStopDistance);

            // Only Far returns true; any other result, including Uncertain, keeps the appointment
            // open.
            return result == DistanceResult.Far;
        }
    }
}
