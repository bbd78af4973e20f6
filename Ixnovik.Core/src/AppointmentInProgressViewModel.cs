/*
 * Drives the screen for an appointment that is in progress or waiting for a rating. It shows an
 * elapsed-time message and lets the user pick or clear a related opportunity, edit a note and
 * rating, mark the client active, end the appointment and send the visit report. Init records the
 * opportunity, note, rating and client-active values, and OnHide saves only the values that differ
 * from that record. Ending and sending run on background tasks that reload the visit first, set
 * IsLoading around the work and publish through SyncService. A periodic task refreshes the elapsed
 * time every minute until AppointmentEndedState or OnClose cancels the shared cancellation source.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Mirevo.MvxPlugins.Application;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.Background;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Ixnovik.Core.Providers;
using Ixnovik.Core.Shared;
using Ixnovik.Core.Signals;
using Cyroto.MvxPlugins.UI.Core;

namespace Ixnovik.Core
{
	public class AppointmentInProgressViewModel : AppointmentViewModel, IPostSaveSignal
	{
		/// <summary>
		/// Token from the VisitMessage subscription made in OnCreate; OnClose uses it to
		/// unsubscribe.
		/// </summary>
		MvxSubscriptionToken visitUpdateToken;

		Opportunity _opportunity = null;
		int _rating = 0;
		bool _previousClientActive = false;
		/// <summary>
		/// The _previous* fields hold the values as loaded in Init, and the Is*Changed properties
		/// compare against them in OnHide.
		/// </summary>
		Opportunity _previousOpportunity = null;
		string _previousNote = null;
		int _previousRating = 0;
		bool _isLoading = false;
		string _loadingMessage = null;
		bool _hideEndAppointment = false;
		bool _hideSendReport = false;
		string _timeElapsedMessage = null;
		MvxCommand _endAppointment = null;
		MvxCommand _sendVisitReport = null;

		/// <summary>
		/// One source serves the whole life of this instance, and a cancelled
		/// CancellationTokenSource stays cancelled.
		/// </summary>
		CancellationTokenSource cancelSource = new CancellationTokenSource();

		bool IsClientActiveChanged
		{
			get { return !(_previousClientActive == ClientActive); }
		}

		bool IsOpportunityChanged
		{
		   	get
			{
				// When both opportunities exist they are compared by LocalId; otherwise the result
				// is true only when exactly one of them is non-null.
				if (_previousOpportunity != null && _opportunity != null)
				{
					return !(_previousOpportunity.LocalId == _opportunity.LocalId);
				}

				return (_previousOpportunity != null || _opportunity != null);
			}
		}

		bool IsNoteChanged
		{
			get { return (_previousNote != Note); }
		}

		bool IsRatingChanged
		{
			get { return !(_previousRating == Rating); } 
		}

		/// <summary>
		/// Called from AppointmentEndedState and OnClose; a second Cancel on the same source does
		/// nothing.
		/// </summary>
		public void CancelTimeElapsedTask ()
		{
			cancelSource.Cancel();
		}

		public override void Init (int LocalId)
		{
			base.Init (LocalId);

			// InProgress hides the report button and refreshes TimeElapsedMessage every 60000 ms,
			// which is one minute; RatingPending hides the end button instead.
			if (_appointment.Status == AppointmentStatus.InProgress)
			{
				HideSendReport = true;

				try {
					PeriodicTaskFactory.Start (() => TimeElapsedMessage = GetElapsedTimeMessage (), intervalInMilliseconds: 60000, cancelToken: cancelSource.Token);
				}
				catch (Exception) {
					Mvx.Trace ("Time Elapsed task cancelled");
				}

			} else if (_appointment.Status == AppointmentStatus.RatingPending)
			{
				HideEndAppointment = true;
			}

			// The snapshot is taken after ClientActive is computed, so a later OnHide finds no
			// change unless the user edited something.
			_opportunity = _appointment.Opportunity;
			_rating = _appointment.Visit.Rating;
			ClientActive = GetClientActive ();

			_previousClientActive = ClientActive;
			_previousOpportunity = _opportunity;
			_previousNote = Note;
			_previousRating = Rating;
		}

		#region Properties

		public bool IsLoading
		{
			get { return _isLoading; }
			set
			{
				_isLoading = value;
				RaisePropertyChanged(() => IsLoading);
			}
		}

		public string LoadingMessage
		{
			get { return _loadingMessage; }
			set
			{
				_loadingMessage = value;
				RaisePropertyChanged(() => LoadingMessage);
			}
		}

		public string EndAppointmentButtonText
		{
			get
			{
				// The label depends only on status, so HideEndAppointment's setter also raises a
				// change for it when AppointmentEndedState or Init toggles visibility.
				if (_appointment.Status == AppointmentStatus.RatingPending)
					return Shared.Localization.LocalizeText("end_meeting_button_text");
				
				return Shared.Localization.LocalizeText("end_meeting");	
			}
		}

		public bool HideEndAppointment
		{
			get { return _hideEndAppointment; }
			set
			{
				_hideEndAppointment = value;
				RaisePropertyChanged(() => HideEndAppointment);
				RaisePropertyChanged (() => EndAppointmentButtonText);
			}
		}

		public bool HideSendReport 
		{
			get { return _hideSendReport; }
			set
			{ 
				_hideSendReport = value;
				RaisePropertyChanged (() => HideSendReport);
			}
		}

		public string TimeElapsedMessage 
		{
			get {
				// The first read computes the message; later reads return the cached text until
				// the setter runs from the timer, AppointmentEndedState or HandleVisitUpdate.
				_timeElapsedMessage = _timeElapsedMessage ?? GetElapsedTimeMessage ();
				return _timeElapsedMessage;
			}
			set { 
				_timeElapsedMessage = value;
				RaisePropertyChanged (() => TimeElapsedMessage);
			}
		}

		public string RelatedOpportunityName
		{
			get
			{
				return _opportunity != null ? _opportunity.Name : Localization.LocalizeText("no_related_opportunity");
			}
		}

		public string Note
		{
			// The note text lives on the appointment's note object; SaveNote is what stores it.
			get { return Appointment.Note.Value; }
			set
			{
				Appointment.Note.Value = value;
				RaisePropertyChanged(() => Note);
			}
		}

		public int Rating
		{
			get { return _rating; }
			set
			{
				_rating = value;
				RaisePropertyChanged(() => Rating);
			}
		}

		/// <summary>
		/// Raises no change notification; Init sets it from GetClientActive and SaveTagAttribution
		/// reads it.
		/// </summary>
		public bool ClientActive { get; set; }

		public ICommand EndAppointment
		{
			get
			{
				_endAppointment = _endAppointment ?? new MvxCommand(DoEndAppointment);
				return _endAppointment;
			}
		}

		public ICommand SendVisitReport
		{
			get
			{
				_sendVisitReport = _sendVisitReport ?? new MvxCommand(DoSendVisitReport);
				return _sendVisitReport;
			}
		}

		public ICommand ShowOpportunityList
		{
			get
			{
				// Each read builds a new command and provider. Both selecting and adding set
				// Appointment.Opportunity and _opportunity without saving, and storage waits for
				// OnHide, ending or sending. The provider is registered as the ISearchProvider
				// singleton just before SearchableListViewModel is shown.
				return new MvxCommand(() =>
				{
					var provider = new OpportunitySearchProvider(Company, GetUser);

					provider.OnItemSelected += (BaseCellViewModel item) =>
					{
						Opportunity opportunity = item.Model as Opportunity;
						Appointment.Opportunity = opportunity;
						_opportunity = opportunity;
						RaisePropertyChanged(() => RelatedOpportunityName);

						Mvx.Trace("Opportunity selected: ", opportunity.Name);
					};

					provider.CloseOnItemAdded = true;
					provider.OnItemAdded = (IMvxViewModel vm) =>
					{				
						OpportunityEditViewModel opportunityEditModel = vm as OpportunityEditViewModel;
						Opportunity opportunity = opportunityEditModel.Opportunity;

						Appointment.Opportunity = opportunity;
						_opportunity = opportunity;
						RaisePropertyChanged(() => RelatedOpportunityName);

						Mvx.Trace("Opportunity added and selected: ", opportunity.Name);
					};

					Mvx.RegisterSingleton<ISearchProvider>(provider);
					ShowViewModel<SearchableListViewModel>();
				});
			}
		}

		#endregion

		#region Private Methods

		private string GetElapsedTimeMessage()
		{
			var startDate = Appointment.Visit.StartTime;
            if (startDate == DateTime.MinValue)
				startDate = DateTime.Now - Appointment.FIX_DURATION; // for the corrupted appointments where StartTime is never calculated.

			var message = "";
			var timeElapsed = TimeSpan.Zero;

			// A true HideSendReport means the visit is still running, so elapsed time runs to now;
			// otherwise it runs from StartTime to EndTime. The minutes are truncated, so 95.7
			// minutes is shown as 95.
			if (HideSendReport)
			{
				timeElapsed = FixElapsedTime (DateTime.Now - startDate);
				message = Localization.LocalizeText("appointment_in_progress_message");
			}
			else
			{				
				var endDate = Appointment.Visit.EndTime;
				timeElapsed = FixElapsedTime (endDate - startDate);
				message = Localization.LocalizeText("appointment_finished_message");
			}
		
			return string.Format(message, (int)timeElapsed.TotalMinutes);
		}

		private TimeSpan FixElapsedTime(TimeSpan elapsed)
		{
			// Anything longer than MAX_DURATION becomes FIX_DURATION, and a negative span, such as
			// an EndTime before StartTime, becomes zero.
			if (elapsed > Appointment.MAX_DURATION)
				return Appointment.FIX_DURATION;
			
			if (elapsed < TimeSpan.Zero)
				return TimeSpan.Zero;
			
			return elapsed;
		}

		private void ShowEndAppointmentAlert ()
		{
			var mvxDevice = Mvx.Resolve<IDevice> ();

			// The dialog is skipped only when the setting exists and is false; a missing setting
			// means it is shown.
			if (IxnovikInfo.ContainsSetting("show_end_appointment_message") && ! IxnovikInfo.GetSetting<bool>("show_end_appointment_message"))
				return;

			var dialogBuilder = Mvx.Resolve<IAlertDialogBuilder> ();
			var dialog = dialogBuilder.Create ();
			dialog.Message = Localization.LocalizeText ("end_meeting_explanation");
					
			// On iOS a negative button turns the message off; elsewhere the checkbox stores the
			// inverse of its state, so a checked box stores false.
			if (mvxDevice.Platform == "iOS")
			{
				dialog.NegativeButton = new AlertAction (Localization.LocalizeText ("dont_show_message_again_ios"),
													() => IxnovikInfo.SetSetting<bool> ("show_end_appointment_message", false));
			}
			else
			{
				dialog.CheckBox = new CheckBoxAction (Localization.LocalizeText ("dont_show_message_again"),
													(bool isChecked) => IxnovikInfo.SetSetting<bool> ("show_end_appointment_message", !isChecked));
			}

			dialogBuilder.Show (dialog);
		}
					
		private void DoEndAppointment ()
		{	
			IsLoading = true;
			LoadingMessage = Localization.LocalizeText ("finishing_appointment");

			// The alert is shown on the calling thread before the work moves to Task.Run;
			// IsLoading is cleared in finally whether ending succeeds or not.
			ShowEndAppointmentAlert ();
			
			Task.Run(() =>
			{
				try
				{
					// Reloading replaces the visit object, so the values kept on this view model,
					// such as _opportunity, are applied after it.
					ReloadVisit ();

					if (_opportunity != null)
					{
						Appointment.Opportunity = _opportunity;
					}

					var mvxDevice = Mvx.Resolve<IDevice> ();
					Appointment.Visit.EndLocationEnabled = mvxDevice.LocationEnabled;
					Appointment.Visit.ManuallyStopped = true;
					Appointment.EndAppointment (Appointment);

					VisitLocationImproveService.RunForEnd (Appointment.Visit);
	
					SegmentHelper.TrackEvent ("Compromisso Encerrado");
					SyncService.PublishNow ();
					AppointmentEndedState ();
				}
				catch (Exception e)
				{
					Mvx.Trace ("End appointment failed: {0}", e.Message);
					// A visit that was ended before the failure still shows its ended state.
					if (Appointment.Status == AppointmentStatus.RatingPending)
						AppointmentEndedState ();
				}
				finally
				{
					IsLoading = false;
				}
			});
		}

		private void AppointmentEndedState ()
		{
			// HideSendReport becomes false before the message is computed, so
			// GetElapsedTimeMessage takes the StartTime-to-EndTime branch; the timer is then
			// stopped so it cannot overwrite that final figure.
			HideEndAppointment = true;
			HideSendReport = false;
			TimeElapsedMessage = GetElapsedTimeMessage();
			CancelTimeElapsedTask();
		}

		private void DoSendVisitReport ()
		{
			IsLoading = true;
			LoadingMessage = Localization.LocalizeText ("sending_visit_report");

			// Steps run in this order: status Done is saved, then the rating on the reloaded
			// visit, then the note if it is non-empty, then the tag attribution, then PublishNow.
			// IsLoading is cleared before PostSave and Close, and once the status is Done, OnHide
			// skips its saves.
			Task.Run(() =>
			{
				try
				{
					ReloadVisit ();

					IxnovikNotification.CancelAppointmentNotification (Appointment);
				
					if (_opportunity != null)
					{
						Appointment.Opportunity = _opportunity;
					}
				
					Appointment.Status = AppointmentStatus.Done;
					Appointment.Save (publish: true);

					Appointment.Visit.Rating = _rating;
					Appointment.Visit.Save (publish: true);

					if (! string.IsNullOrEmpty (Appointment.Note.Value))
					{
						SaveNote (true);
					}

					SaveTagAttribution ();
					SyncService.PublishNow();

					SegmentHelper.TrackEvent("Relatório Enviado");

					IsLoading = false;

					if (PostSave != null)
						PostSave.Invoke (this);

					Close (this);
				}
				catch (Exception e)
				{
					Mvx.Trace ("Send visit report failed: {0}", e.Message);
					IsLoading = false;
				}
			});
		}

		private void ReloadVisit ()
		{
			// Replaces the in-memory visit with the stored one and its children, looked up by
			// LocalId; callers copy _rating and _opportunity back onto the new object afterwards.
			Appointment.Visit = Db.GetWithChildren<Visit>(Appointment.Visit.LocalId);
		}

		public void SaveRating ()
		{
			Appointment.Visit.Rating = _rating;
			Appointment.Visit.SaveRating();
		}

		/// <summary>
		/// OnHide calls this with the default publish false; sending the report passes true, which
		/// also sets notify.
		/// </summary>
		public void SaveNote(bool publish = false)
		{
			if (! string.IsNullOrEmpty (Appointment.Note.Value))
			{
				Appointment.Note.Author = GetUser;
				Appointment.Note.Appointment = Appointment;
				Appointment.Note.Save (publish: publish, notify: publish);
			}
		}

		public void SaveTagAttribution ()
		{
			// Without an active tag nothing is saved. A missing attribution is created for the
			// company and tag; default(DateTime) marks the date that is not set, which
			// GetClientActive reads back.
			var tag = Tag.GetActiveTag();
			
			if (tag == null)
				return;

			var attribution = TagAttribution.GetFor (Appointment.Company, tag);
			if (attribution == null)
			{
				attribution = new TagAttribution ();
				attribution.Company = Appointment.Company;
				attribution.Tag = tag;
			}
			
			if (! ClientActive)
			{
				attribution.UnattributionDate = DateTime.Now;
				attribution.AttributionDate = default(DateTime);
			}
			else
			{
				attribution.UnattributionDate = default(DateTime);
				attribution.AttributionDate = DateTime.Now;
			}

			attribution.Save (publish: true);
		}

		private bool GetClientActive ()
		{
			// True only when an active tag exists, an attribution exists for it, and its
			// UnattributionDate is default(DateTime).
			var tag = Tag.GetActiveTag ();
			
			if (tag == null)
				return false;

			var attribution = TagAttribution.GetFor (Appointment.Company, tag);
			if (attribution != null)
				return (attribution.UnattributionDate == default(DateTime));

			return false;
		}

		public void SaveRelatedOpportunity()
		{
			// A change to no opportunity saves nothing here; ResetRelatedOpportunity is what
			// clears the stored link and zeroes both ids.
			if (_opportunity == null)
				return;

			Appointment.Opportunity = _opportunity;
			Appointment.Save (publish: true);
			SyncService.PublishNow ();
			RaisePropertyChanged (() => RelatedOpportunityName);
		}

		public void ResetRelatedOpportunity()
		{
			_opportunity = null;
			Appointment.Opportunity = null;
			Appointment.LocalOpportunityId = 0;
			Appointment.GlobalOpportunityId = 0;
			Appointment.Save (publish: true);

			RaisePropertyChanged (() => RelatedOpportunityName);
		}

		#endregion


		#region Handlers
		public override void OnCreate ()
		{
			base.OnCreate ();

			// Hooks status changes to HandleStatusChanged and subscribes to visit updates; OnClose
			// releases the subscription.
			StatusChanged = HandleStatusChanged;
			visitUpdateToken = messenger.Subscribe<VisitMessage> (HandleVisitUpdate);


		}

		public override void OnShow ()
		{
			base.OnShow ();

			// Each time the view is shown, a RatingPending appointment gets the ended state again,
			// which also cancels the timer.
			if (_appointment.Status == AppointmentStatus.RatingPending)
			{
				AppointmentEndedState ();
			}
		}

		public override void OnHide ()
		{
			// Once the appointment is Done, sending the report has already stored everything, so
			// the change-driven saves are skipped.
			if (Appointment.Status != AppointmentStatus.Done)
			{
				if (IsOpportunityChanged)
					SaveRelatedOpportunity();

				if (IsNoteChanged)
					SaveNote();

				if (IsRatingChanged)
					SaveRating();

				if (IsClientActiveChanged)
					SaveTagAttribution();
			}
			
			dataIsStale = true;
			base.OnHide ();
		}

		public override void OnClose ()
		{
			CancelTimeElapsedTask();
			messenger.Unsubscribe<VisitMessage> (visitUpdateToken);
			base.OnClose();
		}

		void HandleStatusChanged (Appointment appointment)
		{
			// Only the status is copied from the incoming appointment. PostSave is raised on every
			// status change, not only when the appointment ends.
			Appointment.Status = appointment.Status;
			if (appointment.Status == AppointmentStatus.RatingPending)
			{
				AppointmentEndedState();
			}

			if (PostSave != null)
					PostSave.Invoke (this);
		}

		void HandleVisitUpdate (VisitMessage message)
		{
			var visit = message.Sender;
			// Only messages for this appointment's visit LocalId replace the visit and refresh the
			// elapsed text.
			if (visit.LocalId == Appointment.Visit.LocalId)
			{
				Appointment.Visit = visit;
				TimeElapsedMessage = GetElapsedTimeMessage();
			}
		}

		#endregion

		/// <summary>
		/// Raised after the visit report is sent and on each status change; subscribers receive
		/// this view model.
		/// </summary>
		public event Action<IMvxViewModel> PostSave;
	}
}
