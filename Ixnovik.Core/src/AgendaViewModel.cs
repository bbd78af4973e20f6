/*
 * Combines an appointments child and a suggestions child view model behind one tabbed screen
 * model. The constructor subscribes to each child's property changes, and when a child reports
 * IsFetching while its tab is selected, the agenda re-raises its own proxy properties so the view
 * rereads the list, the empty-message flag and the spinner. Lifecycle calls are passed on to both
 * children, appointments first. Apart from the selected tab, every property reads and writes
 * through to a child.
 */
using System.Collections.Generic;

using System.Windows.Input;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Cirrious.CrossCore;
using Cyroto.MvxPlugins.UI.Core;

namespace Ixnovik.Core
{
    /// <summary>
    /// One screen with two tabs; selecting a tab routes to the appointments or suggestions child
    /// view model.
    /// </summary>
    public class AgendaViewModel : BaseViewModel
    {
        static int[] awaitingAppointments;

        /// <summary>
        /// Both children are built at field initialisation, so they exist before the constructor
        /// attaches its handlers and before any lifecycle call.
        /// </summary>
        internal AppointmentsViewModel appointmentsViewModel = new AppointmentsViewModel();
        internal SuggestionsViewModel suggestionsViewModel = new SuggestionsViewModel();

        public AgendaViewModel ()
        {
            appointmentsViewModel.PropertyChanged += (sender, e) =>
            {
                // Compared against the property name as text. Updates reach the view only while
                // the appointments tab (0) is selected; switching to a tab refreshes it.
                if (e.PropertyName == "IsFetching" && SelectedTab == 0)
                {
                    // The view is bound to the agenda, not the child, so these notifications name
                    // the agenda's proxy properties, whose getters then read the child's current
                    // values.
                    RaisePropertyChanged(() => Appointments);
                    RaisePropertyChanged(() => ShowAppointmentsEmptyListMessage);
                    RaisePropertyChanged(() => IsFetchingAppointments);
                }
            };

            suggestionsViewModel.PropertyChanged += (sender, e) =>
            {
                // The same rule for the suggestions tab (1).
                if (e.PropertyName == "IsFetching" && SelectedTab == 1)
                {
                    RaisePropertyChanged(() => Suggestions);
                    RaisePropertyChanged(() => ShowSuggestionsEmptyListMessage);
                    RaisePropertyChanged(() => IsFetchingSuggestions);
                }
            };
        }

        /// <summary>
        /// The base runs first, then the appointments child, then the suggestions child.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();

            appointmentsViewModel.OnCreate();
            suggestionsViewModel.OnCreate();
        }

        /// <summary>
        /// The children close before the base, the reverse of OnCreate.
        /// </summary>
        public override void OnClose()
        {
            appointmentsViewModel.OnClose();
            suggestionsViewModel.OnClose();
            base.OnClose();
        }

        public override void OnShow()
        {
            base.OnShow();

            appointmentsViewModel.OnShow();
            suggestionsViewModel.OnShow();

            // Resets the suggestions spinner every time the screen is shown, whatever fetch may
            // still be running.
            suggestionsViewModel.IsFetching = false;
            // The child flag is written directly rather than through IsFetchingSuggestions, so
            // this line is what tells the view that the agenda-level property changed.
            RaisePropertyChanged(() => IsFetchingSuggestions);
        }

        public override void OnHide()
        {
            // Unlike OnClose, the base is hidden before the children.
            base.OnHide();
            
            appointmentsViewModel.OnHide();
            suggestionsViewModel.OnHide();
        }

        int selectedTab;

        public int SelectedTab
        {
            get
            {
                return selectedTab;
            }
            set
            {
                // The value is stored even when it is neither 0 nor 1; such a value raises nothing
                // here, and it also stops both fetch handlers from forwarding updates.
                selectedTab = value;
                if (value == 0)
                {
                    RaisePropertyChanged(() => Appointments);
                    RaisePropertyChanged(() => ShowAppointmentsEmptyListMessage);
                    RaisePropertyChanged(() => IsFetchingAppointments);
                }
                else if (value == 1)
                {
                    RaisePropertyChanged(() => Suggestions);
                    RaisePropertyChanged(() => ShowSuggestionsEmptyListMessage);
                    RaisePropertyChanged(() => IsFetchingSuggestions);
                }
            }
        }
        
        /// <summary>
        /// No list is held here; for example, assigning a new list stores it in the appointments
        /// child and then raises Appointments on this object.
        /// </summary>
        public List<AppointmentCellViewModel> Appointments
        {
            get
            {
                return appointmentsViewModel.Appointments;
            }
            set
            {
                appointmentsViewModel.Appointments = value;
                RaisePropertyChanged(() => Appointments);
            }
        }

        public List<SuggestionCellViewModel> Suggestions
        {
            get
            {
                return suggestionsViewModel.Suggestions;
            }
            set
            {
                suggestionsViewModel.Suggestions = value;
                RaisePropertyChanged(() => Suggestions);
            }
        }

        public bool IsFetchingAppointments
        { 
            get 
            {
                return appointmentsViewModel.IsFetching;
            }

            set 
            {
                appointmentsViewModel.IsFetching = value;
                RaisePropertyChanged(() => IsFetchingAppointments);
            }
        }

        /// <summary>
        /// Inverts the child's flag, so a child with HideEmptyListMessage true gives false here,
        /// and setting this to true stores false in the child.
        /// </summary>
        public bool ShowAppointmentsEmptyListMessage { 
            get
            {
                return !appointmentsViewModel.HideEmptyListMessage;
            }

            set
            {
                appointmentsViewModel.HideEmptyListMessage = !value;
                RaisePropertyChanged(() => ShowAppointmentsEmptyListMessage);
            }
        }

        /// <summary>
        /// Results reach the view only through the IsFetching handler, and only while tab 0 is
        /// selected.
        /// </summary>
        public void LoadAppointments()
        {
            appointmentsViewModel.LoadAppointments();
        }

        public bool IsFetchingSuggestions
        { 
            get 
            {
                return suggestionsViewModel.IsFetching;
            }
            
            set 
            {
                suggestionsViewModel.IsFetching = value;
                RaisePropertyChanged(() => IsFetchingSuggestions);
            }
        }

        public bool ShowSuggestionsEmptyListMessage { 
            get
            {
                return !suggestionsViewModel.HideEmptyListMessage;
            }

            set
            {
                suggestionsViewModel.HideEmptyListMessage = !value;
                RaisePropertyChanged(() => ShowSuggestionsEmptyListMessage);
            }
        }

        /// <summary>
        /// Read-only, and this class never raises a change for it, so the view sees it only when it
        /// reads the property.
        /// </summary>
        public string EmptySuggestionsMessage { 
            get
            {
                return suggestionsViewModel.EmptySuggestionsMessage;
            }
        }

        public bool IsWorkingDay { 
            get
            {
                return suggestionsViewModel.IsWorkingDay;
            }
        }

        public void LoadSuggestions()
        {
            suggestionsViewModel.LoadSuggestions();
        }

        /// <summary>
        /// Returns the child's command object as is, so the command's behaviour comes from the
        /// appointments child.
        /// </summary>
        public ICommand NewAppointment
        {
            get
            {
                return appointmentsViewModel.NewAppointment;
            }
        }

        public ICommand ShowAppointment
        {
            get
            {
                return appointmentsViewModel.ShowAppointment;
            }
        }

        public ICommand ShowSuggestion
        {
            get
            {
                return suggestionsViewModel.ShowSuggestion;
            }
        }

        public ICommand ShowGimmeBreak
        {
            get
            {
                return appointmentsViewModel.ShowGimmeBreak;
            }
        }
    }
}
