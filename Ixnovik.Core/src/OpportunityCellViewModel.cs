/*
 * Shows an Opportunity as a list row titled by its name, with its proposal count as detail.
 */
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core
{
    public class OpportunityCellViewModel : SyncCellViewModel
    {
        public Opportunity Model
        {
            get { return base.Model as Opportunity; }
            set { base.Model = value; }
        }

        public override string Title 
        {
            get { return this.Model.Name; }
            set { this.Model.Name = value; RaisePropertyChanged(() => this.Title); }
        }

        public string Details 
        {
            // Counts proposals on each read; a count of 3 gives "3 " followed by the localized
            // word for proposals.
            get { return this.Model.GetProposalsCount().ToString() + " " + Localization.LocalizeText("proposals"); }
        }

        public OpportunityCellViewModel()
        {
        }

        public OpportunityCellViewModel(Opportunity model)
            : base(model)
        {
        }
    }
}
