/*
 * Shows a Contact as a sync-aware list row whose title and text form are the contact's name.
 */
using System;
using System.Linq;
using Ixnovik.Core.DataModel;
using Cyroto.MvxPlugins.UI.Core;

namespace Ixnovik.Core
{
    public class ContactCellViewModel
        : SyncCellViewModel
    {
        public Contact Contact
        {
            get { return this.Model as Contact; }
            set { this.Model = value; }
        }

        public ContactCellViewModel()
            : base(new Contact())
        {
        }

        public ContactCellViewModel(Contact contact)
            : base(contact)
        {
        }

        
        /// <summary>
        /// Exposes the same model as Contact, typed as BaseModel; the setter casts, so assigning
        /// any BaseModel that is not a Contact throws InvalidCastException.
        /// </summary>
        public BaseModel Entity
        {
            get { return this.Contact; }
            set { this.Contact = (Contact)value; }
        }

        /// <summary>
        /// Read-only here; the name is changed through Title, which also notifies bindings.
        /// </summary>
        public string Name
        {
            get { return this.Contact.Name; }
        }

        #region Override Methods

        /// <summary>
        /// Gets the textual representation of this view model.
        /// </summary>
        /// <returns>System.String.</returns>
        public override string ToString()
        {
            return this.Contact.Name;
        }

        #endregion

        #region Overriden Properties from BaseCellViewModel

        public override string Title
        {
            get { return this.Contact.Name; }

            set
            {
                this.Contact.Name = value;
                this.RaisePropertyChanged(() => this.Title);
            }
        }

        #endregion
    }
}
