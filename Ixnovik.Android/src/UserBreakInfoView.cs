/*
 * A portrait activity that shows break information for a UserBreakInfoViewModel, with TabBarView
 * as its Up parent.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Cirrious.MvvmCross.Droid.Views;
using Ixnovik.Core;
using Ixnovik.Core.DataModel;
using Android.Text;

namespace Ixnovik.Android
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ParentActivity = typeof(TabBarView), LaunchMode = LaunchMode.SingleTop, AlwaysRetainTaskState = true)]
	public class UserBreakInfoView : MvxActionBarActivity
	{
		public new UserBreakInfoViewModel ViewModel
		{
			get => base.ViewModel as UserBreakInfoViewModel;
			set => base.ViewModel = value;
		}

		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();
			// The layout is set only after the view model exists, so its bindings have a source.
			SetContentView(Resource.Layout.UserBreakInfoPage);
		}
	}
}
