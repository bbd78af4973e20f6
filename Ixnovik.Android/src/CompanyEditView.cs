/*
 * Portrait activity for creating or editing a company: it inflates the edit layout, chooses its
 * title by whether the company is already stored, and routes the save menu item to the view
 * model's Save command.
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
	[Activity (ScreenOrientation = ScreenOrientation.Portrait, AlwaysRetainTaskState = true, Label="",  ParentActivity = typeof(CompanyView))]
	public class CompanyEditView : MvxActionBarActivity
	{
		public new CompanyEditViewModel ViewModel {
			get { return base.ViewModel as CompanyEditViewModel; }
			set { base.ViewModel = value;}
		}

		protected override void OnViewModelSet ()
		{
			base.OnViewModelSet();
			SetContentView(Resource.Layout.CompanyEditView);
			// A LocalId above zero counts as an existing company titled with its BrandName; zero
			// or any negative value gets the localized new-company title.
			if (ViewModel.Company.LocalId > 0)
				Title = ViewModel.Company.BrandName;
			else
				Title = Localization.LocalizeText ("new_company");
		}

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {            
            // OnPrepareOptionsMenu runs before each showing of the menu, so the menu is cleared
            // first to keep the items from being added again every time.
            menu.Clear();
            MenuInflater.Inflate(2131361795, menu);
            return true;
        }
            

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case 2131165245:
                    ViewModel.Save.Execute(null);
                    // Returning true consumes the item, so the base handler never sees it.
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }
	}
}
