using System;

namespace Mirevo.MvxPlugins.Application
{
    /// <summary>
    /// Interface for the Application plugin used to interact with the Application 
    /// </summary>
    public interface IApplication
    {
        /// <summary>
        /// Generates an universal app id
        /// </summary>
        /// <returns>A generated universal app id</returns>
        string GenerateAppId(bool usingPhoneId = false, string prefix = null, string suffix = null);

        /// <summary>
        /// Gets the current application VersionName
        /// </summary>
        string VersionName { get; }

        /// <summary>
        /// Gets the current application VersionCode
        /// </summary>
        int VersionCode { get; }

        void Finish();

        /// <summary>
        /// The overloads differ only in which of title and message are set on the returned
        /// notification.
        /// </summary>
        Notification CreateNotification();
        Notification CreateNotification(string title);
        Notification CreateNotification(string title, string message);
        void ShowNotification(Notification notification);
        void ShowAlert(Alert alert);
        /// <summary>
        /// Tag and id match the values given to Notification.SetUpdateInfo.
        /// </summary>
        void CancelNotification(string tag, int id);

        /// <summary>
        /// Countdown is measured from the time of the call.
        /// </summary>
        void ScheduleNotification(Notification notification, TimeSpan countdown);
        void CancelScheduledNotification(Notification notification);

        void OpenWebSite(string url);
        void SendMail(string recipient);
        void MakeCall(string phoneNumber);
        void RouteTo(double latitude, double longitude, string label);
    }
}
