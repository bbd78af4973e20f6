/*
 * Displays the current user's PIN after a recovery login, then, from its Ok command, either opens
 * the main tab screen on the app's first load or closes itself.
 */
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using Ixnovik.Core.DataModel;
using Cirrious.CrossCore;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core
{
    public class ShowPinViewModel : BaseViewModel, IModalViewModel
    {
        public ShowPinViewModel()
        {
        }

        public bool RecoverPin {get; private set;}

        public virtual void Init(bool RecoverPin)
        {
            this.RecoverPin = RecoverPin;
        }

        protected override void InitFromBundle(IMvxBundle parameters)
        {
            // The user is loaded from stored data during bundle initialization; the bundle
            // parameters themselves are not read here.
            User = GetUser;
        }

        public User User { get; set; }

        public string PinCode
        {
            get
            {
                return User.PinCode;
            }

            set
            {
                User.PinCode = value;

                RaisePropertyChanged(() => PinCode);
            }
        }

        public ICommand Ok
        {
            get
            {
                return new MvxCommand (() => {
                    var app = Mvx.Resolve<IIxnovikApp>();
                    
                    // Clearing IsFirstLoad after navigating sends later confirmations down the
                    // closing path.
                    if (app.IsFirstLoad)
                    {
                        ShowViewModel<TabBarViewModel>();
                        app.IsFirstLoad = false;
                    }
                    else
                    {
                        Close (this);
                    } 
                });
            }
        }
    }
}
