/*
 * Portrait activity that inflates the suggestion layout once MvvmCross has set its
 * SuggestionViewModel.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Ixnovik.Android;
using Ixnovik.Core;

namespace Ixnovik.Android
{
	[Activity (ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop, ParentActivity = typeof(TabBarView), AlwaysRetainTaskState = true)]
	public class SuggestionView : MvxActionBarActivity
	{
		public new SuggestionViewModel ViewModel {
			get { return base.ViewModel as SuggestionViewModel; }
			set { base.ViewModel = value;}
		}

		protected override void OnViewModelSet ()
		{
			base.OnViewModelSet();
			SetContentView(Resource.Layout.SuggestionView);
		}
	}
}
