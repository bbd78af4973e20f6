/*
 * Portrait activity listing a company's contacts: it inflates the contacts layout, titles itself
 * with the company's BrandName, and sends its one handled menu item to the view model's NewContact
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
	public class ContactsView : MvxActionBarActivity
	{
		public new ContactsViewModel ViewModel {
			get { return base.ViewModel as ContactsViewModel; }
			set { base.ViewModel = value;}
		}

		protected override void OnViewModelSet ()
		{
			base.OnViewModelSet();
			SetContentView(Resource.Layout.ContactsView);
			// Company must be set on the view model before this runs; its BrandName is read
			// straight away.
			Title = ViewModel.Company.BrandName;
		}

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(2131361799, menu);
            return true;
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case 2131165254:
                    // A handled item returns true; every other item goes to the base handler.
                    ViewModel.NewContact.Execute(null);
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }
	}
}
