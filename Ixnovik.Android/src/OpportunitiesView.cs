/*
 * Portrait activity listing a company's opportunities: it inflates the list layout, titles itself
 * with the company's BrandName, and sends its handled menu item to the view model's NewOpportunity
 * command.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Ixnovik.Core;
using Ixnovik.Core.Shared;

namespace Ixnovik.Android
{
	[Activity (ScreenOrientation = ScreenOrientation.Portrait, AlwaysRetainTaskState = true, LaunchMode = LaunchMode.SingleTop, ParentActivity = typeof(CompanyView))]
	public class OpportunitiesView : MvxActionBarActivity
	{
		public new OpportunitiesViewModel ViewModel {
			get { return base.ViewModel as OpportunitiesViewModel; }
			set { base.ViewModel = value;}
		}

		protected override void OnViewModelSet ()
		{
			base.OnViewModelSet();
			SetContentView(Resource.Layout.OpportunitiesView);
			// Company must already be set on the view model; its BrandName is read here only once.
			Title = ViewModel.Company.BrandName;
		}


        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(2131361802, menu);
            return true;
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case 2131165351:
                    // break, not return: once NewOpportunity has run, the item still goes to the
                    // base handler, and its result is returned.
                    ViewModel.NewOpportunity.Execute(null);
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }
	}
}
