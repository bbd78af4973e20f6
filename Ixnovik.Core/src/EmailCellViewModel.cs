/*
 * Shows an Email as a row titled by its address, with a command that opens mail to that address.
 */
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.DataModel;
using Mirevo.MvxPlugins.Application;
using Cirrious.CrossCore;
using System.Windows.Input;

namespace Ixnovik.Core
{
    public class EmailCellViewModel
        : BaseCellViewModel
    {
        #region Overriden Properties

        public override string Title
        {
            get
            {
                return this.Model.EmailAddress;
            }
            set
            {
                this.Model.EmailAddress = value;
                this.RaisePropertyChanged(() => this.Title);
            }
        }

        #endregion

        public new Email Model
        {
            get { return base.Model as Email; }
            set { base.Model = value; }
        }

        public ICommand SendMail
        {
            get
            {
                // A fresh command is built on each read, and it sends to whatever address the
                // model holds when it runs.
                return new MvxCommand(() =>
                {
                    Mvx.Resolve<IApplication>().SendMail(this.Model.EmailAddress);
                });
            }
        }

        public EmailCellViewModel()
            : base(new Email())
        {
        }

        public EmailCellViewModel(Email model)
            : base(model)
        {
        }
    }
}
