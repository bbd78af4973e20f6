/*
 * Shows today's suggestions for the current user as a list of cell view models. LoadSuggestions
 * queries them on a background task, hooks each cell's RemovedItem event and replaces the list.
 * IsFetching and HideEmptyListMessage drive the loading and empty-list states. The list reloads
 * whenever SuggestionViewModel or SuggestionAcceptViewModel raises its post-save signal, from
 * OnCreate until OnClose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Core.Signals;
using Cirrious.CrossCore;
using System.Runtime.CompilerServices;

namespace Ixnovik.Core
{
    public class SuggestionsViewModel : BaseViewModel
    {
		bool _isFetching;
		bool _hideEmptyListMessage;

        List<SuggestionCellViewModel> _suggestions = new List <SuggestionCellViewModel>();

        public SuggestionsViewModel()
        {
			// Starts in the loading state with the empty-list message hidden, before the first
			// query has finished.
			_hideEmptyListMessage = true;
            _isFetching = true;

        }

        public override void OnCreate ()
        {
            base.OnCreate ();
            LoadSuggestions();
            // Both screens that can change a suggestion trigger the same reload.
            ConnectPostSave(PostSaveReceiverSuggestion, typeof(SuggestionViewModel));
            ConnectPostSave(PostSaveReceiverSuggestion, typeof(SuggestionAcceptViewModel));
        }

        public override void OnClose()
        {
            DisconnectPostSave(PostSaveReceiverSuggestion, typeof(SuggestionViewModel));
            DisconnectPostSave(PostSaveReceiverSuggestion, typeof(SuggestionAcceptViewModel));
            base.OnClose();
        }

        public List<SuggestionCellViewModel> Suggestions
        {
            get { return _suggestions; }
            set
            {
                _suggestions = value;
                RaisePropertyChanged(() => Suggestions);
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


		/// <summary>
		/// True while a load runs or when suggestions exist; false lets the view show
		/// EmptySuggestionsMessage.
		/// </summary>
		public bool HideEmptyListMessage
		{
			get { return _hideEmptyListMessage; }
			set
			{
				_hideEmptyListMessage = value;
				RaisePropertyChanged(() => HideEmptyListMessage);
			}
		}

		public string EmptySuggestionsMessage
		{
            // Picks a separate text when AccountWorkingDay has no entry for today.
            get { return IsWorkingDay ? Localization.LocalizeText("empty_list_suggestions") : Localization.LocalizeText("empty_list_suggestions_not_working_day");}
		}

        public bool IsWorkingDay
        {
            get { return AccountWorkingDay.GetForToday() != null; }
        }

        /// <summary>
        /// Runs LoadSuggestions on another task; LoadSuggestions itself starts a task and returns
        /// at once.
        /// </summary>
        async void PostSaveReceiverSuggestion(IMvxViewModel viewModel)
        {
            await Task.Factory.StartNew(new Action(()=> {
                LoadSuggestions();
            }));
        }

        /// <summary>
        /// Removes the cell from the current list in place; once the last one is gone, the empty
        /// message is shown and loading is cleared.
        /// </summary>
        async void SuggestionRemoved(BaseCellViewModel cell)
        {
            Suggestions.Remove((cell as SuggestionCellViewModel));
            if (Suggestions.Count == 0)
            {
                HideEmptyListMessage = false;
                IsFetching = false;
            }
        }

		/// <summary>
		/// Returns immediately while the work runs on a thread-pool task. The query takes the
		/// user's LocalId and today's date at midnight, and the connection is disposed when the
		/// block ends.
		/// </summary>
		public void LoadSuggestions()
        {
            Task.Run(() =>
                     {
                         using (var db = IxnovikDatabase.GetConnection()) {
                             this.IsFetching = true;
                             this.HideEmptyListMessage = true;
                             this.Suggestions = db.Query<SuggestionCellViewModel>(Suggestion.ListViewQuery, GetUser.LocalId, DateTime.Now.Date).Select(suggestion => {
                                 suggestion.RemovedItem += SuggestionRemoved;
                                 return suggestion;
                             }).ToList();

                             // The message stays hidden only when at least one row came back; zero
                             // rows make it visible.
                             this.HideEmptyListMessage = _suggestions.Count > 0;
                             this.IsFetching = false;
                         }
                     });


        }

        public System.Windows.Input.ICommand ShowSuggestion
        {
            get
            {
                // Navigates to the suggestion using the tapped cell's LocalId.
                return new MvxCommand<SuggestionCellViewModel>((SuggestionCellViewModel item) => ShowViewModel<SuggestionViewModel>(new { LocalId = item.LocalId }));
            }
        }
    }
}
