/*
 * Portrait activity for the map screen: it inflates the map layout, takes its title from the view
 * model, places a MapFragment that shares this view model into map_view, and makes the
 * refresh-location button visible.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Ixnovik.Core;
using Ixnovik.Core.Shared;

namespace Ixnovik.Android
{
	[Activity (ScreenOrientation=ScreenOrientation.Portrait, ParentActivity=typeof(TabBarView), LaunchMode = LaunchMode.SingleTop)]
	public class MapView : MvxActionBarActivity
	{

        public new MapViewModel ViewModel
		{
			get { return base.ViewModel as MapViewModel; }
			set { base.ViewModel = value; }
		}

        protected override void OnViewModelSet()
        {
			base.OnViewModelSet();
            // The layout has to be in place before map_view and btnRefreshLocation can be found.
            SetContentView(Resource.Layout.MapView);
            Title = ViewModel.Title;

            // The hosted fragment gets this activity's view model, so it can read CyrotoMap from
            // the same instance.
            MapFragment fragment = new MapFragment();
            fragment.ViewModel = ViewModel;

            var transaction = FragmentManager.BeginTransaction();
            // Replace removes whatever fragment map_view already holds before the new one is
            // added.
            transaction.Replace(Resource.Id.map_view, fragment);
            transaction.Commit();

            var refreshBtn = FindViewById<View>(Resource.Id.btnRefreshLocation);
            refreshBtn.Visibility = ViewStates.Visible;
        }
	}
}
