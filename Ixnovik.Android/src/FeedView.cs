/*
 * Screen that shows a feed bound to FeedViewModel. The layout is set once the model is attached.
 * The title is read again on each start.
 */
using Android.App;
using Android.Content.PM;

using Ixnovik.Core;
using Cirrious.MvvmCross.Droid.Views;

namespace Ixnovik.Android
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ParentActivity = typeof(CompanyView) ,LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop)]
    public class FeedView : MvxActionBarActivity
    {
        public new FeedViewModel ViewModel
        {
            get { return base.ViewModel as FeedViewModel; }
            set { base.ViewModel = value; }
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            SetContentView(Resource.Layout.FeedView);
        }

        /// <summary>
        /// The title is set on every start rather than once, so a change to ViewModel.Title shows
        /// when the activity comes back to the foreground.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            Title = ViewModel.Title;
        }
    }
}
