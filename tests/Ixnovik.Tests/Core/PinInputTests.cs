using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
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
        class Alerts : IAlertDialogBuilder
        {
            public readonly List<AlertDialog> Shown = new List<AlertDialog>();
            public AlertDialog Create() => new AlertDialog();
            public void Show(AlertDialog alert) => Shown.Add(alert);
        }

        class Screens : IMvxViewDispatcher
        {
            public readonly List<MvxViewModelRequest> Shown = new List<MvxViewModelRequest>();
            public bool ShowViewModel(MvxViewModelRequest request) { Shown.Add(request); return true; }
            public bool ChangePresentation(MvxPresentationHint hint) => true;
            public bool RequestMainThreadAction(Action action) { action(); return true; }
        }

        readonly Alerts alerts = new Alerts();
        readonly Screens screens = new Screens();

        public PinInputTests(Database database)
        {
            CoreHost.Start();
            Mvx.RegisterSingleton<IAlertDialogBuilder>(alerts);
            Mvx.RegisterSingleton<IMvxViewDispatcher>(screens);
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
            Assert.Empty(alerts.Shown);
            pin.PinCode = "3333";
            var recovery = Assert.Single(alerts.Shown);
            Assert.Equal(Localization.LocalizeText("pin_recover_message"), recovery.Message);
            recovery.PositiveButton.Action();
            var login = Assert.Single(screens.Shown);
            Assert.Equal((typeof(LoginViewModel), "True"), (login.ViewModelType, login.ParameterValues["RecoverPin"]));

            pin.PinCode = "1234";
            Assert.Equal(typeof(TabBarViewModel), screens.Shown.Last().ViewModelType);
            Assert.Single(alerts.Shown);
        }
    }
}
