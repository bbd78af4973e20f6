/*
 * Portrait activity for an appointment in progress: after the view model is set it inflates the
 * in-progress layout and titles the screen with the view model's Name, with the soft keyboard
 * hidden when it opens.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Ixnovik.Core;

namespace Ixnovik.Android
{
	[Activity (ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop, ParentActivity = typeof(AppointmentView), AlwaysRetainTaskState = true, WindowSoftInputMode = SoftInput.StateHidden)]
	public class AppointmentInProgressView : MvxActionBarActivity
	{
		public new AppointmentInProgressViewModel ViewModel {
			get { return base.ViewModel as AppointmentInProgressViewModel; }
			set { base.ViewModel = value;}
		}

		protected override void OnViewModelSet ()
		{
			base.OnViewModelSet();
			SetContentView(Resource.Layout.AppointmentInProgressView);
			// The title is read once here and is not refreshed when the activity resumes.
			Title = ViewModel.Name;
		}
	}
}
