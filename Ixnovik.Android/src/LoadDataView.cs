/*
 * Shows a sync progress screen. Once the view model is attached, it inflates the layout and wires
 * the view model's progress and finished events to the progress bar and detail text. It then
 * starts the sync. The back button is ignored.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Droid.Views;
using Ixnovik.Core;
using System;

namespace Ixnovik.Android
{
    [Activity(Theme = "@android:style/Theme.Light.NoTitleBar",
              LaunchMode = LaunchMode.SingleTask,
              AlwaysRetainTaskState = true,
              ScreenOrientation = ScreenOrientation.Portrait)]
    public class LoadDataView : MvxActivity
    {
        public new LoadDataViewModel ViewModel
        {
            get { return base.ViewModel as LoadDataViewModel; }
            set { base.ViewModel = value; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            ViewModel.OnCreate();
        }
        
		protected override void OnViewModelSet ()
		{
			base.OnViewModelSet ();

			SetContentView(Resource.Layout.LoadData);

            ProgressBar progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            
            // Progress arrives as a fraction and is truncated to a percent, so 0.427 becomes 42.
            // Zero switches the bar to indeterminate.
            ViewModel.OnProgress += (prog) =>
            {
                var progress = (int)(prog * 100);

                RunOnUiThread(() =>
                {
                    progressBar.Indeterminate = progress == 0;
                    progressBar.Progress = progress;
                });
            };

            // The detail text is made visible whatever value the finished argument carries.
            ViewModel.OnFinished += (finished) =>
            {
                var view = FindViewById<TextView>(Resource.Id.textDetail);

                RunOnUiThread(() =>
                {
                    view.Visibility = ViewStates.Visible;
                });
            };

            // Called after both handlers are attached, so events raised early in the sync reach
            // the UI.
            ViewModel.DoSync();
        }

        public override void OnBackPressed()
        {

        }
    }
}
