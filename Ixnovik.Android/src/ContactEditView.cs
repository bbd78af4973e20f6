/*
 * Portrait activity for creating or editing a contact of a company: it inflates the edit layout,
 * picks a title by whether the contact is new, and routes the save menu item to the view model's
 * Save command.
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
	[Activity (ScreenOrientation = ScreenOrientation.Portrait, AlwaysRetainTaskState = true, LaunchMode = LaunchMode.SingleTop, ParentActivity = typeof(ContactView))]
	public class ContactEditView : MvxActionBarActivity
	{
		public new ContactEditViewModel ViewModel {
			get { return base.ViewModel as ContactEditViewModel; }
			set { base.ViewModel = value;}
		}

		protected override void OnViewModelSet ()
		{
			base.OnViewModelSet();
			SetContentView(Resource.Layout.ContactEditView);

			// Only a LocalId of exactly zero marks a new contact, titled with the localized
			// new_contact_for text taking the company's BrandName as its argument; any other value
			// just shows the BrandName.
			if (ViewModel.Contact.LocalId == 0)
				Title = Localization.LocalizeText ("new_contact_for", ViewModel.Company.BrandName);
			else
				Title = ViewModel.Company.BrandName;
		}


        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(2131361797, menu);
            return true;
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case 2131165250:
                    ViewModel.Save.Execute(null);
                    // True consumes the item, so the base handler runs only for items not matched
                    // here.
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }
	}
}
