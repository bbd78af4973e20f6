/*
 * Portrait activity for accepting a suggestion: it inflates the accept layout, and its complete
 * menu item runs the view model's AcceptSuggestion command.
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
	[Activity (ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop, ParentActivity = typeof(TabBarView), AlwaysRetainTaskState = true)]
	public class SuggestionAcceptView : MvxActionBarActivity
	{
		public new SuggestionAcceptViewModel ViewModel {
			get { return base.ViewModel as SuggestionAcceptViewModel; }
			set { base.ViewModel = value;}
		}

		protected override void OnViewModelSet ()
		{
			base.OnViewModelSet();
			SetContentView(Resource.Layout.SuggestionAcceptView);
		}


        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The menu comes from the complete_menu resource, and its complete_menu item is the
            // only one handled below.
            MenuInflater.Inflate(Resource.Menu.complete_menu, menu);
            return true;
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.complete_menu:
                    // AcceptSuggestion runs with a null parameter, and returning true keeps the
                    // base handler from seeing the item.
                    ViewModel.AcceptSuggestion.Execute(null);
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }
	}
}
