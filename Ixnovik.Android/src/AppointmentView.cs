/*
 * Portrait activity showing one appointment with an embedded map. Once the view model is set it
 * inflates the layout and, if Google Play services are available, posts a swap of the view model's
 * MapArea fragment into the MapArea container; otherwise it shows the Play services error dialog.
 * The title is refreshed from Name on each resume, and the edit and cancel menu items, whose
 * titles are localized at runtime, forward to the EditAppointment and CancelAppointment commands.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Ixnovik.Core;
using Ixnovik.Core.Shared;

namespace Ixnovik.Android
{
	[Activity (ScreenOrientation = ScreenOrientation.Portrait, AlwaysRetainTaskState = true, LaunchMode = LaunchMode.SingleTop, ParentActivity = typeof(TabBarView))]
	public class AppointmentView : MvxActionBarActivity
	{
		public new AppointmentViewModel ViewModel {
			get { return base.ViewModel as AppointmentViewModel; }
			set { base.ViewModel = value;}
		}

		protected override void OnViewModelSet ()
		{
			base.OnViewModelSet();
			SetContentView(Resource.Layout.AppointmentView);
            // SetupMap needs the layout above, because the MapArea container it fills comes from
            // it.
            this.SetupMap();
		}
        
		protected override void OnResume ()
		{
			base.OnResume ();
			// Read on every resume rather than once, so a Name changed while another screen was in
			// front shows when this one returns.
			Title = ViewModel.Name;
		}

	    public override bool OnCreateOptionsMenu (IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.edit_cancel_menu, menu);
            // Titles from Localization replace whatever text the menu resource defines.
            menu.FindItem(Resource.Id.edit_menu).SetTitle(Localization.LocalizeText("edit"));
            menu.FindItem(Resource.Id.cancel_menu).SetTitle(Localization.LocalizeText("cancel"));
            return true;
	    }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.cancel_menu:
                    ViewModel.CancelAppointment.Execute(null);
                    break;
                case Resource.Id.edit_menu:
                    ViewModel.EditAppointment.Execute(null);
                    break;
            }      

            // Both handled items fall through to the base handler after running their command.
            return base.OnOptionsItemSelected(item);
        } 

		protected override void OnDestroy ()
		{
			base.OnDestroy();
		}

        private void SetupMap()
        {
            int queryResult = global::Android.Gms.Common.GooglePlayServicesUtil.IsGooglePlayServicesAvailable(this);
            if (queryResult == global::Android.Gms.Common.ConnectionResult.Success)
            {
                using (var handler = new Handler())
                {
                    // The transaction is posted to this thread's message queue, so it runs after
                    // OnViewModelSet has returned.
                    handler.Post(() => {
                        var transaction = FragmentManager.BeginTransaction();
                        // The as-cast gives null unless MapArea is an Android.App.Fragment.
                        var fragment = ViewModel.MapArea as global::Android.App.Fragment;
                        transaction.Replace(Resource.Id.MapArea, fragment);
                        transaction.Commit();
                    });
                }
            }
            else
            {
                // Request code 0; the dialog is shown and nothing here handles its outcome.
                global::Android.Gms.Common.GooglePlayServicesUtil.GetErrorDialog(queryResult, this, 0).Show();
            }
        }
	}
}
