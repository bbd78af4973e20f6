/*
 * Keeps the signed-in user's open appointments in a list for display. It loads them from the local
 * database on a background task, then patches the list as messages about saved appointments,
 * visits and schedulings arrive on the main thread. OnCreate wires up post-save receivers, the app
 * resume event and three messenger subscriptions, and OnClose undoes each of them, so the two must
 * stay paired. Post-save notices and app resume only set a stale flag, which OnShow turns into a
 * full reload. An appointment whose message has no beginning scheduling is parked by local id
 * until a later visit or scheduling message completes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Ixnovik.Core.Shared;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore;
using System.Threading.Tasks;
using CustomForms.Core;

namespace Ixnovik.Core
{
	public class AppointmentsViewModel : BaseViewModel
	{
		private IIxnovikApp App;
        private IMvxMessenger messenger;
        private MvxSubscriptionToken tokenAppointment,
            tokenVisit,
            tokenScheduling;

		/// <summary>
		/// Set by app resume and by the post-save receivers; only OnShow reads it, reloading and
		/// then clearing it.
		/// </summary>
		private bool IsStale;
        private bool _isFetching;
        private bool _hideEmptyListMessage;
        /// <summary>
        /// Replaced through the Appointments setter on each load and re-sort; between those it is
        /// edited in place by AppointmentRemoved and HandleAppointmentSaved.
        /// </summary>
        private List<AppointmentCellViewModel> _appointments = new List<AppointmentCellViewModel>();
        /// <summary>
        /// Restarted with the current list after every load or change, and stopped in OnClose.
        /// </summary>
        SyncCellStateUpdater stateUpdater = new SyncCellStateUpdater();
        /// <summary>
        /// Parked appointment messages keyed by local appointment id; an entry is dropped once a
        /// scheduling or a completed visit sends it through HandleAppointmentSaved, and the whole
        /// map is cleared on create and on close.
        /// </summary>
        Dictionary<int, AppointmentMessage> incompleteAppointments = new Dictionary<int, AppointmentMessage>();

		public AppointmentsViewModel ()
		{
            // Starting with fetching on and the empty-list message hidden makes the view show a
            // loading state rather than an empty list before the first load ends.
            _hideEmptyListMessage = true;
            _isFetching = true;
        }

        public override void OnCreate ()
		{
			base.OnCreate ();

            incompleteAppointments.Clear();
            LoadAppointments ();

			// A save in any of these four view models only marks the list stale; the reload waits
			// for the next OnShow.
			ConnectPostSave (PostSaveReceiverAppointment, typeof (AppointmentViewModel));
			ConnectPostSave (PostSaveReceiverAppointment, typeof (AppointmentEditViewModel));
			ConnectPostSave (PostSaveReceiverAppointment, typeof (AppointmentInProgressViewModel));
			ConnectPostSave (PostSaveReceiverAppointment, typeof (SuggestionAcceptViewModel));

			// Kept in a field so OnClose can detach the same handler.
			App = Mvx.Resolve<IIxnovikApp>();
			App.OnResume += HandleAppResume;

            messenger = Mvx.Resolve<IMvxMessenger>();
            // Handlers run on the main thread, so their edits to the list happen there; the tokens
            // are needed for Unsubscribe in OnClose.
            tokenAppointment = messenger.SubscribeOnMainThread<AppointmentMessage>(HandleAppointmentSaved);
            tokenVisit = messenger.SubscribeOnMainThread<VisitMessage>(HandleVisitSaved);
            tokenScheduling = messenger.SubscribeOnMainThread<SchedulingMessage>(HandleSchedulingSaved);
        }

        public override void OnClose ()
		{
			DisconnectPostSave (PostSaveReceiverAppointment, typeof (AppointmentViewModel));
			DisconnectPostSave (PostSaveReceiverAppointment, typeof (AppointmentEditViewModel));
			DisconnectPostSave (PostSaveReceiverAppointment, typeof (AppointmentInProgressViewModel));
			DisconnectPostSave (PostSaveReceiverAppointment, typeof (SuggestionAcceptViewModel));

            stateUpdater.StopChecking();

            messenger.Unsubscribe<AppointmentMessage>(tokenAppointment);
            messenger.Unsubscribe<VisitMessage>(tokenVisit);
            messenger.Unsubscribe<SchedulingMessage>(tokenScheduling);

            App.OnResume -= HandleAppResume;
            incompleteAppointments.Clear();
            base.OnClose ();
		}

		public override void OnShow ()
		{
			base.OnShow ();

			// Several resumes or saves while hidden still cause a single reload.
			if (IsStale)
			{
				LoadAppointments ();
				IsStale = false;
			}
		}


		public List<AppointmentCellViewModel> Appointments
		{
			get { return _appointments; }
			set
			{
			    _appointments = value;
				RaisePropertyChanged(() => Appointments);
			}
		}

		public bool IsFetching
		{
			get { return _isFetching; }
			set
			{
				_isFetching = value;
				RaisePropertyChanged(() => IsFetching);
			}
		}

		public bool HideEmptyListMessage
        {
            get { return _hideEmptyListMessage; }
            set
			{
				_hideEmptyListMessage = value;
				RaisePropertyChanged(() => HideEmptyListMessage);
			}
		}

		private void HandleAppResume (object sender, EventArgs e)
		{
			IsStale = true;
		}

		/// <summary>
		/// The view model passed in is ignored; any save from a connected type counts.
		/// </summary>
		private void PostSaveReceiverAppointment (IMvxViewModel viewModel)
		{
			IsStale = true;
		}

        public void LoadAppointments()
        {
            // Returns at once; the query and the property-change notifications it raises run on a
            // thread-pool thread.
            Task.Run(() =>
            {
                try
                {
                    IsFetching = true;
                    HideEmptyListMessage = true;
                    var user = IxnovikInfo.GetUserExOnError();
                    // A user missing either id aborts the load, and the catch block then leaves an
                    // empty list with the empty-list message shown.
                    if (user.GlobalId == 0 || user.LocalId == 0)
                    {
                        throw new InvalidOperationException("User GlobalId and LocalId should be set");
                    }
                    using (var db = IxnovikDatabase.GetConnection())
                    {
                        // Rows are also filtered in memory on LocalPersonId, and each cell is
                        // hooked to RemovedItem so it can take itself out of the list.
                        Appointments = db.Query<AppointmentCellViewModel>(Appointment.AppointmentsListViewQuery, user.LocalId)
                            .Where(item => item.LocalPersonId == user.LocalId)
                            .Select(item =>
                            {
                                item.RemovedItem += AppointmentRemoved;
                                return item;
                            }).ToList();
                    }

                    stateUpdater.StartChecking(_appointments);
                    // True when at least one appointment was loaded, so a load of zero rows shows
                    // the empty-list message.
                    HideEmptyListMessage = _appointments.Count > 0;
                    IsFetching = false;
                }
                catch (Exception ex)
                {
                    Mvx.Error("AppointmentsViewModel.LoadAppointments : " + ex.ToString());
					IsFetching = false;
					HideEmptyListMessage = false;
					Appointments = new List<AppointmentCellViewModel>();
					throw;
				}
			});
        }

        /// <summary>
        /// Serves both the cells' RemovedItem event and HandleAppointmentSaved; it edits the list
        /// in place and, when the last cell goes, shows the empty-list message.
        /// </summary>
        private async void AppointmentRemoved(BaseCellViewModel cell)
        {
            Appointments.Remove(cell as AppointmentCellViewModel);
            if (Appointments.Count == 0)
            {
                HideEmptyListMessage = false;
                IsFetching = false;
            }
        }

        public ICommand NewAppointment
		{
			get
			{
				return new MvxCommand (() =>
				{
					// A local id of 0 makes the editor start a new appointment.
					ShowViewModel<AppointmentEditViewModel> (new
					                                               {
						                                               localAppointmentId = 0
					                                               });
				});
			}
		}

		public ICommand ShowAppointment
		{
			get
			{
				return new MvxCommand<AppointmentCellViewModel> (DoShowAppointment);
			}
		}

		public ICommand ShowGimmeBreak
		{
			get
			{
				return new MvxCommand (DoShowGimmeBreak);
			}
		}

		private void DoShowGimmeBreak ()
		{
			ShowViewModel<UserBreakInfoViewModel>();
		}

		private void DoShowAppointment (AppointmentCellViewModel item)
		{
		    // Appointments in progress or awaiting a rating open the visit form on the underlying
		    // model; every other status opens the detail view by local id.
		    if (item.Status == AppointmentStatus.InProgress || item.Status == AppointmentStatus.RatingPending)
		    {
		        CustomFormHelper.ShowVisitForm(item.Model);
		        return;                
		    }

            ShowViewModel<AppointmentViewModel>(new { LocalId = item.LocalId });
		}

        /// <summary>
        /// Reloads the visit with its children. It reuses a parked message for its appointment, or
        /// else builds one with the message's timestamp. It ignores appointments of other users or
        /// when the user's ids are unset. It then parks the message or forwards and unparks it,
        /// depending on whether a beginning scheduling exists.
        /// </summary>
        private void HandleVisitSaved(VisitMessage message)
        {
            var visit = message.Sender;
            visit = Db.GetWithChildren(visit);
            AppointmentMessage newMessage;
            if (incompleteAppointments.ContainsKey(visit.LocalAppointmentId))
            {
                newMessage = incompleteAppointments[visit.LocalAppointmentId];
            }
            else
            {
                newMessage = new AppointmentMessage(Db.GetWithChildren(visit.Appointment), message.Created);
            }
            var appointment = newMessage.Sender;
            var currentUser = GetUser;

            if (currentUser.LocalId == 0 || currentUser.GlobalId == 0 || appointment.GlobalPersonId != currentUser.GlobalId)
            {
                return;
            }
            if (appointment.BeginningScheduling == null)
            {
                // The first parked message for an id is kept; later ones are not stored.
                if (!incompleteAppointments.ContainsKey(appointment.LocalId))
                {
                    incompleteAppointments.Add(appointment.LocalId, newMessage);
                }
            }
            else
            {
                HandleAppointmentSaved(newMessage);
                incompleteAppointments.Remove(appointment.LocalId);
            }
        }

        /// <summary>
        /// Same lookup and user check as HandleVisitSaved, but the scheduling is always added to
        /// the appointment and forwarded, so its parked entry is removed.
        /// </summary>
        private void HandleSchedulingSaved(SchedulingMessage message)
        {
            var scheduling = message.Sender as Scheduling;
            scheduling = Db.GetWithChildren(scheduling);
            AppointmentMessage newMessage;
            if (incompleteAppointments.ContainsKey(scheduling.LocalAppointmentId))
            {
                newMessage = incompleteAppointments[scheduling.LocalAppointmentId];
            }
            else
            {
                newMessage = new AppointmentMessage(Db.GetWithChildren(scheduling.Appointment), message.Created);

            }
            var appointment = newMessage.Sender;
            var currentUser = GetUser;

            if (currentUser.LocalId == 0 || currentUser.GlobalId == 0 || appointment.GlobalPersonId != currentUser.GlobalId)
            {
                return;
            }
            appointment.Schedulings.Add(scheduling);
            HandleAppointmentSaved(newMessage);
            incompleteAppointments.Remove(appointment.LocalId);
        }

        /// <summary>
        /// After the user check and the parking step, the cell is added, replaced or removed by
        /// local id. The list is then sorted by StartTime and reassigned, and the state updater is
        /// restarted.
        /// </summary>
        private void HandleAppointmentSaved(AppointmentMessage message)
        {
            var appointment = message.Sender;
            var user = GetUser;
            if (user.LocalId == 0 || user.GlobalId == 0 || appointment.GlobalPersonId != user.GlobalId)
            {
                return;
            }
            // An appointment pushed by the back end comes without its schedulings; until one is
            // stored its message is parked like a visit's (HandleVisitSaved).
            if (appointment.Schedulings == null)
                Db.GetChild(appointment, "Schedulings");
            if (appointment.BeginningScheduling == null)
            {
                if (!incompleteAppointments.ContainsKey(appointment.LocalId))
                    incompleteAppointments.Add(appointment.LocalId, message);
                return;
            }
            // For example, an unseen appointment that is neither deleted, Done nor Canceled gets a
            // new cell; if it is Done it is not added at all.
            if (!Appointments.Exists(cell => cell.LocalId == appointment.LocalId))
            {
                if (!appointment.WasDeleted && appointment.Status != AppointmentStatus.Done && appointment.Status != AppointmentStatus.Canceled)
                {
                    Appointments.Add(new AppointmentCellViewModel(appointment));
                    HideEmptyListMessage = true;
                }
            }
            else
            {
                var i = Appointments.FindIndex(cell => cell.LocalId == appointment.LocalId);
                // A deleted, Done or Canceled appointment already in the list leaves through
                // AppointmentRemoved, which may show the empty-list message.
                if (appointment.WasDeleted || appointment.Status == AppointmentStatus.Done || appointment.Status == AppointmentStatus.Canceled)
                {
                    AppointmentRemoved(Appointments[i]);
                }
                else
                {
                    var cell = new AppointmentCellViewModel(appointment);
                    Appointments[i] = cell;
                }
            }
            // Reassigning through the setter raises a change for Appointments, so the view also
            // picks up the in-place edits above.
            Appointments = Appointments.OrderBy(cell => cell.StartTime).Evaluate();
            stateUpdater.StartChecking(_appointments);
            RaisePropertyChanged(() => IsFetching);
        }
	}
}
