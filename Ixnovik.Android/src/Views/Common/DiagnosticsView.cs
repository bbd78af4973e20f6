/*
 * A portrait diagnostics screen that starts the view model's work when it is created and mirrors
 * the model's Progress in a progress bar.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Cirrious.MvvmCross.Droid.Views;
using Ixnovik.Core;
using System.ComponentModel;
using System.Diagnostics;
using Android.Widget;

namespace Ixnovik.Android.Views.Common
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop, AlwaysRetainTaskState = true, Theme = "@android:style/Theme.Light.NoTitleBar")]
	public class DiagnosticsView : MvxActivity
	{
		public new DiagnosticsViewModel ViewModel
		{
			get => base.ViewModel as DiagnosticsViewModel;
			set => base.ViewModel = value;
		}

		private ProgressBar ProgressBar { get; set; }

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			ViewModel.OnCreate();
			ViewModel.PropertyChanged += ViewModel_PropertyChanged;
		}

		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The bar stays indeterminate until the first Progress above 0 and then becomes
			// determinate. Zero or negative values are ignored.
			if (e.PropertyName == nameof(ViewModel.Progress) && ViewModel.Progress > 0 && ProgressBar != null)
			{
				if (ProgressBar.Indeterminate)
					ProgressBar.Indeterminate = false;
				ProgressBar.Progress = ViewModel.Progress;
			}
		}

		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();
			SetContentView(Resource.Layout.DiagnosticsPage);
			// This may be null if the layout has no such id, which the handler above checks for.
			ProgressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
		}

		/// <summary>
		/// Left empty, so the back button does not close this screen.
		/// </summary>
		public override void OnBackPressed()
		{
		}
	}
}
