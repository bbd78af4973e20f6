/*
 * Shows a Phone as a dialable row and, after dialing, logs the finished call. DoMakeCall restarts
 * telephony monitoring and subscribes to InCall and Hangup before handing the number to the
 * application. InCall records the start time in the call field. Hangup stops monitoring and, only
 * if a start was recorded, saves a Done appointment plus the call and publishes them for sync. The
 * call field is the state these handlers share, and it is cleared after saving.
 */
using System.Linq;
using Mirevo.MvxPlugins.Application;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Cyroto.MvxPlugins.Telephony.Core;
using Cyroto.MvxPlugins.UI.Core;
using System.Windows.Input;

namespace Ixnovik.Core
{
    public class PhoneCellViewModel
        : BaseCellViewModel
    {
        #region Overriden Properties

        public override string Title
        {
            get
            {
                return this.Model.PhoneNumber;
            }
            set
            {
                this.Model.PhoneNumber = value;
                this.RaisePropertyChanged(() => this.Title);
            }
        }

        #endregion

        private PhoneCall call;

        public Phone Model
        {
            get { return base.Model as Phone; }
            set { base.Model = value; }
        }

        #region Commands

        public ICommand MakeCall
        { 
            get
            {
               return new MvxCommand(this.DoMakeCall); 
            }
        }

        #endregion

        #region Constructors

        public PhoneCellViewModel()
            : base(new Phone())
        {
        }

        public PhoneCellViewModel(Phone model)
            : base(model)
        {
        }

        #endregion

        private void DoMakeCall()
        {
            // Tracking starts before dialing, so the start event of this call cannot be missed.
            this.StartTrackingCall();
            Mvx.Resolve<IApplication>().MakeCall(this.Model.PhoneNumber);
        }

        private void StartTrackingCall()
        {
            var telephonyManager = Mvx.Resolve<ITelephonyManager>();
            // Restarting drops the handlers of an earlier call that never connected, from any row.
            telephonyManager.StopMonitoring();
            telephonyManager.StartMonitoring();
            telephonyManager.InCall += this.HandleCallStarted;
            telephonyManager.Hangup += this.HandleCallEnded;
        }

        private void HandleCallStarted(object sender, InCallArgs args)
        {
            (sender as ITelephonyManager).InCall -= this.HandleCallStarted;
            // The InCall handler was detached just above, so only the first call start after
            // dialing is recorded.
            this.call = new PhoneCall();
            this.call.StartTime = args.When;
        }

        private void HandleCallEnded(object sender, HangupArgs args)
        {
            (sender as ITelephonyManager).StopMonitoring();

            // ignore calls that are from invalid starts => (the InCall event never gets there)
            if (this.call == null)
                return;

            // The appointment is logged as already done, created by and assigned to the current
            // user.
            var appointment =  new Appointment();
            appointment.CreatedBy = IxnovikInfo.GetUser();
            appointment.Person = appointment.CreatedBy;
            appointment.Status = AppointmentStatus.Done;
            
            // The company comes from the phone's own company, otherwise from its address's company
            // (the call then also keeps the address), otherwise from its contact's company with
            // the contact attached; when none of these is set, the appointment has no company.
            if (this.Model.Company != null)
            {
                appointment.Company = this.Model.Company;
            }
            else if (this.Model.Address != null)
            {
                appointment.Company = this.Model.Address.Company;
                this.call.Address = this.Model.Address;
            }
            else if (this.Model.Contact != null)
            {
                appointment.Company = this.Model.Contact.Company;
                appointment.Contact = this.Model.Contact;
            }

            this.call.Appointment = appointment;
            this.call.EndTime = args.When;

            // saves both appointment and call
            appointment.Save ();
            // The appointment is saved first, then the call that refers to it.
            this.call.Save ();

            SyncService.PublishNow();
            // Cleared so that a later Hangup without a new InCall is ignored by the null check
            // above.
            this.call = null;
        }
    }
}
