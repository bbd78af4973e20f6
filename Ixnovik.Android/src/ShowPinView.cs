/*
 * Portrait activity that shows the PIN view model's layout once the view model is attached. It
 * ignores the back button, so the screen cannot be dismissed that way.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Droid.Views;
using Ixnovik.Core;

namespace Ixnovik.Android
{
    /// <summary>
    /// AlwaysRetainTaskState keeps the task's activity stack when the user returns later.
    /// </summary>
    [Activity(Theme = "@android:style/Theme.Light.NoTitleBar",
              AlwaysRetainTaskState = true,
              ScreenOrientation = ScreenOrientation.Portrait)]
    public class ShowPinView: MvxActivity
   {
       public new ShowPinViewModel ViewModel
       {
           get { return base.ViewModel as ShowPinViewModel; }
           set { base.ViewModel = value; }
       }

		protected override void OnViewModelSet ()
		{
			base.OnViewModelSet ();

			SetContentView(Resource.Layout.ShowPinView);
		}

        public override void OnBackPressed()
        {

        }
    }

}
