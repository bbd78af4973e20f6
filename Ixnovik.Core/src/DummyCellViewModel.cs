using System;
using Ixnovik.Core.DataModel;
using Cyroto.MvxPlugins.UI.Core;

namespace Ixnovik.Core
{
    /// <summary>
    /// Dummy CellViewModel is a simple CellViewModel without any kind import
    /// of form validation, decided to create a new class because of the form
    /// type especification (this CellViewModel resides on the 
    /// FormTableViewFactory include)
    /// </summary>
	public class DummyCellViewModel
        : BaseCellViewModel
	{
        #region Properties
        /// <summary>
        /// "new" hides the base Model with the DummyModel type. A non-DummyModel model reads as
        /// null here.
        /// </summary>
        public new DummyModel Model { get { return base.Model as DummyModel; } set { base.Model = value; } }
        
        public string ContentValue
        {
            get
            {
                return this.Model.ContentValue;
            }
            set
            {
                this.Model.ContentValue = value;
                // Only ContentValue raises a change notification. A change to Label is not pushed
                // to the view.
                this.RaisePropertyChanged(() => this.ContentValue);
            }
        }

        public string Label
        {
            get { return this.Model.Label; }
            set { this.Model.Label = value; }
        }

        /// <summary>
        /// Gets or sets the Action
        /// </summary>
        public Action Action { get; set; }
        
        /// <summary>
        /// Gets or sets the ShowDetailIcon
        /// </summary>
        public bool ShowDetailIcon { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the DummyCellViewModel
        /// </summary>
        public DummyCellViewModel()
            : base(new DummyModel())
        { }

        public DummyCellViewModel(DummyModel model)
            : base(model) { }

        #endregion
	}
}
