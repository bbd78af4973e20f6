/*
 * PIN entry screen. The layout is set when the view model arrives, and OnCreate then wires the
 * listed key buttons. Each digit or symbol key appends its label to the view model's PinCode, and
 * the c key removes the last character. The same handlers are detached in OnDestroy. Back sends
 * the whole task to the background instead of closing the screen.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Ixnovik.Core;

namespace Ixnovik.Android
{
	[Activity(
	    ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait,
	    AlwaysRetainTaskState = true, NoHistory = true)]
	public class PinInputView : MvxActionBarActivity
	{
		public new PinInputViewModel ViewModel
		{
			get { return base.ViewModel as PinInputViewModel; }
			set { base.ViewModel = value; }
		}

		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();
			// FindViewById in OnCreate relies on this layout already being in place.
			SetContentView(Resource.Layout.PinInputView);
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			FindViewById(Resource.Id.pin_button_pound).Click += HandleClick;
			FindViewById(Resource.Id.pin_button_s).Click += HandleClick;
			FindViewById(Resource.Id.pin_button_9).Click += HandleClick;
			FindViewById(Resource.Id.pin_button_6).Click += HandleClick;
			FindViewById(Resource.Id.pin_button_3).Click += HandleClick;
			FindViewById(Resource.Id.pin_button_1).Click += HandleClick;
			FindViewById(Resource.Id.pin_button_8).Click += HandleClick;
			FindViewById(Resource.Id.pin_button_5).Click += HandleClick;
			FindViewById(Resource.Id.pin_button_2).Click += HandleClick;
			FindViewById(Resource.Id.pin_button_0).Click += HandleClick;
			FindViewById(Resource.Id.pin_button_c).Click += HandleBackspace;

            ViewModel.OnCreate ();
		}

		public override void OnBackPressed()
		{
			// Back never finishes this activity; the task is backgrounded, so the PIN screen
			// cannot be dismissed this way.
			MoveTaskToBack(true);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			FindViewById(Resource.Id.pin_button_pound).Click -= HandleClick;
			FindViewById(Resource.Id.pin_button_s).Click -= HandleClick;
			FindViewById(Resource.Id.pin_button_9).Click -= HandleClick;
			FindViewById(Resource.Id.pin_button_6).Click -= HandleClick;
			FindViewById(Resource.Id.pin_button_3).Click -= HandleClick;
			FindViewById(Resource.Id.pin_button_1).Click -= HandleClick;
			FindViewById(Resource.Id.pin_button_8).Click -= HandleClick;
			FindViewById(Resource.Id.pin_button_5).Click -= HandleClick;
			FindViewById(Resource.Id.pin_button_2).Click -= HandleClick;
			FindViewById(Resource.Id.pin_button_0).Click -= HandleClick;
			FindViewById(Resource.Id.pin_button_c).Click -= HandleBackspace;
		}

		private void HandleClick(object sender, EventArgs e)
		{
			var button = sender as Button;
			// Appends the pressed button's label, for example PinCode "12" plus a press on 3 gives
			// "123"; the sender must be a Button.
			ViewModel.PinCode += button.Text;
		}

		private void HandleBackspace(object sender, EventArgs e)
		{
			// A non-empty code loses its last character, so "123" becomes "12"; a null or empty
			// code is normalised to an empty string.
			if (!String.IsNullOrEmpty(ViewModel.PinCode))
			{
				ViewModel.PinCode = ViewModel.PinCode.Substring(0, ViewModel.PinCode.Length - 1);
				return;
			}
			ViewModel.PinCode = string.Empty;
		}
	}
}
