/*
 * Publishes the current user's total of done suggestion visits when an appointment message reports
 * one of that user's appointments as done. The total adds Appointment.DoneSuggestionVisitsCount to
 * the SuggestedVisitsCount of the user's stored stats.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Ixnovik.Core.Shared;
using Ixnovik.Gamification.Aggregations;
using Microsoft.AppCenter.Crashes;

namespace Ixnovik.Gamification
{
    class AggCountSuggestionVisits : AggregationBase
    {
        internal override string Code
        {
            get { return "suggestion_visits_count"; }
        }

        internal override void Subscribe(IMvxMessenger messenger)
        {
            SubscribeSafeHandler<AppointmentMessage>(messenger, HandleAppointmentDone);
        }

        private void HandleAppointmentDone(AppointmentMessage obj)
        {
            User user = IxnovikInfo.GetUserExOnError();
            Appointment appointment = obj.Sender;
            // Both conditions must hold: an appointment owned by another user, or one with any
            // status other than Done, publishes nothing.
            if (appointment.LocalPersonId == user.LocalId && appointment.Status == AppointmentStatus.Done)
            {
                int doneSuggestionVisitsCount = Appointment.DoneSuggestionVisitsCount(user) + UserStats.GetForUser(user).SuggestedVisitsCount;
                Mvx.Resolve<IMvxMessenger>()
                    .Publish(new AggregationResultMessage(this, doneSuggestionVisitsCount));
            }
        }
    }
}
