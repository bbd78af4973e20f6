/*
 * Portrait activity for editing an appointment: once MvvmCross sets the view model it inflates the
 * edit layout, and picking the save item in the action bar runs the view model's Save command.
 */
using Android.App;
using Android.Content.PM;
using Ixnovik.Core;

namespace Ixnovik.Android
{
	[Activity (ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop, AlwaysRetainTaskState = true, ParentActivity = typeof(AppointmentView))]
	public class AppointmentEditView : MvxActionBarActivity
	{
		/// <summary>
		/// The as-cast yields null when the framework holds any other view model type, so every
		/// member below depends on a matching AppointmentEditViewModel.
		/// </summary>
		public new AppointmentEditViewModel ViewModel {
			get { return base.ViewModel as AppointmentEditViewModel; }
			set { base.ViewModel = value;}
		}

		protected override void OnViewModelSet ()
		{
			base.OnViewModelSet();
			SetContentView(Resource.Layout.AppointmentEditView);
		}

        public override bool OnCreateOptionsMenu(global::Android.Views.IMenu menu)
        {
            MenuInflater.Inflate(2131361793, menu);
            return true;
        }


        public override bool OnOptionsItemSelected(global::Android.Views.IMenuItem item)
        {
            switch (item.ItemId)
            {
                case 2131165219:
                    // Save runs with a null parameter. The break then lets the item continue to
                    // the base handler, whose result is returned.
                    ViewModel.Save.Execute(null);
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }
	}
}
