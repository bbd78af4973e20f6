/*
 * Login screen that blocks login while a package with the old app's name is installed. On each
 * resume it queries the package manager, shows an uninstall prompt if needed, and sets the view
 * model's IsLoginBlocked flag. On Marshmallow or newer it also asks for location permission.
 * OnLoginBlock is subscribed in OnResume and removed in OnPause, so one handler is attached while
 * the screen is visible.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Droid.Views;
using CustomForms.Droid.Extensions;
using Ixnovik.Core;
using Android.Support.V7.App;
using Ixnovik.Core.Shared;
using Android.Content.PM;

namespace Ixnovik.Android
{
   /// <summary>
   /// NoHistory keeps the activity out of the back stack once the user leaves it.
   /// </summary>
   [Activity(Theme = "@style/Ixnovik.Theme.NoTitle",
             NoHistory = true,
             AlwaysRetainTaskState = true,
             ScreenOrientation = ScreenOrientation.Portrait)]
   public class LoginView: MvxActivity
   {
       private const string OldAppPackageName = "me.ixnovik";

       public new LoginViewModel ViewModel
       {
           get { return base.ViewModel as LoginViewModel; }
           set { base.ViewModel = value; }
       }

		protected override void OnViewModelSet ()
		{
			base.OnViewModelSet ();

			SetContentView(Resource.Layout.LoginView);
		}

        protected override void OnResume()
        {
            base.OnResume();

            // Paired with the removal in OnPause. Without that pairing, each resume would add
            // another handler and the message would appear repeatedly.
            ViewModel.OnLoginBlock += CheckOldAppInstaled;

            if (IsAppInstalled(OldAppPackageName))
            {
                DisplayUninstallMessage();
                ViewModel.IsLoginBlocked = true;
            }
            else
            {
                ViewModel.IsLoginBlocked = false;
            }

            if (this.IsMarshmallowOrNewer())
            {
                this.GetLocationPermission();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();

            ViewModel.OnLoginBlock -= CheckOldAppInstaled;
        }

        /// <summary>
        /// Left empty so the back button does not leave the login screen.
        /// </summary>
        public override void OnBackPressed()
        {

        }

        void CheckOldAppInstaled()
        {
            if (IsAppInstalled(OldAppPackageName))
            {
                DisplayUninstallMessage();
            }
        }

        bool IsAppInstalled(string packageName)
        {
            try
            {
                // Throws NameNotFoundException when the package is absent, which is how "not
                // installed" is detected.
                PackageManager.GetPackageInfo(packageName, PackageInfoFlags.Activities);
                return true;
            }
            catch (global::Android.Content.PM.PackageManager.NameNotFoundException)
            {
                return false;
            }
        }

        void DisplayUninstallMessage()
        {
            var alert = new global::Android.App.AlertDialog.Builder(this);
            alert.SetMessage(Core.Shared.Localization.LocalizeText("uninstall_older_version"));
            // The button has no action beyond closing the dialog.
            alert.SetNeutralButton("OK", (senderAlert, args) => { });

            RunOnUiThread(() => { alert.Show(); });
        }
    }

}
