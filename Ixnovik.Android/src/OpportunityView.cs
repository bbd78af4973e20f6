/*
 * Portrait activity showing one opportunity: it inflates the opportunity layout, titles itself
 * with the owning company's BrandName, and sends its handled menu item to the view model's
 * EditOpportunity command.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Ixnovik.Core;
using Ixnovik.Core.Shared;

namespace Ixnovik.Android
{
	[Activity (ScreenOrientation = ScreenOrientation.Portrait, Label="", AlwaysRetainTaskState = true, LaunchMode = LaunchMode.SingleTop, ParentActivity = typeof(OpportunitiesView))]
	public class OpportunityView : MvxActionBarActivity
	{
		public new OpportunityViewModel ViewModel {
			get { return base.ViewModel as OpportunityViewModel; }
			set { base.ViewModel = value;}
		}

		protected override void OnViewModelSet ()
		{
			base.OnViewModelSet();
			SetContentView(Resource.Layout.OpportunityView);
			// Read only once here; a BrandName changed later is not shown until the view model is
			// set again.
			Title = ViewModel.Company.BrandName;
		}


        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(2131361804, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case 2131165352:
                    // EditOpportunity runs with a null parameter, then the base handler still
                    // receives the item.
                    ViewModel.EditOpportunity.Execute(null);
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }
	}
}
