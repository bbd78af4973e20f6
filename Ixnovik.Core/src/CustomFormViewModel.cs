/*
 * Drives a custom form that is filled in during an appointment, storing the finished answers and
 * ending or reporting the appointment. The constructor that takes a local id loads the appointment
 * and its related ids, and the view forwards the workflow's events to this view model. When the
 * workflow finishes, the answers are saved, linked to the appointment and published. Finish and
 * SendReport both reload the visit from the database first, so they change its current stored
 * state rather than the copy loaded at construction.
 */
using Cirrious.MvvmCross.ViewModels;
using System;
using CustomForms.Core;
using Ixnovik.Core.DataModel;
using Newtonsoft.Json.Linq;
using Mirevo.MvxPlugins.Application;
using Cirrious.CrossCore;
using System.Threading.Tasks;
using Cyroto.MvxPlugins.UI.Core;
using Ixnovik.Core.Shared;
using System.Collections.Generic;

namespace Ixnovik.Core
{
	public class CustomFormViewModel : BaseViewModel
	{
		public CustomFormViewModel () : base()
		{
		}

		public CustomFormViewModel (CustomForm form) : base()
		{
			Form = form;
		}

		/// <summary>
		/// Loads the appointment with its children and records its ids as strings. Because of the
		/// null-conditional chains, a missing appointment or visit leaves those entries null rather
		/// than throwing.
		/// </summary>
		public CustomFormViewModel (CustomForm form, int localId) : base()
		{
			bundleData = new Dictionary<string, string> ();
			Form = form;
			Appointment = Db.GetWithChildren<Appointment> (localId);
			bundleData ["AppointmentId"] = localId.ToString ();
			bundleData ["AppointmentName"] = Appointment?.Name;
			bundleData ["AppointmentPersonId"] = Appointment?.LocalPersonId.ToString ();
			bundleData ["CompanyId"] = Appointment?.LocalCompanyId.ToString ();
			bundleData ["ContactId"] = Appointment?.LocalContactId.ToString ();
			bundleData ["AddressId"] = Appointment?.Visit?.LocalAddressId.ToString ();
		}

		public override void OnShow ()
		{
			base.OnShow ();
			SegmentHelper.TrackScreen ("Custom Form", "Agenda");
		}

		public event EventHandler<CustomFormDataArgs> DataSaved;
		public event EventHandler PageCreated;

		CustomForm Form { get; set; }

		public Appointment Appointment { get; private set; }

		readonly Dictionary<string, string> bundleData = new Dictionary<string, string> ();

		/// <summary>
		/// Forwards the view's page-created notification to subscribers of PageCreated, passing
		/// along the original sender.
		/// </summary>
		public void OnPageCreated (object sender, EventArgs args)
		{
			PageCreated.Raise (sender, args);
		}

		public void WorkflowStarted (object sender, EventArgs args)
		{
		}

		public void WorkflowAdvanced (object sender, EventArgs args)
		{
		}

		public void WorkflowBack (object sender, EventArgs args)
		{
		}

		/// <summary>
		/// The sender must be the workflow controller, because its context holds the entered
		/// answers. These are stored as the JSON text of that data. The form data is saved before
		/// the AppointmentFormData link is created, since the link refers to it. Publishing comes
		/// last, so both records are sent in the same push.
		/// </summary>
		public void WorkflowFinished (object sender, EventArgs args)
		{
			var data = (sender as WorkflowController).Context.Data;
			using (IxnovikDatabase.GetConnection ()) {
				var formData = new CustomFormData ();
				formData.Account = IxnovikInfo.GetAccount ();
				formData.Form = Form;
				formData.Data = data.ToString ();
				formData.Save (true);
				DataSaved.Raise (this, new CustomFormDataArgs (formData));
				new AppointmentFormData {
					Account = formData.Account,
					Appointment = Appointment,
					FormData = formData
				}.Save (true);
				SyncService.PublishNow ();

			}
		}

		/// <summary>
		/// The alert is only shown, and does not wait for an answer, so the appointment is ended
		/// whether or not the user reads it.
		/// </summary>
		public void Finish ()
		{
			ShowEndAppointmentAlert ();
			PerformLongTask (DoFinish, "finishing_appointment");
		}

		/// <summary>
		/// Runs inside PerformLongTask. The visit is reloaded before its end flags are set, so they
		/// are written onto the stored state. The change notification at the end makes bound views
		/// re-read IsFinished once the appointment has been ended.
		/// </summary>
		void DoFinish ()
		{
			ReloadVisit ();
			var device = Mvx.Resolve<IDevice> ();
			Appointment.Visit.EndLocationEnabled = device.LocationEnabled;
			Appointment.Visit.ManuallyStopped = true;
			Appointment.EndAppointment (Appointment);
			VisitLocationImproveService.RunForEnd (Appointment.Visit);
			SyncService.PublishNow ();
			SegmentHelper.TrackEvent ("Compromisso Encerrado");
			RaisePropertyChanged (() => IsFinished);
		}

		/// <summary>
		/// False when no appointment was loaded, for example when one of the constructors without a
		/// local id was used.
		/// </summary>
		public bool IsFinished {
			get {
				if (Appointment == null)
					return false;
				return Appointment.Status == AppointmentStatus.RatingPending;
			}
		}

		/// <summary>
		/// Runs in the background and returns at once. The form is attached to the visit only when
		/// the visit has none yet, so a form that is already recorded is never replaced.
		/// </summary>
		public void SendReport ()
		{
			Task.Run (() => {
				ReloadVisit ();
				IxnovikNotification.CancelAppointmentNotification (Appointment);
				Appointment.Status = AppointmentStatus.Done;
				Appointment.Save (true);
				if (Appointment.Visit.Form == null) {
					Appointment.Visit.Form = Form;
					Appointment.Visit.LocalFormId = Form.LocalId;
					Appointment.Visit.GlobalFormId = Form.GlobalId;
				}
				Appointment.Visit.Save (true);
				SyncService.PublishNow ();
				SegmentHelper.TrackEvent ("Relatório Enviado");
			});
		}

		/// <summary>
		/// Skipped only when the setting exists and is false. If it has never been stored, the
		/// alert is shown. On iOS a negative button stores false. On other platforms a checkbox
		/// stores the inverse of its state, so ticking it stores false.
		/// </summary>
		void ShowEndAppointmentAlert ()
		{
			var device = Mvx.Resolve<IDevice> ();
			if (IxnovikInfo.ContainsSetting ("show_end_appointment_message") &&
				!IxnovikInfo.GetSetting<bool> ("show_end_appointment_message")) {
				return;
			}
			IAlertDialogBuilder builder = Mvx.Resolve<IAlertDialogBuilder> ();
			AlertDialog alertDialog = builder.Create ();
			alertDialog.Message = Localization.LocalizeText ("end_meeting_explanation");
			if (device.Platform == "iOS") {
				alertDialog.NegativeButton = new AlertAction (Localization.LocalizeText ("dont_show_message_again_ios"),
					() => IxnovikInfo.SetSetting<bool> ("show_end_appointment_message", false));
			} else {
				alertDialog.CheckBox = new CheckBoxAction (Localization.LocalizeText ("dont_show_message_again"),
					(isChecked) => IxnovikInfo.SetSetting<bool> ("show_end_appointment_message", !isChecked));
			}

			builder.Show (alertDialog);
		}

		/// <summary>
		/// The visit is re-read by its LocalId. Its Form child is then loaded separately so that
		/// SendReport can check whether a form is already attached.
		/// </summary>
		void ReloadVisit ()
		{
			Appointment.Visit = Db.GetWithChildren<Visit> (Appointment.Visit.LocalId);
			Db.GetChild<Visit> (Appointment.Visit, "Form");
		}
	}

	public class CustomFormDataArgs : EventArgs
	{
		public CustomFormData Data { get; private set; }

		public CustomFormDataArgs (CustomFormData data)
		{
			Data = data;
		}
	}
}
