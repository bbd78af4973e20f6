/*
 * Shows one stored custom form and connects the generic CustomForms workflow to a
 * CustomFormViewModel. The form id and appointment id arrive as string extras from DroidPresenter.
 * The form is loaded from Db in Start or, if it is still missing, while the view model is built in
 * OnCreate. Workflow events and the two buttons are wired to the view model, and a change to its
 * IsFinished switches which button is enabled.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Droid.Platform;
using Ixnovik.Core;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using System;

namespace Ixnovik.Android
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop, AlwaysRetainTaskState = true)]
	public class IxnovikCustomForm : CustomForms.Droid.CustomForm
	{
		public CustomFormViewModel ViewModel { get; private set; }

		private Ixnovik.Core.DataModel.CustomForm Form { get; set; }

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			LoadCustomFormViewModel();
		}

		protected override void Start()
		{
			// Convert.ToInt32 returns 0 for a missing (null) extra, so in that case Db.Get is
			// asked for id 0.
			var formId = Convert.ToInt32(Intent.GetStringExtra("formId"));
			Form = Db.Get<Ixnovik.Core.DataModel.CustomForm>(formId);
			FormDefinition = Form.Definition;
			base.Start();
		}

		protected override void OnDestroy()
		{
			UnbindEvents();
			base.OnDestroy();
		}

		protected override void OnResume()
		{
			base.OnResume();
			ViewModel.OnShow();
		}

		private void LoadCustomFormViewModel()
		{
			// Start may already have loaded the form, and this check avoids a second Db lookup.
			if (Form == null)
			{
				var formId = Convert.ToInt32(Intent.GetStringExtra("formId"));
				Form = Db.Get<Ixnovik.Core.DataModel.CustomForm>(formId);
			}

			var localAppointmentId = Convert.ToInt32(Intent.GetStringExtra("LocalAppointmentId"));
			ViewModel = new CustomFormViewModel(Form, localAppointmentId);

			// Hands the view model to the view locator only when it is a IxnovikViewLocator.
			var viewLocator = Mvx.Resolve<Cirrious.MvvmCross.ViewModels.IMvxViewModelLocator>() as IxnovikViewLocator;
			if (viewLocator != null)
				viewLocator.LoadCustomFormViewModel(ViewModel);

			var lifetimeListener = Mvx.Resolve<IMvxAndroidActivityLifetimeListener>();
			lifetimeListener?.OnViewNewIntent(this);

			SetButtons();
			BindEvents();
		}

		private void SetButtons()
		{
			// Exactly one button is enabled: Finish before the form is finished, and Send report
			// after it.
			FinishButton.Enabled = !ViewModel.IsFinished;
			SendReportButton.Enabled = ViewModel.IsFinished;

			if (!ViewModel.IsFinished)
			{
				FinishButton.Text = Localization.LocalizeText("end_meeting");
			}
			else
			{
				FinishButton.Text = Localization.LocalizeText("end_meeting_button_text");
				StopTimers(true);
			}
			SendReportButton.Text = Localization.LocalizeText("send_visit_report");
		}

		private void BindEvents()
		{
			PageCreated += ViewModel.OnPageCreated;
			Started += ViewModel.WorkflowStarted;
			Advanced += ViewModel.WorkflowAdvanced;
			Back += ViewModel.WorkflowBack;
			Finished += ViewModel.WorkflowFinished;

			FinishButton.Click += Finish;
			SendReportButton.Click += SendReport;
			ViewModel.PropertyChanged += OnPropertyChanged;
		}

		/// <summary>
		/// This must remove exactly what BindEvents added, so the activity and the view model stop
		/// referencing each other after OnDestroy.
		/// </summary>
		private void UnbindEvents()
		{
			PageCreated -= ViewModel.OnPageCreated;
			Started -= ViewModel.WorkflowStarted;
			Advanced -= ViewModel.WorkflowAdvanced;
			Back -= ViewModel.WorkflowBack;
			Finished -= ViewModel.WorkflowFinished;

			FinishButton.Click -= Finish;
			SendReportButton.Click -= SendReport;
			ViewModel.PropertyChanged -= OnPropertyChanged;
		}

		private void Finish(object sender, EventArgs args)
		{
			ViewModel.Finish();
			StopTimers(true);
		}

		private void SendReport(object sender, EventArgs args)
		{
			// Finish() with no arguments is Activity.Finish, which closes this screen; it is not
			// the click handler above. The report is sent only when the controller accepts
			// finishing.
			if (Controller.Finish())
			{
				Finish();
				ViewModel.SendReport();
			}
		}

		private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			if (args.PropertyName == "IsFinished")
				SetButtons();
		}
	}
}
