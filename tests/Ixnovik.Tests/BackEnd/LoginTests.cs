/*
 * Drives the login view model against the stub back end with the real Net plugin, and reads what
 * the UI would show through Screen. A wrong password must bring up the invalid-login alert and
 * leave IsAuthenticating false. The right password must navigate to LoadDataViewModel, store the
 * account, user, user name, API key, a pincode of 1234 and a positive mobile id, and save the user
 * row, with nothing else left on the screen.
 */
using System;
using System.Reflection;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Cyroto.MvxPlugins.Net.Core;
using Cyroto.MvxPlugins.UI.Core;
using Ixnovik.Core;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Tests.Core;
using Ixnovik.Tests.DataModel;
using Ixnovik.Tests.Plugins;
using Mirevo.MvxPlugins.Application;
using Xunit;

namespace Ixnovik.Tests.BackEnd
{
    /// <summary>
    /// Ixnovik.Core's login screen on the app's Net plugin, against the back end at api.example.
    /// </summary>
    [Collection("Database")]
    public class LoginTests
    {
        /// <summary>The phone as far as device registration reads it.</summary>
        public class Phone : DispatchProxy
        {
            /// <summary>
            /// Answers only the three getters that device registration reads, giving a fresh GUID
            /// as the serial on each call; any other member throws NotSupportedException, so an
            /// unexpected read shows up as a failure.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
            {
                "get_SerialNumber" => Guid.NewGuid().ToString(),
                "get_Platform" => "Android",
                "get_OsVersion" => "9",
                _ => throw new NotSupportedException(method.Name)
            };
        }

        /// <summary>
        /// Next&lt;T&gt; takes the next alert or navigation request, and Rest must be empty at the
        /// end.
        /// </summary>
        readonly Screen screen;

        public LoginTests(Database database)
        {
            BackEnd.EnsureRunning();
            screen = Screen.Start();
            PluginTests.Load<Cyroto.MvxPlugins.Net.PluginLoader, IHttpWebRequest>();
            Mvx.RegisterSingleton<IDevice>(DispatchProxy.Create<IDevice, Phone>());
        }

        [Fact]
        public void A_wrong_password_shows_the_invalid_login_message_and_the_right_one_stores_the_user_account_and_API_key()
        {
            // The e-mail is given in mixed case; the stored user's e-mail checked below is all
            // lower case.
            var login = new LoginViewModel { Email = "Ana@Demo.example", Password = "wrong" };
            login.Login.Execute(null);
            Assert.Equal(Localization.LocalizeText("login_invalid"), screen.Next<AlertDialog>().Message);
            Assert.False(login.IsAuthenticating);

            login.Password = "ana-secret-1";
            login.Login.Execute(null);
            // A successful login moves on to LoadDataViewModel instead of showing an alert.
            Assert.Equal(typeof(LoadDataViewModel), screen.Next<MvxViewModelRequest>().ViewModelType);
            Assert.Equal((BackEnd.AccountId.ToString(), BackEnd.UserId.ToString(), BackEnd.UserName, BackEnd.ApiKey, "1234"),
                (IxnovikInfo.GetSetting<string>("account_id"), IxnovikInfo.GetSetting<string>("user_id"), IxnovikInfo.GetSetting<string>("username"),
                 IxnovikInfo.GetSetting<string>("apikey"), IxnovikInfo.GetSetting<string>("pincode")));
            // The mobile id comes from device registration, and the back end chooses it, so only
            // its being positive is checked.
            Assert.True(int.Parse(IxnovikInfo.GetSetting<string>("mobile_id")) > 0);
            var user = Db.GetByGlobalId<User>(BackEnd.UserId);
            Assert.Equal(("ana@demo.example", "Ana Costa", BackEnd.AccountId), (user.Email, user.FullName, user.GlobalAccountId));
            // No alert or navigation request may follow the ones taken above.
            Assert.Empty(screen.Rest);
        }
    }
}
