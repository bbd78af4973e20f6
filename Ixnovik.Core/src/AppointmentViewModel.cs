/*
 * Backs an appointment detail screen: it loads an appointment with its visit, address and note
 * from the local database, exposes formatted, localized text for binding, and offers commands to
 * start, cancel or edit the appointment or open the company feed. OnCreate sets up two update
 * paths. A post-save signal from AppointmentEditViewModel only marks the data stale, and OnShow
 * then reloads it and re-raises the derived properties. An AppointmentMessage that gives this
 * appointment a new status closes the screen. OnClose undoes both subscriptions using the
 * messenger and token stored by OnCreate, and the map marker is drawn when the map is created and
 * again after each reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirevo.MvxPlugins.Application;
using CustomForms.Core;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Ixnovik.Core.Shared;
using Cyroto.MvxPlugins.UI.Core;
using Cyroto.MvxPlugins.UI.Core.Maps;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using System.Runtime.CompilerServices;

namespace Ixnovik.Core
{
    public class AppointmentViewModel : BaseViewModel, Ixnovik.Core.Signals.IPostSaveSignal
    {
        /// <summary>
        /// Set by PostSaveReceiver and cleared by OnShow right after ReloadData, so a reload waits
        /// until this screen is shown again.
        /// </summary>
        protected bool dataIsStale = false;

        /// <summary>
        /// Bound to HandleStatusChanged in OnCreate and invoked by CheckAppointmentStatus when a
        /// message changes this appointment's status.
        /// </summary>
        protected Action<Appointment> StatusChanged;
        protected IMvxMessenger messenger;
        /// <summary>
        /// Returned by the subscription in OnCreate and handed back to Unsubscribe in OnClose.
        /// </summary>
        MvxSubscriptionToken token;

        /// <summary>
        /// Created on first read of MapArea; ShowAppointmentMarker does nothing while it is still
        /// null.
        /// </summary>
        ICyrotoMap _mapArea;

        protected Ixnovik.Core.DataModel.Appointment _appointment;

        /// <summary>
        /// LocalId 0 means a new appointment, which gets an empty Visit pointing back to it and an
        /// empty Note. Otherwise the appointment is read with its children, then its Visit and that
        /// Visit's Address are each read again with their own children, and a missing Note is
        /// replaced by an empty one.
        /// </summary>
        public virtual void Init(int LocalId)
        {
            if (LocalId == 0)
            {
                _appointment = new Ixnovik.Core.DataModel.Appointment();
                _appointment.Visit = new Ixnovik.Core.DataModel.Visit();
                _appointment.Visit.Appointment = _appointment;
                _appointment.Note = new Ixnovik.Core.DataModel.Note();
            } else {
                _appointment = DataModel.Db.GetWithChildren<Ixnovik.Core.DataModel.Appointment>(LocalId);
                // The Visit is reloaded by its LocalId, so the stored appointment must already
                // have a Visit.
                _appointment.Visit = DataModel.Db.GetWithChildren<Ixnovik.Core.DataModel.Visit>(_appointment.Visit.LocalId);

                if(_appointment.Note == null)
                {
                    _appointment.Note = new DataModel.Note();
                }
                if (_appointment.Visit.Address != null)
                {
                    this.Appointment.Visit.Address = DataModel.Db.GetWithChildren<DataModel.Address>(this.Appointment.Visit.Address);
                } 
            }
        }

        public AppointmentViewModel()
        {
        }

        public ICyrotoMap MapArea
        {
            get
            {
                // The first read resolves a map from the container, hides its my-location button
                // and hooks MapCreated so the marker is placed once the map exists; later reads
                // return the same instance.
                if (_mapArea == null)
                {
                    _mapArea = Mvx.Resolve<ICyrotoMap>();
                    _mapArea.MyLocationButtonEnabled = false;
                    _mapArea.MapCreated += ShowAppointmentMarker;
                }
                return _mapArea;
            }
        }

        public DataModel.Appointment Appointment
        {
            get { return _appointment; }
            set { _appointment = value;}
        }


        public string Date
        {
            // LastScheduling is null when there are no schedulings, so Date, Time and Duration
            // return empty values in that case.
            get { return LastScheduling == null ? string.Empty : LastScheduling.Beginning.ToString("dd/MM/yyyy"); }
        }

        /// <summary>
        /// 24-hour clock, so a beginning at 2:05 PM reads "14:05".
        /// </summary>
        public string Time
        {
            get { return LastScheduling == null ? string.Empty : LastScheduling.Beginning.ToString("HH:mm"); }
        }

        public int Duration
        {
            // Whole minutes between Beginning and End; the cast drops any fraction, so 09:00 to
            // 10:30:40 gives 90.
            get { return LastScheduling == null ? 0 : (int)( LastScheduling.End - LastScheduling.Beginning ).TotalMinutes; }
        }


        string _schedulingInfo;
        public string SchedulingInfo
        {
            get
            {
                // The text is empty when there are no schedulings. The getter always rebuilds the text, so
                // the setter's value is overwritten on the next read.
                Scheduling lastScheduling = this.LastScheduling;
                if (lastScheduling == null)
                    return string.Empty;
                // The localized template receives the long date as {0}, the start time as {1} and
                // the end time as {2}.
                string infoText = Localization.LocalizeText("scheduling_info");

                string longDate = lastScheduling.Beginning.ToString(Localization.LocalizeText("long_date_format"));
                string beginning = lastScheduling.Beginning.ToString("HH:mm");
                string end = lastScheduling.End.ToString("HH:mm");
                _schedulingInfo = String.Format(infoText, longDate, beginning, end);

                return _schedulingInfo;
            }
            set
            {
                _schedulingInfo = value;
                RaisePropertyChanged(() => SchedulingInfo);
            }
        }




        /// <summary>
        /// True only when the visit's briefing is neither null nor empty.
        /// </summary>
        public bool HasBriefing
        {
            get
            {
                return !String.IsNullOrEmpty(Appointment.Visit.Briefing);
            }
        }

        /// <summary>
        /// Reads fall back to the localized empty-briefing text; writes go straight to the visit's
        /// briefing.
        /// </summary>
        public string Briefing
        {
            get
            {
                if (!HasBriefing)
                {
                    return Localization.LocalizeText("empty_briefing");
                }
                else
                {
                    return Appointment.Visit.Briefing;
                }

            }
            set
            {
                Appointment.Visit.Briefing = value;
                RaisePropertyChanged("Briefing");
            }
        }

        /// <summary>
        /// With a contact, the template gets the brand name and the contact name, followed by ", "
        /// and the job description when one is set, so name N and job J give "N, J"; without a
        /// contact a separate template gets only the brand name.
        /// </summary>
        public string CompanyInfo
        {
            get
            {
                string text = string.Empty;

                if (Appointment.Contact != null)
                {
                    text = Localization.LocalizeText("appointment_with_contact");
                    string contactText = Appointment.Contact.Name;
                    if (!string.IsNullOrEmpty(Appointment.Contact.JobDescription))
                    {
                        contactText = contactText + ", " + Appointment.Contact.JobDescription;
                    }

                    text = String.Format(text, Company.BrandName, contactText);
                }
                else
                {
                    text = Localization.LocalizeText("appointment_without_contact");
                    text = String.Format(text, Company.BrandName);
                }

                return text;
            }
        }

        /// <summary>
        /// Empty when the visit has no address; otherwise the canonical address followed by the
        /// address name in parentheses.
        /// </summary>
        public string AddressInfo
        {
            get
            {
                string text = string.Empty;
                DataModel.Address address = Appointment.Visit.Address;
                if (address != null)
                {
                    text = address.CanonicalAddress + " (" + address.Name + ")";
                }
                return text;
            }
        }

        /// <summary>
        /// Counts the company's open proposals for the appointment's person; zero or a negative
        /// count selects the no-proposals text, otherwise the count fills the template, so 3 open
        /// proposals put 3 into {0}.
        /// </summary>
        public string ProposalInfo
        {
            get
            {
                int numberOfProposals = Company.OpenProposalsCount(Appointment.Person);

                string text = string.Empty;
                if (numberOfProposals <= 0)
                {
                    text = Localization.LocalizeText("appointment_no_proposals");
                } else {
                    text = Localization.LocalizeText("appointment_open_proposals");
                    text = String.Format(text, numberOfProposals);
                }

                return text;
            }
        }

        /// <summary>
        /// False when there is no address or its Locations list is empty; ShowAppointmentMarker
        /// checks this before touching the map.
        /// </summary>
        public bool AddressHasLocation
        {
            get
            {
                if(Appointment.Visit.Address == null)
                    return false;
                return Appointment.Visit.Address.Locations.Count > 0;
            }
        }

        public string Name
        {
            get { return Appointment.Name; }
            set
            {
                Appointment.Name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// Setting the company also raises CompanyName, because that value is read from the
        /// company.
        /// </summary>
        public DataModel.Company Company
        {
            get { return Appointment.Company; }
            set
            {
                Appointment.Company = value;
                RaisePropertyChanged(() => Company);
                RaisePropertyChanged(() => CompanyName);

            }
        }

        public virtual string CompanyName
        {
            get { return Appointment.Company.BrandName; }
        }

        /// <summary>
        /// Virtual like CompanyName and ContactName, so subclasses can change the text; a missing
        /// address gives the localized no-address text.
        /// </summary>
        public virtual string AddressName
        {
            get { return Appointment.Visit.Address == null ? Localization.LocalizeText("no_address_selected") : Appointment.Visit.Address.Name; }

        }

        public string AddressFullInfo
        {
            get { return Appointment.Visit.Address == null ? Localization.LocalizeText("no_address_selected") : Appointment.Visit.Address.FullInfo; }

        }

        public virtual string ContactName
        {
            get { return Appointment.Contact == null ? Localization.LocalizeText("no_contact_selected") : Appointment.Contact.Name; }
        }

        public DataModel.Visit Visit
        {
            get { return Appointment.Visit; }
            set
            {
                Appointment.Visit = value;
                RaisePropertyChanged(() => Visit);
            }
        }

        public List<DataModel.Scheduling> Schedulings
        {
            get { return Appointment.Schedulings; }
            set
            {
                Appointment.Schedulings = value;
                RaisePropertyChanged(() => Schedulings);
            }
        }

        /// <summary>
        /// The last entry in list order, which Date, Time, Duration and SchedulingInfo all read;
        /// null for a null or empty list.
        /// </summary>
        public DataModel.Scheduling LastScheduling
        {
            get
            {
                if(Schedulings == null || Schedulings.Count == 0)
                {
                    return null;
                }
                return Schedulings.Last();
            }
        }

        public DataModel.User Person
        {
            get { return Appointment.Person; }
            set
            {
                Appointment.Person = value;
                RaisePropertyChanged(() => Person);
            }
        }

        public bool IsLate
        {
            get
            {
                return Appointment.IsLate();
            }
        }

        /// <summary>
        /// True when the appointment holds a nonzero origin suggestion id.
        /// </summary>
        public bool CreatedFromSuggestion
        {
            get
            {
                return Appointment.LocalOriginSuggestionId != 0;
            }
        }

        /// <summary>
        /// Raised when the appointment is started or cancelled here, or when another source changes
        /// its status, each time together with closing this screen.
        /// </summary>
        public event Action<IMvxViewModel> PostSave;

        /// <summary>
        /// Only marks the data stale; the reload itself happens in OnShow.
        /// </summary>
        void PostSaveReceiver(IMvxViewModel viewModel)
        {
            dataIsStale = true;
        }

        /// <summary>
        /// Repeats the load from Init for the current LocalId, raises change notices for every
        /// derived property so bound views read them again, and redraws the map marker. Any
        /// exception is logged with its stack trace, and the steps after the failing one are
        /// skipped.
        /// </summary>
        void ReloadData()
        {
            try
            {
                _appointment = DataModel.Db.GetWithChildren<DataModel.Appointment>(Appointment.LocalId);
                _appointment.Visit = DataModel.Db.GetWithChildren<DataModel.Visit>(_appointment.Visit.LocalId);
                if (_appointment.Visit.Address != null)
                {
                    this.Appointment.Visit.Address = DataModel.Db.GetWithChildren<DataModel.Address>(this.Appointment.Visit.Address);
                }

                if (_appointment.Note == null)
                {
                    _appointment.Note = new DataModel.Note();
                }

                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => CompanyInfo);
                RaisePropertyChanged(() => AddressInfo);
                RaisePropertyChanged(() => SchedulingInfo);
                RaisePropertyChanged(() => Date);
                RaisePropertyChanged(() => Time);
                RaisePropertyChanged(() => Duration);
                RaisePropertyChanged(() => CompanyName);
                RaisePropertyChanged(() => AddressName);
                RaisePropertyChanged(() => AddressFullInfo);
                RaisePropertyChanged(() => ContactName);
                RaisePropertyChanged(() => HasBriefing);
                RaisePropertyChanged(() => Briefing);
                RaisePropertyChanged(() => IsLate);
                RaisePropertyChanged(() => CreatedFromSuggestion);

                ShowAppointmentMarker();
            }
            catch (Exception e)
            {
                Mvx.Error("AppointmentViewModel: {0}\nStackTrace: {1}", e.Message, e.StackTrace);
            }
        }
        MvxCommand _startAppointment;

        public System.Windows.Input.ICommand StartAppointment
        {
            get
            {
                // Created on first read and reused afterwards.
                _startAppointment = _startAppointment ?? new MvxCommand(DoStartAppointment);
                return _startAppointment;
            }
        }

        /// <summary>
        /// Starting is refused with an alert while the current user already has an appointment in
        /// progress; otherwise the busy flag is raised and the work runs through PerformLongTask
        /// with "starting" as its second argument.
        /// </summary>
        void DoStartAppointment()
        {
            if (HasAnyAppointmentInProgress())
            {
                ShowAppointmentInProgressErrorMessage();
            }
            else
            {
                IsStartingAppointment = true;
                PerformLongTask(_StartAppointment, "starting");
            }
        }
            
        /// <summary>
        /// Records whether device location was on and marks the visit as manually started before
        /// StartAppointment, and PublishNow runs only after the start is recorded. The busy flag is
        /// cleared before the visit form opens, and PostSave is raised last, after Close.
        /// </summary>
        void _StartAppointment()
        {
            IDevice device = Mvx.Resolve<IDevice>();
            Appointment.Visit.StartLocationEnabled = device.LocationEnabled;
            Appointment.Visit.ManuallyStarted = true;
            UserInOfficeService.QuitOffice();

            Ixnovik.Core.DataModel.Appointment.StartAppointment(Appointment, null);

            SyncService.PublishNow();

            VisitLocationImproveService.RunForStart(Appointment.Visit);
            IxnovikNotification.CancelAppointmentNotification(Appointment);
            IsStartingAppointment = false;
            CustomFormHelper.ShowVisitForm(_appointment);
            SegmentHelper.TrackEvent("Compromisso Iniciado");
            Close(this);

            if (PostSave != null)
                PostSave(this);
            
        }

        /// <summary>
        /// Bound busy flag: set before PerformLongTask and cleared inside _StartAppointment.
        /// </summary>
        bool _isStartingAppointment;
        public bool IsStartingAppointment
        {
            get { return _isStartingAppointment; }
            set
            {
                _isStartingAppointment = value;
                RaisePropertyChanged(() => IsStartingAppointment);
            }
        }

        /// <summary>
        /// Looks for any appointment in progress for the current user, not only this one.
        /// </summary>
        bool HasAnyAppointmentInProgress() {
            return Ixnovik.Core.DataModel.Appointment.GetCurrentAppointment(GetUser) != null;
        }

        void ShowAppointmentInProgressErrorMessage() {
            ShowAlert(Localization.LocalizeText("appointment_started"));
        }



        MvxCommand _cancelAppointment;


        public System.Windows.Input.ICommand CancelAppointment
        {
            get
            {
                _cancelAppointment = _cancelAppointment ?? new MvxCommand(ShowCancelConfirmation);
                return _cancelAppointment;
            }
        }

        /// <summary>
        /// The Yes button runs DoCancelAppointment; the No button is given no action.
        /// </summary>
        void ShowCancelConfirmation() {

            var builder = Mvx.Resolve<IAlertDialogBuilder>();
            var dialog = builder.Create();
            dialog.Message = Localization.LocalizeText("unschedule_confirmation_message");


           
            dialog.PositiveButton = new AlertAction(Localization.LocalizeText("yes"), DoCancelAppointment);
            dialog.NeutralButton = new AlertAction(Localization.LocalizeText("no"));


            builder.Show(dialog);

        }


        /// <summary>
        /// Cancels, publishes sync, drops the pending notification and tracks the event, then
        /// raises PostSave before closing.
        /// </summary>
        void DoCancelAppointment() {
         
            Ixnovik.Core.DataModel.Appointment.CancelAppointment(Appointment);

            SyncService.PublishNow();

            IxnovikNotification.CancelAppointmentNotification(Appointment);
            SegmentHelper.TrackEvent("Compromisso Cancelado");

            if (PostSave != null)
                PostSave(this);
            Close(this);
        }

        public System.Windows.Input.ICommand EditAppointment
        {
            get
            {

                // A new command is built on every read; the lambda reads _appointment when it
                // runs, so navigation uses the LocalId current at that moment.
                return new MvxCommand(() => ShowViewModel<AppointmentEditViewModel>(new { LocalId = _appointment.LocalId }));
            }

        }

        public System.Windows.Input.ICommand ShowCompanyFeed
        {
            get
            {
                // Opens the feed of the appointment's company by its LocalCompanyId.
                return new MvxCommand(() => ShowViewModel<FeedViewModel>(new { LocalCompanyId = _appointment.LocalCompanyId }));
            }
        }

        /// <summary>
        /// Without an action no button is added to the dialog; virtual so subclasses can replace
        /// how alerts are shown.
        /// </summary>
        protected virtual void ShowAlert(string message, Action neutralAction = null) {
            var builder = Mvx.Resolve<IAlertDialogBuilder>();
            var dialog = builder.Create();
            dialog.Message = message;
            if (neutralAction != null) { dialog.NeutralButton = new AlertAction("Ok", neutralAction); }
            builder.Show(dialog);
        }

        /// <summary>
        /// Hooks the post-save signal of AppointmentEditViewModel, subscribes to AppointmentMessage
        /// on the main thread and binds StatusChanged; OnClose uses the messenger and token stored
        /// here.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            ConnectPostSave(PostSaveReceiver, typeof(AppointmentEditViewModel));
            messenger = Mvx.Resolve<IMvxMessenger>();
            token = messenger.SubscribeOnMainThread<AppointmentMessage>(CheckAppointmentStatus);
            StatusChanged = HandleStatusChanged;
        }

        /// <summary>
        /// Reloads only when an edit was saved since the last show, then clears the flag.
        /// </summary>
        public override void OnShow()
        {
            base.OnShow();
            if (dataIsStale)
            {
                ReloadData();
                dataIsStale = false;
            }
        }

        /// <summary>
        /// Undoes both subscriptions made in OnCreate before the base close.
        /// </summary>
        public override void OnClose()
        {
            DisconnectPostSave(PostSaveReceiver, typeof(AppointmentEditViewModel));
            messenger.Unsubscribe<AppointmentMessage>(token);
            base.OnClose();
        }

        /// <summary>
        /// Whatever the new status, it raises PostSave and closes this screen.
        /// </summary>
        void HandleStatusChanged(Appointment appointment)
        {
            if (appointment.Status == AppointmentStatus.Canceled)
            {
                string message = Localization.LocalizeText("appointment_async_canceled");
            }
            else if (appointment.Status == AppointmentStatus.InProgress)
            {
                string message = Localization.LocalizeText("appointment_async_started");

            }

            if (PostSave != null)
                PostSave(this);
            Close(this);
        }

        /// <summary>
        /// Ignores messages about other appointments and messages whose status equals the one held
        /// here. Otherwise it copies the new status onto this appointment before calling
        /// StatusChanged, so a repeat of the same message is ignored.
        /// </summary>
        void CheckAppointmentStatus(AppointmentMessage message)
        {
            Appointment appointment = message.Sender;
            if (appointment.LocalId != Appointment.LocalId)
                return;

            if (appointment.Status == Appointment.Status)
                return;

            Appointment.Status = appointment.Status;
            StatusChanged(appointment);
        }

        /// <summary>
        /// Places one marker for the visit address and pans to it, clearing any earlier markers; it
        /// returns early when there is no address, when the address has no locations, or before
        /// MapArea has been read.
        /// </summary>
        void ShowAppointmentMarker()
        {
            Address address = Appointment.Visit.Address;

            //se não tiver endereco, não e possivel mostrar a localizacao no mapa....

            if (address == null)
            {
                return;
            }

            //se o endereco selecionado não tiver localizacao valida, não sera possivel mostrar
            if (!this.AddressHasLocation)
            {
                return;
            }

            if (this._mapArea == null)
            {
                return;
            }


            AddressMarker marker = new AddressMarker(address);
            _mapArea.ClearMarkers();
            _mapArea.AddMarker(marker);
            _mapArea.PanTo(marker);


        }
    }
}
