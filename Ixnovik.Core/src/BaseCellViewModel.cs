/*
 * Provides the shared base for list-row view models: a row carries an untyped model with title and
 * detail text, and exposes removal through a command built from an assignable action, while
 * RemovedItem starts as a no-op callback.
 */
using System;
using Cirrious.MvvmCross.Localization;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;

namespace Ixnovik.Core
{
    /// <summary>
    /// Base for list rows. The model is kept untyped and the text comes from the shared
    /// "Ixnovik"/"strings" resource.
    /// </summary>
    public class BaseCellViewModel : MvxNotifyPropertyChanged
    {
        public IMvxLanguageBinder TextSource
        {
            get
            {
                return new MvxLanguageBinder("Ixnovik", "strings");
            }
        }

        /// <summary>
        /// Rows are not removable unless a subclass overrides this to return true.
        /// </summary>
        public virtual bool CanRemove
        {
            get{return false;}
        }

        public Action DoRemoveItem { get; set; }

        /// <summary>
        /// A new command is built on each read and wraps whatever DoRemoveItem holds at that
        /// moment, so an action assigned later still takes effect on the next binding read.
        /// </summary>
        public ICommand RemoveItem 
        {
            get
            {
                return new MvxCommand(DoRemoveItem);
            }
        }

        public Action<BaseCellViewModel> RemovedItem { get; set; }

        public object Model {
            get;
            set;
        }

        public virtual string Title {
            get;
            set;
        }

        public virtual string Detail {
            get;
            set;
        }

        public virtual bool HasDetail {
            get {
                return !string.IsNullOrEmpty (Detail);
            }
        }

        public override string ToString()
        {
            return Title;
        }

        public BaseCellViewModel (object model) : this()
        {
            Model = model;
        }

        public BaseCellViewModel ()
        {
            // Starting with an empty callback lets callers invoke RemovedItem without a null
            // check; the model constructor chains here so it gets this default too.
            RemovedItem = (cell) => {};
        }
    }
}
