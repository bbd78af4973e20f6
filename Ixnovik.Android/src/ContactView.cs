/*
 * Portrait activity showing one contact: it inflates the contact layout, titles itself with the
 * owning company's BrandName, and sends its handled menu item to the view model's EditContact
 * command.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Ixnovik.Core;

namespace Ixnovik.Android
{
	[Activity (ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop, AlwaysRetainTaskState = true, ParentActivity = typeof(ContactsView))]
	public class ContactView : MvxActionBarActivity
	{
		public new ContactViewModel ViewModel {
			get { return base.ViewModel as ContactViewModel; }
			set { base.ViewModel = value;}
		}

		protected override void OnViewModelSet ()
		{
			base.OnViewModelSet();
			SetContentView(Resource.Layout.ContactView);
			// The title names the company, not the contact, and is set only once, when the view
			// model arrives.
			Title = ViewModel.Company.BrandName;
		}


        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(2131361798, menu);
            return true;
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case 2131165249:
                    // Returning true keeps the base handler from also seeing this item.
                    ViewModel.EditContact.Execute(null);
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }
	}
}
