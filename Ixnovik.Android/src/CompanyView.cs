/*
 * Portrait activity showing one company: it inflates the company layout, titles itself with the
 * company's BrandName each time it resumes, and sends its one handled menu item to the view
 * model's EditCompany command.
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
	[Activity (ScreenOrientation = ScreenOrientation.Portrait, AlwaysRetainTaskState = true, LaunchMode = LaunchMode.SingleTop, ParentActivity = typeof(TabBarView))]
	public class CompanyView : MvxActionBarActivity
	{
		public new CompanyViewModel ViewModel {
			get { return base.ViewModel as CompanyViewModel; }
			set { base.ViewModel = value;}
		}

		protected override void OnViewModelSet ()
		{
			base.OnViewModelSet();
			SetContentView(Resource.Layout.CompanyView);
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			// Read on every resume, so a BrandName changed while another screen was in front
			// appears when this activity returns.
			Title = ViewModel.BrandName;
		}

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(2131361796, menu);
            return true;
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case 2131165244:
                    ViewModel.EditCompany.Execute(null);
                    // A handled item returns true; any other item goes to the base handler.
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }
	}
}
