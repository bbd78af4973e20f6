/*
 * Drives the screen for creating or editing an appointment. Init hands the local id to the base
 * class, then seeds the editable start date and duration from the last scheduling or from
 * defaults, and picks a default custom form. Picker and list commands either resolve a UI builder
 * or register a search provider as the ISearchProvider singleton before showing a searchable list,
 * and write the user's choice back through properties that raise change notifications. Save runs
 * form validation first, then asks whether to send a confirmation email, possibly looping through
 * a fix-address dialog. Only a dialog button persists the appointment, visit, any new scheduling
 * and the email request, then publishes sync, raises PostSave and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;

using Ixnovik.Core.DataModel;
using Ixnovik.Core.Providers;
using Ixnovik.Core.Validations;
using Cyroto.MvxPlugins.UI.Core;

namespace Ixnovik.Core
{
    /// <summary>
    /// Implements the post-save signal through the PostSave event, which fires after a completed
    /// save and before this view model closes.
    /// </summary>
    public class AppointmentEditViewModel : AppointmentViewModel, IFormValidate, Signals.IPostSaveSignal
    {
        /// <summary>
        /// Built once in the constructor and checked by DoSave; a failed Validate stops the save
        /// before any dialog appears.
        /// </summary>
        private FormValidation validation;

        /// <summary>
        /// Set by the confirmation dialog's buttons just before SaveAppointment runs, which reads
        /// it to decide whether to store a confirmation email record.
        /// </summary>
        private bool SendConfirmationEmail { get; set; }

        /// <summary>
        /// Assigned only on the Yes path after the text passed EmailValidation; read only when
        /// SendConfirmationEmail is true.
        /// </summary>
        private string ConfirmationEmailAddress { get; set; }

        public event Action<IMvxViewModel> PostSave;

        /// <summary>
        /// Seeds the editable start and duration after the base initialisation; an existing
        /// appointment starts from its latest scheduling, which SchedulingChanged later compares
        /// against on save.
        /// </summary>
        public override void Init(int LocalId)
        {
            base.Init(LocalId);

            if (Schedulings != null && Schedulings.Count > 0)
            {
                Scheduling sch = LastScheduling;
                BeginningDate = sch.Beginning;
                // Duration is kept in whole minutes and the cast truncates, so a 90.5-minute
                // scheduling shows as 90.
                Duration = (int)sch.Duration().TotalMinutes;
            }
            else
            {
                // New appointments default to one hour from now, e.g. opened at 14:10 the start is
                // 15:10.
                BeginningDate = DateTime.Now.AddMinutes(60);
                Duration    = (int)Scheduling.GetDefaultDuration().TotalMinutes;
            }

            // Decides whether the form picker is shown and fills a default form when the visit has
            // none.
            this.SetupFormSelector();
        }

        /// <summary>
        /// Validation rules are registered at construction, so they exist before Init runs and
        /// whenever Save can be invoked.
        /// </summary>
        public AppointmentEditViewModel()
        {
            SetupValidation();
        }

        /// <summary>
        /// A local id of zero marks an appointment not yet stored locally; SaveAppointment captures
        /// this once before Appointment.Save runs, so its later checks use the state from before
        /// the save.
        /// </summary>
        public bool IsCreating
        {
            get
            {
                return Appointment.LocalId == 0;
            }
        }

        /// <summary>
        /// With no custom forms the picker is hidden and Form is left as it is; with one or more,
        /// an empty Form is filled with the first form, which also sets the visit's form id through
        /// the Form setter.
        /// </summary>
        private void SetupFormSelector() 
        {
            int formCount = CustomForm.Count();
            DisplayCustomFormPicker = formCount > 0;
            if (formCount > 0 && Form == null)
            {
                Form = CustomForm.GetFirstForm();
            }
        }

        private void SetupValidation()
        {
            // Each rule reads its field through a lambda, so it checks the value current when
            // Validate runs, not the value at setup.
            validation = new FormValidation(this);

            validation.AddValidation(new StringValidation(() => Name));
            validation.AddValidation(new DateTimeValidation(() => BeginningDate));
            validation.AddValidation(new NumberValidation(() => Duration));
            validation.AddValidation(new ModelValidation(() => Company));
            validation.AddValidation(new SharedValidation(
                new ModelValidation(() => Address), 
                new ModelValidation(() => Contact)));
        }

        public Dictionary<string, ValidationItem> Errors
        {
            get;
            set;
        }

        protected virtual void ShowMessage(FormValidation validation)
        {
            validation.Validate();
        }

        /// <summary>
        /// Writes straight through to the visit's address and notifies the two derived display
        /// properties so bound labels refresh; assigning null, as a company change does, switches
        /// them to their placeholder texts.
        /// </summary>
        public Address Address
        {
            get
            {
                return this.Appointment.Visit.Address;
            }
            set
            {
                this.Appointment.Visit.Address = value;
                this.RaisePropertyChanged(() => this.Address);
                this.RaisePropertyChanged(() => this.AddressName);
                this.RaisePropertyChanged(() => this.AddressInfo);

            }
        }

        
        public override string AddressName
        {
            get
            {
                // While no address is chosen, a localized placeholder replaces the name so the
                // label prompts for a choice.
                if (this.Appointment.Visit.Address == null)
                {
                    return Shared.Localization.LocalizeText("select_item");
                }

                return this.Appointment.Visit.Address.Name;
            }
        }

        public string AddressInfo
        {
            get
            {
                if (this.Appointment.Visit.Address == null)
                {
                    return Shared.Localization.LocalizeText("no_address_selected");
                }

                return this.Appointment.Visit.Address.SimpeInfo;
            }
        }

        /// <summary>
        /// The getter reads the visit directly while the setter goes through the base Briefing
        /// property.
        /// </summary>
        public string Briefing
        {
            get
            {
                return Visit.Briefing;
                
            }

            set
            {
                base.Briefing = value;
            }
        }

        /// <summary>
        /// Appointments in suggestion mode keep their address fixed.
        /// </summary>
        public bool CanChangeAddress
        {
            get
            {
                return !Appointment.IsSuggestionMode;
            }
        }

        public override string CompanyName
        {
            get
            {
                if (this.Appointment.Company == null)
                {
                    return Shared.Localization.LocalizeText("select_item");
                }
                else
                {
                    return base.CompanyName;
                }
            }
        }

        public Contact Contact
        {
            get
            {
                return Appointment.Contact;
            }
            // Clearing the contact also zeroes both its local and global ids, so the saved
            // appointment keeps no reference to the previous contact.
            set
            {                
                Appointment.Contact = value;
                this.RaisePropertyChanged(() => this.Contact);
                this.RaisePropertyChanged(() => this.ContactName);

                if (value == null)
                {
                    Appointment.LocalContactId = 0;
                    Appointment.GlobalContactId = 0;
                }
            }
        }

        public override string ContactName
        {
            get
            {
                if (this.Appointment.Contact == null)
                {
                    return Shared.Localization.LocalizeText("select_item");
                }
                else
                {
                    return this.Appointment.Contact.Name;
                }
            }
        }

        /// <summary>
        /// Set only by SetupFormSelector.
        /// </summary>
        public bool DisplayCustomFormPicker
        {
            get;
            private set;
        }

        public CustomForm Form
        {
            get
            {
                return Visit.Form;
            }
            // A null form also clears the visit's local form id through the null-conditional;
            // otherwise the form's LocalId is copied onto the visit.
            set
            {
                Visit.Form = value;
                this.RaisePropertyChanged(() => Form);
                this.RaisePropertyChanged(() => FormName);

                Visit.LocalFormId = value?.LocalId;
            }
        }

        public string FormName
        {
            get
            {
                if (this.Appointment.Visit.Form == null)
                {
                    return Shared.Localization.LocalizeText("select_item");
                }
                else
                {
                    return this.Visit.Form.GetDisplayName();
                }
            }
            // The name is derived from Form, so assigning it throws InvalidOperationException and
            // bindings must treat it as read-only.
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Re-evaluated on each read, so the lower bound moves with the clock.
        /// </summary>
        public DateTime MinDate
        {
            get
            {
                return DateTime.Now;
            }
        }

        /// <summary>
        /// In suggestion mode the start cannot pass the end of the suggested day: a suggestion
        /// beginning on day D at 09:00 gives D at 23:59:00; otherwise there is no upper bound.
        /// </summary>
        public DateTime MaxDate
        {
            get
            {
                Scheduling suggestedScheduling = Appointment.BeginningScheduling;

                if (Appointment.IsSuggestionMode && suggestedScheduling != null)
                {
                    return new DateTime(suggestedScheduling.Beginning.Year, suggestedScheduling.Beginning.Month, suggestedScheduling.Beginning.Day, 23, 59, 0);
                }
                else
                {
                    return DateTime.MaxValue;
                }
            }
        }

        private string _beginning;
        public string Beginning
        {
            get
            {
                return _beginning;
            }
            set
            {
                _beginning = value;
                this.RaisePropertyChanged(() => this.Beginning);
            }
        }

        private string _date;
        public string Date
        {
            get
            {
                return _date;
            }
            set
            {
                _date = value;
                this.RaisePropertyChanged(() => this.Date);
            }
        }

        private string _time;
        public string Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
                this.RaisePropertyChanged(() => this.Time);
            }
        }

        private DateTime _beginningDate;
        public DateTime BeginningDate
        {
            get
            {
                return _beginningDate;
            }
            // Each assignment refreshes the three display strings, e.g. 09:05 on the 7th of the
            // 3rd month gives Time 09:05 and a Date beginning 07/03/.
            set
            {
                _beginningDate = value;
                this.RaisePropertyChanged(() => this.BeginningDate);

                // The custom patterns fix day-first ordering whatever the culture, but '/' and ':'
                // in them still become the current culture's date and time separators.
                Beginning = value.ToString("dd/MM/yyyy HH:mm");
                Date = value.ToString("dd/MM/yyyy");
                Time = value.ToString("HH:mm");
            }
        }

        private int _duration;
        public int Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
                this.RaisePropertyChanged(() => this.Duration);
            }
        }

        private MvxCommand _saveCommand;
        public ICommand Save
        {
            get
            {
                // Created lazily once and reused, unlike the picker commands below, which build a
                // new command on every get.
                _saveCommand = _saveCommand ?? new MvxCommand(DoSave);
                return _saveCommand;
            }
        }

        public bool EnableAddressesList
        {
            get
            {
                return !CreatedFromSuggestion;
            }
        }

        public ICommand ShowTimePicker
        {
            get
            {
                return new MvxCommand(() =>
                {
                    ITimePickerBuilder builder = Mvx.Resolve<ITimePickerBuilder>();
                    TimePicker timePicker = builder.Create();
                    timePicker.Time = BeginningDate.TimeOfDay;
                    timePicker.OnTimeSelected = (time) =>
                    {
                        // Keeps the date part and replaces only the time: a start of D 10:00 with
                        // 14:30 picked becomes D 14:30.
                        BeginningDate = BeginningDate.Date + time;
                    };
                    builder.Show(timePicker);
                });
            }
        }

        public ICommand ShowDatePicker
        {
            get
            {
                return new MvxCommand(() =>
                {
                    IDatePickerBuilder builder = Mvx.Resolve<IDatePickerBuilder>();
                    DatePicker timePicker = builder.Create();
                    timePicker.Date = BeginningDate;
                    timePicker.OnDateSelected = (date) =>
                    {
                        // Adds the current time of day to the picked date, so choosing day E at
                        // midnight while the start is D 10:00 gives E 10:00.
                        BeginningDate = date + BeginningDate.TimeOfDay;
                    };
                    builder.Show(timePicker);
                });
            }
        }

        public ICommand ShowDateTimePicker
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // From a suggestion only the time can change, and the picked time is joined to
                    // today's date rather than to the current start date, with the current time
                    // passed as the minimum; otherwise the full timestamp picker is used with now
                    // as its minimum.
                    if (CreatedFromSuggestion)
                    {
                        ITimePickerBuilder builder = Mvx.Resolve<ITimePickerBuilder>();
                        TimePicker timePicker = builder.Create();
                        timePicker.Time = BeginningDate.TimeOfDay;
                        timePicker.MinTime = DateTime.Now.TimeOfDay;
                        timePicker.OnTimeSelected = (time) =>
                        {
                            BeginningDate = DateTime.Now.Date + time;
                        };
                        builder.Show(timePicker);
                    }
                    else
                    {
                        ITimestampPickerBuilder builder = Mvx.Resolve<ITimestampPickerBuilder>();
                        TimestampPicker timePicker = builder.Create();
                        timePicker.MinTimestamp = DateTime.Now;
                        timePicker.Timestamp = BeginningDate;
                        timePicker.OnTimestampSelected = (timestamp) =>
                        {
                            BeginningDate = timestamp;
                        };
                        builder.Show(timePicker);
                    }
                });
            }
        }

        public ICommand ShowDurationPicker
        {
            get
            {
                return new MvxCommand(() =>
                    {
                        IListItemPickerBuilder builder = Mvx.Resolve<IListItemPickerBuilder>();
                        ListItemPicker picker = builder.Create();
                        picker.Title = Shared.Localization.LocalizeText("duration_in_minutes");
                        // Each allowed TimeSpan is the key and its minute count the label;
                        // ToDictionary throws on duplicate durations, and the selected key is cast
                        // back and truncated to whole minutes.
                        picker.Items = Scheduling.GetDurations().ToDictionary(item => (object)item, item => item.TotalMinutes.ToString());
                        picker.OnItemSelected = (obj) =>
                            {
                                TimeSpan interval = (TimeSpan)obj;
                                this.Duration = (int)interval.TotalMinutes;
                            };
                        builder.Show(picker);
                    });
            }
        }

        public ICommand ShowCompanyList
        {
            get
            {
                return new MvxCommand(DoShowCompanyList);
            }
        }

        /// <summary>
        /// The provider is registered as the ISearchProvider singleton immediately before the list
        /// view model is shown, so each opening of a list replaces the previously registered
        /// provider.
        /// </summary>
        private void DoShowCompanyList()
        {
            CompanySearchProvider provider = new CompanySearchProvider();

            provider.AddAction = ShowAddCompany;

            // Choosing a different company clears the address and contact, since both are picked
            // from lists built for the selected company; reselecting the same company keeps them.
            provider.OnItemSelected += (item) =>
            {
                Company company = item.Model as Company;

                if (Company != company)
                {
                    Address = null;
                    Contact = null;
                }

                Company = company;

                Mvx.Trace($"Company selected: ", company.BrandName);
            };
            provider.CloseOnItemAdded = true;
            // A company created from the list is read from its CompanyEditViewModel and selected
            // under the same clearing rule.
            provider.OnItemAdded = (viewmodel) =>
            {
                CompanyEditViewModel companyVM = viewmodel as CompanyEditViewModel;
                Company company = companyVM.Company;

                if (Company != company)
                {
                    Address = null;
                    Contact = null;
                }

                Company = company;

                Mvx.Trace($"Company added and selected: ", company.BrandName);
            };

            Mvx.RegisterSingleton<ISearchProvider>(provider);
            ShowViewModel<SearchableListViewModel>();
        }

        public ICommand ShowAddressList
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Address and contact lists need a company first; without one a message dialog
                    // is shown and no list opens.
                    if (Company == null)
                    {
                        ShowSelectCompanyMessage();
                        return;
                    }
                    
                    AddressSearchProvider provider = new AddressSearchProvider(this.Company);

                    provider.AddAction = ShowAddAddress;
                    provider.OnItemSelected = (item) =>
                    {
                        Address = item.Model as Address;

                        Mvx.Trace($"Address selected: ", Address.Name);
                    };
                    provider.CloseOnItemAdded = true;
                    // A newly created address is read from its AddressEditViewModel and becomes
                    // the selection.
                    provider.OnItemAdded = (vm) =>
                    {
                        AddressEditViewModel adressVM = vm as AddressEditViewModel;
                        Address = adressVM.Address;
                        Mvx.Trace($"Address added and selected: ", Address.Name);
                    };

                    Mvx.RegisterSingleton<ISearchProvider>(provider);
                    ShowViewModel<SearchableListViewModel>();
                });
            }
        }

        void ShowAddAddress()
        {
            // Passes the selected company's local id so the new address belongs to it; this action
            // is only wired up after ShowAddressList confirmed a company is set.
            ShowViewModel<AddressEditViewModel>(new { LocalCompanyId = this.Company.LocalId });
        }

        public ICommand ShowContactList
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (Company == null)
                    {
                        ShowSelectCompanyMessage();
                        return;
                    }

                    ContactSearchProvider provider = new ContactSearchProvider(Company);

                    provider.AddAction = ShowAddContact;
                    provider.OnItemSelected = (item) =>
                    {
                        Contact = item.Model as Contact;

                        Mvx.Trace($"Contact selected: ", Contact.Name);
                    };
                    provider.CloseOnItemAdded = true;
                    provider.OnItemAdded = (vm) =>
                    {
                        ContactEditViewModel adressVM = vm as ContactEditViewModel;
                        Contact = adressVM.Contact;
                        Mvx.Trace($"Contact added and selected: ", Contact.Name);
                    };

                    Mvx.RegisterSingleton<ISearchProvider>(provider);
                    ShowViewModel<SearchableListViewModel>();
                });
            }
        }

        public ICommand ShowCustomFormPicker
        {
            get
            {
                return new MvxCommand(() =>
                {
                    IListItemPickerBuilder builder = Mvx.Resolve<IListItemPickerBuilder>();
                    ListItemPicker picker = builder.Create();
                    picker.Title = Shared.Localization.LocalizeText("custom_form");
                    // Lists every form under its display name; the chosen form goes through the
                    // Form setter, updating the visit and its form id.
                    picker.Items = CustomForm.All().ToDictionary(item => (object)item, item => item.GetDisplayName());
                    picker.OnItemSelected = (obj) =>
                    {
                        Form = (CustomForm)obj;
                    };
                    builder.Show(picker);
                });
            }
        }

        private void ShowAddCompany()
        {
            ShowViewModel<CompanyEditViewModel>();
        }

        private void ShowAddContact()
        {
            // Like ShowAddAddress, it is only wired up once a company is selected, and passes that
            // company's local id.
            ShowViewModel<ContactEditViewModel>(new { LocalCompanyId = this.Company.LocalId });
        }

        private void DoSave()
        {
            // A failed validation returns here, before any dialog is shown.
            if (!validation.Validate())
            {
                return;
            }

            // The confirmation dialog is opened inside PerformLongTask; nothing is saved until a
            // dialog button is pressed.
            PerformLongTask(delegate
            {
                ShowSendConfirmationDialog(null);
            });
        }

        /// <summary>
        /// A non-null email only arrives back from the fix dialog and restores the user's earlier
        /// entry; otherwise the contact's first email, if any, prefills the field.
        /// </summary>
        private void ShowSendConfirmationDialog(string email)
        {
            IAlertDialogBuilder builder = Mvx.Resolve<IAlertDialogBuilder>();
            AlertDialog alertDialog = builder.Create();
            alertDialog.Message = Shared.Localization.LocalizeText("appointment_confirmation_email_message");
            alertDialog.TextInput = new TextInputAction
            {
                Placeholder = Shared.Localization.LocalizeText("email"),
                IsEmail = true
            };
            if (!string.IsNullOrEmpty(email))
            {
                alertDialog.TextInput.Text = email;
            }
            else if (Contact != null)
            {
                var emails = Contact.GetEmails();
                if (emails.Count > 0)
                {
                    alertDialog.TextInput.Text = emails.First().EmailAddress;
                }
            }

            // No saves without an email. Yes saves only when the text passes EmailValidation;
            // otherwise the fix dialog opens, and its OK reopens this dialog with the same text,
            // repeating until a valid address or No.
            alertDialog.NeutralButton = new AlertAction(Shared.Localization.LocalizeText("no"), delegate {
                SendConfirmationEmail = false;
                SaveAppointment();
            });
            alertDialog.PositiveButton = new AlertAction(Shared.Localization.LocalizeText("yes"), delegate {
                if (EmailValidation.IsValid(alertDialog.TextInput.Text))
                {
                    SendConfirmationEmail = true;
                    ConfirmationEmailAddress = alertDialog.TextInput.Text;
                    SaveAppointment();
                }
                else
                {
                    ShowFixEmailAddressDialog(alertDialog.TextInput.Text);
                }
            });

            builder.Show(alertDialog);
        }

        private void ShowFixEmailAddressDialog(string value)
        {
            IAlertDialogBuilder builder = Mvx.Resolve<IAlertDialogBuilder>();
            AlertDialog alertDialog = builder.Create();
            alertDialog.Message = Shared.Localization.LocalizeText("validate_invalid_email");
            alertDialog.NeutralButton = new AlertAction("OK", delegate {
                ShowSendConfirmationDialog(value);
            });
            builder.Show(alertDialog);
        }

        /// <summary>
        /// A Scheduling is always built from the edited start and duration, but it is attached and
        /// saved only for a new appointment or when its times differ from the last scheduling.
        /// </summary>
        private void SaveAppointment()
        {
            bool isCreating = IsCreating;
            if (isCreating)
            {
                Appointment.CreatedBy = this.GetUser;
            }

            Scheduling scheduling = new Scheduling();
            scheduling.Account = Appointment.Account;
            scheduling.Beginning = _beginningDate;
            // End is the start plus whole minutes: 15:10 with a duration of 45 gives 15:55.
            scheduling.End = scheduling.Beginning.AddMinutes(_duration);
            scheduling.Appointment = Appointment;
            Appointment.Person = this.GetUser;
            Appointment.Status = AppointmentStatus.ToDo;

            // Computed before the new scheduling is added, so the comparison is made against the
            // previous last scheduling.
            bool schedulingChanged = SchedulingChanged(scheduling);

            if (isCreating || schedulingChanged)
            {
                if (Appointment.Schedulings == null)
                {
                    Appointment.Schedulings = new List<Scheduling>();
                }
                Appointment.Schedulings.Add(scheduling);
            }

            // The appointment and visit are saved before the scheduling, which is stamped with
            // SchedulingTime only when it is the one being stored.
            Appointment.Save();
            Visit.Save();

            if (isCreating || schedulingChanged)
            {
                scheduling.SchedulingTime = DateTime.Now;
                scheduling.Save();
            }

            if (Appointment.OriginSuggestion != null)
            {
                Appointment.OriginSuggestion.Sync(false);
            }

            IxnovikNotification.CancelAppointmentNotification(Appointment);

            // The email request is saved as a record before PublishNow is called.
            if (SendConfirmationEmail)
            {
                var email = new AppointmentConfirmationEmail();
                email.Appointment = Appointment;
                email.Email = ConfirmationEmailAddress;

                email.Save();
            }

            SyncService.PublishNow();

            // Creation takes precedence in tracking; a reschedule is tracked only for an existing
            // appointment whose times changed.
            if (isCreating)
            {
                SegmentHelper.TrackEvent("Compromisso Criado");
            }
            else if (schedulingChanged)
            {
                SegmentHelper.TrackEvent("Compromisso Reagendado");
            }

            // PostSave listeners run before Close, while this view model is still open.
            if (PostSave != null)
                PostSave(this);
            
            this.Close(this);
        }

        /// <summary>
        /// With no previous scheduling the answer is always true. Otherwise start and end are both
        /// compared, so a duration change alone counts: 10:00–11:00 against 10:00–11:30 is a
        /// change.
        /// </summary>
        private bool SchedulingChanged(Scheduling newScheduling)
        {
            Scheduling lastScheduling = LastScheduling;

            if (lastScheduling == null)
            {
                return true;
            }

            return lastScheduling.Beginning != newScheduling.Beginning || lastScheduling.End != newScheduling.End;
        }

        /// <summary>
        /// Shows a dialog whose single OK button only dismisses it.
        /// </summary>
        private void ShowSelectCompanyMessage()
        {
            IAlertDialogBuilder builder = Mvx.Resolve<IAlertDialogBuilder>();
            AlertDialog alertDialog = builder.Create();
            alertDialog.Message = Shared.Localization.LocalizeText("select_company");
            alertDialog.NeutralButton = new AlertAction("Ok", delegate { });
            builder.Show(alertDialog);
        }
    }
}
