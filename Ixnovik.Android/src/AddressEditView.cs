/*
 * Android screen for editing an address, bound through MvvmCross to AddressEditViewModel. The
 * layout is set only once the view model exists, which lets the title come from the address's
 * company brand name. A save item in the action bar runs the view model's Save command.
 */
using Android.App;
using Android.Content.PM;
using Android.Support.V7.Widget;
using Android.Views;
using Cirrious.MvvmCross.Droid.Views;
using Ixnovik.Core;
using Ixnovik.Core.DataModel;

namespace Ixnovik.Android
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ParentActivity = typeof(SearchableListView), AlwaysRetainTaskState = true, LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop)]
    public class AddressEditView : MvxActionBarActivity
    {
        /// <summary>
        /// Re-types the base ViewModel. The getter returns null if the bound model is not an
        /// AddressEditViewModel.
        /// </summary>
        public new AddressEditViewModel ViewModel
        {
            get { return base.ViewModel as AddressEditViewModel; }
            set { base.ViewModel = value; }
        }

        /// <summary>
        /// Runs after MvvmCross has attached the view model, so ViewModel.Address can be read here;
        /// calling it earlier would find no model.
        /// </summary>
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            SetContentView(Resource.Layout.AddressEditView);
            Title = ViewModel.Address.Company.BrandName;
            // Hide unnecessary map pin
            var pin = FindViewById(Resource.Id.mapPin);
            // Gone, unlike Invisible, also frees the space the pin took in the layout.
            pin.Visibility = ViewStates.Gone;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.address_edit, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The save item is consumed here with true. Any other item, including the up/home
                // button, goes to the base handler.
                case Resource.Id.address_edit_save:
                    ViewModel.Save.Execute();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
    }
}
