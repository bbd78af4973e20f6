/*
 * Drives the PIN entry view model with the stored PIN set to 1234. Each wrong PIN clears the field
 * and shows the pin_incorrect message. The third wrong entry shows a recovery alert whose positive
 * button asks for LoginViewModel with RecoverPin "True", and the right PIN then requests
 * TabBarViewModel.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Cyroto.MvxPlugins.UI.Core;
using Ixnovik.Core;
using Ixnovik.Core.Shared;
using Ixnovik.Tests.DataModel;
using Xunit;

namespace Ixnovik.Tests.Core
{
    [Collection("Database")]
    public class PinInputTests
    {
        readonly Screen screen;

        public PinInputTests(Database database)
        {
            screen = Screen.Start();
            // An App instance is registered as IIxnovikApp alongside the screen doubles that
            // Screen.Start registers.
            Mvx.RegisterSingleton<IIxnovikApp>(new App());
        }

        [Fact]
        public void A_wrong_PIN_says_so_the_third_offers_recovery_through_the_login_and_the_right_one_opens_the_tabs()
        {
            IxnovikInfo.SetSetting("pincode", "1234");
            var pin = new PinInputViewModel();
            pin.OnCreate();

            pin.PinCode = "1111";
            Assert.Equal((Localization.LocalizeText("pin_incorrect"), ""), (pin.Message, pin.PinCode));
            pin.PinCode = "2222";
            // After the second wrong entry nothing has been shown yet; the recovery dialog only
            // comes with the third.
            Assert.Empty(screen.Rest);
            pin.PinCode = "3333";
            var recovery = screen.Next<AlertDialog>();
            Assert.Equal(Localization.LocalizeText("pin_recover_message"), recovery.Message);
            recovery.PositiveButton.Action();
            var login = screen.Next<MvxViewModelRequest>();
            Assert.Equal((typeof(LoginViewModel), "True"), (login.ViewModelType, login.ParameterValues["RecoverPin"]));

            pin.PinCode = "1234";
            Assert.Equal(typeof(TabBarViewModel), screen.Next<MvxViewModelRequest>().ViewModelType);
            Assert.Empty(screen.Rest);
        }
    }
}
