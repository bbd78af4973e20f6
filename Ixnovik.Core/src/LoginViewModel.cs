/*
 * Drives the login screen: Email and Password are bound into a lazily created User, validated, and
 * posted to the login endpoint on a background task. On a normal login the server's JSON reply
 * replaces the user, creates the local database, saves the user and stores account settings and
 * the device id before moving to data loading. When the screen is opened to recover a PIN, the
 * same authentication only leads to ShowPinViewModel. Failures close the progress overlay and show
 * a localized alert.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore;

using Newtonsoft.Json.Linq;

using Cyroto.MvxPlugins.Net.Core;
using Cyroto.MvxPlugins.UI.Core;

using Ixnovik.Core.Background.Communication.RemoteModels;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Core.Validations;

namespace Ixnovik.Core
{
    public class LoginViewModel : BaseViewModel, IFormValidate, IModalViewModel
    {
        FormValidation validation;
        public bool RecoverPin { get; private set; }

        /// <summary>
        /// Switches the heading between the PIN-recovery title and the welcome message depending on
        /// how the screen was opened.
        /// </summary>
        public string Title
        {
            get
            {
                if (RecoverPin)
                {
                    return Localization.LocalizeText("pin_recover_title");
                }

                return Localization.LocalizeText("welcome_message");
            }
        }

        public bool IsLoginBlocked { get; set; }

        public event Action OnLoginBlock;

        public LoginViewModel()
        {
            SetupValidation();
        }

        /// <summary>
        /// MvvmCross matches navigation parameters to Init by name, so a caller passing new {
        /// RecoverPin = true } arrives here.
        /// </summary>
        public virtual void Init(bool RecoverPin)
        {
            this.RecoverPin = RecoverPin;
        }

        void SetupValidation()
        {
            // The rules read Email and Password through lambdas, so Validate checks the values
            // current at each login attempt.
            validation = new FormValidation(this);

            validation.AddValidation(new EmailValidation(() => Email));
            validation.AddValidation(new StringValidation(() => Password));
        }

        protected void ShowAlert(string message)
        {
            var dialogBuilder = Mvx.Resolve<IAlertDialogBuilder>();
            var alert = dialogBuilder.Create();

            alert.Message = message;
            alert.NeutralButton = new AlertAction("Ok", () => { });
            
            dialogBuilder.Show(alert);
        }

        public Dictionary<string, ValidationItem> Errors { get; set; }

        bool _isAuthenticating;

        public bool IsAuthenticating
        {
            get
            {
                return _isAuthenticating;
            }
            set
            {
                _isAuthenticating = value;
                RaisePropertyChanged(() => IsAuthenticating);
            }
        }

        User _user;

        public User User
        {
            get 
            {
				// Created on first read so the Email and Password setters always have an object to
				// write into.
				_user = _user ?? new User ();
                return _user;
            }
            set
            {
                _user = value;
            }
        }

        public string Email
        {
            get
            {
                return User.Email; 
            }
            set
            {
                User.Email = value.ToLower();

                RaisePropertyChanged(() => Email);
            }
        }

        public string Password
        {
            get
            {
                return User.Password;
            }
            set
            {
                User.Password = value;

                RaisePropertyChanged(() => Password);
            }
        }

        MvxCommand _loginCommand;

        public ICommand Login
        {
            get
            {
                _loginCommand = _loginCommand ?? new MvxCommand(DoLogin);
                return _loginCommand;
            }
        }

        void DoLogin()
        {
            // A blocked login raises OnLoginBlock when it has subscribers, and skips validation
            // and the request entirely.
            if (IsLoginBlocked)
            {
                if (OnLoginBlock != null)
                    OnLoginBlock();
                return;
            }

            var valid = validation.Validate();

            if (!valid)
            {
                return;
            }

            IsAuthenticating = true;

            // Network and database work runs off the calling thread; IsAuthenticating was set
            // beforehand so bound views can show the busy state at once.
            Task.Run(() =>
            {
                var dialogBuilder = Mvx.Resolve<IOverlayMessageBuilder>();
                var message = dialogBuilder.Create();

                message.Message = Localization.LocalizeText("sending_credentials");
                dialogBuilder.Show(message);

                try
                {
                    var result = AuthenticateOnServer();

                    message.UpdateMessage(Localization.LocalizeText("login_authorized"));

                    if (!RecoverPin)
                    {
                        // The database is created before Save writes the user into it.
                        IxnovikInfo.CreateDatabase();

                        // ParseUserInfo replaces _user with the server's copy, so it must run
                        // before Save, which persists _user.
                        var data = ParseUserInfo(result);
                        Save();
                        StoreSettings(data);
                        SaveDeviceId(data);

                        IxnovikInfo.IdentifyInsights(_user);

                		SegmentHelper.TrackEvent ("Login");

                        IsAuthenticating = false;

                        ShowViewModel<LoadDataViewModel>();
                    }
                    else
                    {
                        // In recovery mode nothing is written locally; the user goes to the PIN
                        // display screen with RecoverPin set.
                        ShowViewModel<ShowPinViewModel>(new { RecoverPin = true });   
                    }
                    message.Close();
                }
                catch (WebException exception)
                {
                    message.Close();

                    var response = (HttpWebResponse) exception.Response;

                    Mvx.Trace("Error on login: " + exception.ToString());
                    IsAuthenticating = false;

                    // A reply of 401 or 417 means the server rejected the credentials; any other
                    // WebException, including one with no response object, gets the generic login
                    // error.
                    if (response != null && ( response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.ExpectationFailed ) )
                    {
                        ShowAlert(Localization.LocalizeText("login_invalid"));
                    }
                    else
                    {
                        ShowAlert(Localization.LocalizeText("login_error"));
                    }

                    return;
                }
                catch (Exception exception)
                {
                    // Any other failure, for example a reply that cannot be parsed or a storage
                    // error in the steps above, closes the overlay and shows the connection error.
                    message.Close();

                    IsAuthenticating = false;
                    ShowAlert(Localization.LocalizeText("login_connection_error"));

                    Mvx.Trace("Error on login: " + exception.ToString());

                    return;
                }
            });
        }

        /// <summary>
        /// Posts the email, password and device registration fields as request data over HTTP/1.1
        /// with a 10-second timeout, asking for JSON, and returns the response body; any exception
        /// thrown here is sorted into alerts by DoLogin's catches.
        /// </summary>
        string AuthenticateOnServer()
        {
            var request = Mvx.Resolve<IHttpWebRequest>();

            request.ProtocolVersion = HttpProtocolVersion.Http11;
            request.RequestTimeout = TimeSpan.FromSeconds(10);

            var data = new Dictionary<string, string>();
            data.Add("email", _user.Email);
            data.Add("password", _user.Password);

            DeviceInfoService.AddDeviceRegistrationParameters (data);

            request.Method = "POST";
            request.Accept = "application/json";

            request.SetAddress("https://api.example/mobile/login/");
            request.SetRequestData(data);

            return request.GetStringResponse();
        }

        /// <summary>
        /// Parses the reply once, deserializes it into a User through the remote model registered
        /// for that type, and returns the raw JObject so StoreSettings and SaveDeviceId read the
        /// same reply.
        /// </summary>
        JObject ParseUserInfo(string result)
        {
            var userModel = RemoteModelSet.Instance.Get<User>();
            var data = JObject.Parse(result);
            _user = userModel.Deserialize(data) as User;

            return data;
        }


        void Save()
        {
            Db.Save(_user);
        }

        /// <summary>
        /// Expects the user key as "pk" at the top level and the other values under "fields"; the
        /// version setting is reset to empty and first_sync is set to true.
        /// </summary>
        void StoreSettings(JObject data)
        {
            IxnovikInfo.SetSetting("pincode", data["fields"].Value<string>("pin_code"));
            IxnovikInfo.SetSetting("account_id", data["fields"].Value<string>("account_id"));
            IxnovikInfo.SetSetting("apikey", data["fields"].Value<string>("key"));
            IxnovikInfo.SetSetting("email", data["fields"].Value<string>("email"));
			IxnovikInfo.SetSetting("user_id", data.Value<string>("pk"));
            IxnovikInfo.SetSetting("first_name", data["fields"].Value<string>("first_name"));
            IxnovikInfo.SetSetting("last_name", data["fields"].Value<string>("last_name"));
            IxnovikInfo.SetSetting("username", data["fields"].Value<string>("username"));
            IxnovikInfo.SetSetting("version", "");

            IxnovikInfo.SetSetting("first_sync", true);
        }

        void SaveDeviceId(JObject data)
        {
            var deviceId = data["fields"].Value<string>("device_id");

            Mvx.Trace("MqttReceive.SaveDeviceId: device registered - " + deviceId);

            // The server's device_id is stored under the setting name "mobile_id".
            IxnovikInfo.SetSetting("mobile_id", deviceId);
        }

        public ICommand Register
        {
            get
            {
                return new MvxCommand(DoRegister);
            }
        }

        /// <summary>
        /// Opens the registration page outside the app through the application service instead of
        /// navigating to a view model.
        /// </summary>
        void DoRegister()
        {
            var registerPage = "https://api.example/mobile/registration/";

            Mvx.Resolve<Mirevo.MvxPlugins.Application.IApplication>().OpenWebSite (registerPage);
        }
    }
}
