/*
 * Turns each achievement-unlocked message into a local notification on platforms other than iOS.
 * The constructor subscribes to the messenger on the main thread, and HandleAction builds and
 * shows the notification. Tapping the notification opens the tab bar on the progress tab.
 */
using System;
using System.Collections.Generic;
using Mirevo.MvxPlugins.Application;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore;
using Ixnovik.Gamification.Achievements;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core
{
    public class AchievementNotificationService : IAchievementNotificationService
    {
        IApplication Application;
        IMvxMessenger Messenger;

        /// <summary>
        /// The subscription token is kept in this field so the subscription lives as long as the
        /// service does.
        /// </summary>
        MvxSubscriptionToken subscription;

        public AchievementNotificationService (IApplication application, IMvxMessenger messenger, IDevice device)
        {
            this.Application = application;
            this.Messenger = messenger;
            // On iOS no subscription is made, so no notification is shown there.
            if (device.Platform != "iOS"){
                subscription = Messenger.SubscribeOnMainThread<AchievementUnlockedMessage>(HandleAction);
            }
        }

        void HandleAction (AchievementUnlockedMessage obj)
        {
            try{
                var notification = Application.CreateNotification();
                notification.Title = Localization.LocalizeText(Shared.Resources.Strings.NOTIFICATION_ACHIEVEMENT_UNLOCKED_TITLE);
                // The message joins the achievement's title and message, for example "Explorer -
                // Visit ten clients".
                notification.Message = String.Format("{0} - {1}", obj.Achievement.Title, obj.Achievement.Message);
                notification.SetUpdateInfo("achievement_id", obj.Achievement.LocalId);

                var parameters = new MvxBundle(new Dictionary<string, string>(){
                    {"displayTab", "my_progress"}
                });
                // The same bundle is passed as both the parameter bundle and the presentation
                // bundle.
                notification.Request = new MvxViewModelRequest<TabBarViewModel>(parameters, parameters, null);

                Application.ShowNotification(notification);
            }
            catch(Exception e)
            {
                // Any failure is reported to App Center and logged, and the exception is not
                // rethrown.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                Mvx.Error("Error notifying achievement:");
                Mvx.Error(e.ToString());
            }
        }
    }
}
