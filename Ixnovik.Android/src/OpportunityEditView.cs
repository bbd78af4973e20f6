/*
 * Portrait activity for editing an opportunity: it inflates the edit layout, titles itself with
 * the owning company's BrandName, and routes the save menu item to the view model's Save command.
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
	[Activity (ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop, AlwaysRetainTaskState = true, ParentActivity = typeof(OpportunityView), Label="")]
	public class OpportunityEditView : MvxActionBarActivity
	{
		public new OpportunityEditViewModel ViewModel {
			get { return base.ViewModel as OpportunityEditViewModel; }
			set { base.ViewModel = value;}
		}

		protected override void OnViewModelSet ()
		{
			base.OnViewModelSet();

			SetContentView(Resource.Layout.OpportunityEditView);
			// The title names the company, not the opportunity, and is set once, when the view
			// model arrives.
			Title = ViewModel.Company.BrandName;
		}


        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(2131361803, menu);
            return true;
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case 2131165353:
                    // After Save runs the item continues to the base handler, and its return value
                    // decides whether the item counts as handled.
                    ViewModel.Save.Execute(null);
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }
	}
}
