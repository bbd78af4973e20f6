/*
 * Shows a Company as a sync-aware list row titled by the company's brand name.
 */
using Ixnovik.Core.DataModel;
using Cyroto.MvxPlugins.UI.Core;

namespace Ixnovik.Core
{
    public class CompanyCellViewModel
        : SyncCellViewModel
	{
        #region properties
        
        public override string Title 
        { 
            get { return this.Model.BrandName; }
            // Title and BrandName both read and write BrandName, and both notify Title, so a view
            // bound to either one shows the change.
            set { this.Model.BrandName = value; RaisePropertyChanged(() => this.Title); }
        }

        public string BrandName
        {
            get { return this.Model.BrandName; }
            set { this.Model.BrandName = value; RaisePropertyChanged(() => this.Title); }
        }

        public Company Model
        {
            get { return base.Model as Company; }
            set { base.Model = value; }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the CompanyCellViewModel
        /// </summary>
        public CompanyCellViewModel()
        {
        }

        public CompanyCellViewModel(Company model)
            : base(model)
        {
        }

        /// <summary>
        /// The waiting flag and the state updater go unchanged to SyncCellViewModel.
        /// </summary>
        public CompanyCellViewModel(Company model, bool isAwaiting)
            : base(model, isAwaiting)
        {
        }

        public CompanyCellViewModel(Company model, SyncCellStateUpdater updater)
            : base(model, updater)
        {
        }

        #endregion
    }
}
