/*
 * Portrait activity with a searchable list: each text change in the action-bar search box reloads
 * the view model's items with the new text, the add item appears only when the view model supplies
 * AddAction, and an optional radio group toggles the items source. Without an AddAction the
 * activity's intent is also flagged NoHistory.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Views;

using Ixnovik.Core;
using Ixnovik.Core.Shared;

namespace Ixnovik.Android
{
	[Activity (Label = "", ParentActivity = typeof(TabBarView), AlwaysRetainTaskState = true, ScreenOrientation = ScreenOrientation.Portrait)]
	public class SearchableListView : MvxActionBarActivity
	{
		public new SearchableListViewModel ViewModel {
			get { return base.ViewModel as SearchableListViewModel; }
			set { base.ViewModel = value;}
		}

		protected override void OnViewModelSet ()
		{
			base.OnViewModelSet();
			SetContentView(Resource.Layout.SearchableListView);		

			if (ViewModel.AddAction == null) {
				Intent.AddFlags (ActivityFlags.NoHistory);
			} 

			SetupSegment ();
		}
       
		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.SearchableList, menu);

			// GetActionView returns a generic Java view, so JavaCast is needed to reach the
			// support SearchView events.
			var searchView = MenuItemCompat.GetActionView (menu.FindItem (Resource.Id.search)).JavaCast<global::Android.Support.V7.Widget.SearchView> ();
			searchView.QueryTextChange += (sender, e) => {
				// Runs on every change to the query, including when it is cleared, with the whole
				// current text.
				ViewModel.LoadItems(e.NewText);
			};

			// The add item is hidden whenever AddAction is null, which keeps OnOptionsItemSelected
			// from invoking a missing delegate.
			menu.FindItem (Resource.Id.search_add).SetVisible (ViewModel.AddAction != null);

			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.search_add:
					// Only reachable through the add item, which is shown only when AddAction is
					// not null.
					ViewModel.AddAction ();
					break;
			}
			return base.OnOptionsItemSelected (item);
		}

		void SetupSegment()
		{
			// When ToggleList is false the radio group is never wired, so its changes go
			// unhandled.
			if (!ViewModel.ToggleList)
				return;

			RadioGroup radioGroup = FindViewById<RadioGroup>(Resource.Id.SearchItemsToggle);
			//Setup segment control
			radioGroup.CheckedChange += Toggle;
		}

		void Toggle(object sender, RadioGroup.CheckedChangeEventArgs e)
		{
			// Any checked change triggers the toggle; which button became checked is not read.
			ViewModel.ToggledItemsSource();
		}
	}
}
