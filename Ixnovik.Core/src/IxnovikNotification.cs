/*
 * Static helpers that build and show local notifications for appointments, opportunity invites and
 * plain messages. Each method resolves IApplication through Mvx, creates a notification, fills in
 * its title and message, and shows it. Tags set with SetUpdateInfo pair a notification with its
 * record. The appointment and opportunity methods first check that the record belongs to the
 * current user and return silently when it does not.
 */
using System;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Mirevo.MvxPlugins.Application;
using Ixnovik.Core.Shared;
using Ixnovik.Core.DataModel;
using System.Linq;
using Cirrious.MvvmCross.Localization;
using Ixnovik.Core.Background;

namespace Ixnovik.Core
{
    public abstract class IxnovikNotification
    {
        /// <summary>
        /// The method has no await, so it runs synchronously and shows the notification with the
        /// given title and message.
        /// </summary>
        public static async void NotifyMessage(string title, string message)
        {
            var app = Mvx.Resolve<IApplication>();
            var notification = app.CreateNotification(title, message);
            app.ShowNotification(notification);
        }

        public static void NotifyAppointment(string title, string message, Appointment appointment, params Object[] additionalInfo)
        {
            var user = IxnovikInfo.GetUser();
            // Appointments of other people are ignored, so nothing is shown for them.
            if (appointment.GlobalPersonId != user.GlobalId)
                return;
            
            var req = new MvxBundle(new System.Collections.Generic.Dictionary<string,string>(){
                {"LocalId", appointment.LocalId.ToString()}
            });
            
            // The appointment name is always format argument {0}, and the additionalInfo values
            // follow as {1} and up. For example, the message "{0} starts in {1} min" with
            // additionalInfo [15] and the name "Visit" gives "Visit starts in 15 min".
            object[] args = new[] { appointment.Name };
            args = args.Concat(additionalInfo).ToArray();
            
            var app = Mvx.Resolve<IApplication>();
            var notification = app.CreateNotification();
            notification.Title     = title;
            notification.Message   = String.Format(message, args);
            // CancelAppointmentNotification uses the same "appointment" key and LocalId to cancel
            // this notification.
            notification.SetUpdateInfo("appointment", appointment.LocalId);
            if (appointment.Status == AppointmentStatus.ToDo)
                notification.Request = new MvxViewModelRequest<AppointmentViewModel>(req, null, null);
            else
                notification.Request = new MvxViewModelRequest<AppointmentInProgressViewModel>(req, null, null);
            
            app.ShowNotification(notification);
        }

        public static void CancelAppointmentNotification(Appointment appointment)
        {
            var app = Mvx.Resolve<IApplication>();
            // This removes the notification tagged with the same key and LocalId that
            // NotifyAppointment set.
            app.CancelNotification("appointment", appointment.LocalId);
        }
        
        /// <summary>
        /// This method might generate invite (future) or join (current) notification depending on invitation status.
        /// </summary>
        public static void NotifyOpportunity(OpportunityInvite invite)
        {
            var userGlobalId = IxnovikInfo.GetUserGlobalId();
            // The invite is reloaded with its children so that InvitedBy and Opportunity are
            // filled in for the message text.
            invite = Db.GetWithChildren<OpportunityInvite>(invite);
            if (invite.GlobalInvitesId == userGlobalId)
            {
                // Invites with a status other than OPEN or ACCEPTED show nothing.
                if (invite.Status == OpportunityInviteStatus.OPEN)
                    IxnovikNotification.NotifyOpportunityInvite(invite);
                else if (invite.Status == OpportunityInviteStatus.ACCEPTED)
                    IxnovikNotification.NotifyOpportunityJoin(invite);
            }
        }

        public static void NotifyOpportunityInvite(OpportunityInvite invite)
        {
            var user = IxnovikInfo.GetUser();
            // The guard repeats the user and status checks, so the method can also be called
            // directly.
            if (invite.GlobalInvitesId != user.GlobalId || invite.Status != OpportunityInviteStatus.OPEN)
                return;
            
            var app = Mvx.Resolve<IApplication>();
            var notification = app.CreateNotification();
            notification.Title = Localization.LocalizeText("notification_invited_to_opportunity_title");
            notification.Message = String.Format(
                Localization.LocalizeText("notification_invited_to_opportunity"), 
                invite.InvitedBy.FirstName,
                invite.Opportunity.Name);
            
            // Invite and join notifications share the "opportunity_invite" key for the same invite
            // LocalId.
            notification.SetUpdateInfo("opportunity_invite", invite.LocalId);
            app.ShowNotification(notification);
        }
        
        public static void NotifyOpportunityJoin(OpportunityInvite invite)
        {
            var user = IxnovikInfo.GetUser();
            // Only an ACCEPTED invite for the current user gets the join notification.
            if (invite.GlobalInvitesId != user.GlobalId || invite.Status != OpportunityInviteStatus.ACCEPTED)
                return;
            
            var app = Mvx.Resolve<IApplication>();
            var notification = app.CreateNotification();
            notification.Title = Localization.LocalizeText("notification_joined_opportunity_title");
            notification.Message = String.Format(
                Localization.LocalizeText("notification_joined_opportunity"),
                invite.Opportunity.Name);
            
            notification.SetUpdateInfo("opportunity_invite", invite.LocalId);
            app.ShowNotification(notification);
        }
    }
}
