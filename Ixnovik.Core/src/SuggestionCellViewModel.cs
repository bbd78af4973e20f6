/*
 * Cell view model for a Suggestion that always reports itself as removable. Refusing reloads the
 * suggestion with its children, marks it refused, publishes at once and then tells listeners
 * through RemovedItem.
 */
using Ixnovik.Core.DataModel;

namespace Ixnovik.Core
{
    public class SuggestionCellViewModel : BaseCellViewModel
    {
        public Suggestion Suggestion
        {
            get { return Model as Suggestion; }
            set { Model = value; }
        }

        private int _localId;
        private string _companyName;

        public SuggestionCellViewModel() : base(new Suggestion())
        {
            DoRemoveItem = DoRefuseSuggestion;
        }

        public SuggestionCellViewModel(Suggestion suggestion) : base(suggestion)
        {

        }

        public override bool CanRemove
        {
            get { return true; }
        }

        public int LocalId
        {
            get
            {
                return Suggestion.LocalId;
            }
            set
            {
                Suggestion.LocalId = value;
                RaisePropertyChanged(() => LocalId);
            }
        }

        /// <summary>
        /// Held only in this view model; it is never written to the Suggestion.
        /// </summary>
        public string CompanyName
        {
            get
            {
                return _companyName;
            }
            set
            {
                _companyName = value;
                RaisePropertyChanged(() => CompanyName);
            }
        }

        public void DoRefuseSuggestion()
        {
            // Reloads with children first, so the refusal works on the stored row rather than on
            // the cell's copy.
            Suggestion = Db.GetWithChildren<Suggestion>(Suggestion);
            Suggestion.RefuseSuggestion(Suggestion);
            SyncService.PublishNow();
            // Runs after publishing, so listeners drop the cell only once the refusal is queued to
            // go out.
            RemovedItem.Invoke(this);
        }

    }
}
