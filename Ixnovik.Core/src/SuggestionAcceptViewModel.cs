/*
 * Lets the user turn a stored suggestion into an appointment at a chosen start time. Init loads
 * the suggestion and proposes a start one hour from now. StartDateTime keeps the displayed
 * StartTime text in step, and the time picker changes only the time of day. Accepting builds a
 * localized title from the company brand, accepts the suggestion, publishes sync, closes the
 * screen and raises PostSave, which SuggestionsViewModel listens for.
 */
using System;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Cyroto.MvxPlugins.UI.Core;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Plugins.Messenger.Subscriptions;
using System.Runtime.CompilerServices;

namespace Ixnovik.Core
{
    public class SuggestionAcceptViewModel : BaseViewModel, Ixnovik.Core.Signals.IPostSaveSignal
    {
        Suggestion suggestion;
        DateTime _startDateTime;
        string _startTime;
        /// <summary>
        /// Set after the first accept so later runs of the command do nothing.
        /// </summary>
        bool suggestionAccepted = false;
        MvxCommand _acceptCommand;

        public event Action<IMvxViewModel> PostSave;

        /// <summary>
        /// Reads the suggestion with its children, proposes a start one hour ahead (at 14:20 that
        /// is 15:20) and resets the accepted flag.
        /// </summary>
        public virtual void Init(int LocalId)
        {
            suggestion = Ixnovik.Core.DataModel.Db.GetWithChildren<Suggestion>(LocalId);
            StartDateTime = DateTime.Now + TimeSpan.FromHours(1);
            suggestionAccepted = false;
        }

        public SuggestionAcceptViewModel()
        {
        }

        /// <summary>
        /// Takes the suggestion directly instead of reading it by id; the accepted flag keeps its
        /// initial false value.
        /// </summary>
        public SuggestionAcceptViewModel(Suggestion suggestion)
        {
            this.suggestion = suggestion;
            StartDateTime = DateTime.Now + TimeSpan.FromHours(1);
        }

        public DateTime StartDateTime
        {
            get { return _startDateTime; }
            // Every set also rewrites StartTime as 24-hour "HH:mm" text, so the two bound values
            // stay in step.
            set
            {
                _startDateTime = value;
                RaisePropertyChanged(() => StartDateTime);
                StartTime = value.ToString("HH:mm");
            }
        }

        public string StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                RaisePropertyChanged(() => StartTime);
            }
        }

        public System.Windows.Input.ICommand ShowTimePicker
        {
            get
            {
                // A new command per read; the picker starts at the current start time, cannot go
                // below the present time of day, and the chosen time is placed on today's date.
                return new MvxCommand(() =>
                {
                    Cyroto.MvxPlugins.UI.Core.ITimePickerBuilder pickerBuilder = Mvx.Resolve<Cyroto.MvxPlugins.UI.Core.ITimePickerBuilder>();
                    Cyroto.MvxPlugins.UI.Core.TimePicker picker = pickerBuilder.Create();
                    picker.Time = StartDateTime.TimeOfDay;
                    picker.MinTime = DateTime.Now.TimeOfDay;
                    picker.OnTimeSelected = (TimeSpan timeSpan) =>
                    {
                        StartDateTime = DateTime.Now.Date + timeSpan;
                    };

                    pickerBuilder.Show(picker);

                });
            }
        }

        public System.Windows.Input.ICommand AcceptSuggestion
        {
            get
            {
                _acceptCommand = _acceptCommand ?? new MvxCommand(DoAcceptSuggestion);
                return _acceptCommand;
            }
        }

        void DoAcceptSuggestion()
        {
            //corrigindo bug: Quando carrega mais rapido que o necessario o botao pode ser clickado varias vezes
            if (!suggestionAccepted)
            {
                // The localized visit_company template gets the company brand name as {0}.
                string title = String.Format(Localization.LocalizeText("visit_company"), suggestion.Company.BrandName);
                Suggestion.AcceptSuggestion(suggestion, title, StartDateTime);

                SyncService.PublishNow();


                Close(this);
                if (PostSave != null)
                    PostSave(this);
                suggestionAccepted = true;
            }
           
        }



    }
}
