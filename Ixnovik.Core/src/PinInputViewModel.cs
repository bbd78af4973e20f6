/*
 * Implements PIN entry for unlocking the app: each change to PinCode refreshes the digit and
 * bullet properties, and reaching four characters triggers a check against the stored "pincode"
 * setting. A match resumes the app or opens the main tab screen, depending on its paused and
 * first-load flags. A miss shows an error, clears the entry and counts the attempt, and from the
 * third counted miss onward offers PIN recovery through the login screen.
 */
using System;

using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore;
using System.Windows.Input;
using Cyroto.MvxPlugins.UI.Core;
using Ixnovik.Core.Shared;
using Ixnovik.Core.Background;

using Ixnovik.Core.DataModel;

namespace Ixnovik.Core
{
    public class PinInputViewModel : BaseViewModel
    {

        int wrongAttempts;

        public override void OnCreate()
        {
            base.OnCreate();
            // Going through the setter with an empty string also resets Message to the prompt and
            // raises change notifications for all digit fields.
            PinCode = "";
            Message = Localization.LocalizeText("type_your_pin");
        }

        public object UserFullname
        {
            get
            {
                var user = GetUser;

                // && binds tighter than ||, so the stored first and last name settings are used
                // when there is no user or when both of the user's names are empty.
                if (user == null || string.IsNullOrEmpty(user.FirstName) && string.IsNullOrEmpty(user.LastName)) {
                    return IxnovikInfo.GetSetting<string>("first_name") + " " + IxnovikInfo.GetSetting<string>("last_name");
                } else {
                    return user.FirstName + " " + user.LastName;
                }
            }
        }

        string _message;

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;

                RaisePropertyChanged(() => Message);
            }
        }

        string _pinCode;

        public string PinCode
        {
            get
            {
                return _pinCode;
            }
            set
            {
                _pinCode = value;
                RaisePropertiesChanged();

                // Only an exact length of four triggers validation; shorter input, such as after
                // deleting a digit, restores the prompt.
                if (_pinCode.Length == 4)
                {
                    ValidatePin();
                }
                else
                {
                    Message = Localization.LocalizeText("type_your_pin");
                }
            }
        }

        public string PinCodeBullets
        {
            get
            {
                // Masks the entry with one bullet per character, so "12" shows as two bullets.
                return new String('•', _pinCode.Length);
            }
        }

        public string FirstDigit
        {
            get
            {
                if (string.IsNullOrEmpty(_pinCode))
                {
                    return "";
                }

                return _pinCode[0].ToString();
            }
        }

        public string SecondDigit
        {
            get
            {
                if (_pinCode != null && _pinCode.Length > 1)
                {
                    return _pinCode[1].ToString();
                }

                return "";
            }
        }

        public string ThirdDigit
        {
            get
            {
                if (_pinCode != null && _pinCode.Length > 2)
                {
                    return _pinCode[2].ToString();
                }

                return "";
            }
        }

        public string FourthDigit
        {
            get
            {
                if (_pinCode != null && _pinCode.Length > 3)
                {
                    return _pinCode[3].ToString();
                }

                return "";
            }
        }

        public ICommand RecoverPin
        {
            get
            {
                return new MvxCommand(ShowLoginView);
            }
        }

        public bool ValidatePin()
        {
            if (IxnovikInfo.GetSetting<string>("pincode") == _pinCode)
            {
                var app = Mvx.Resolve<IIxnovikApp>();

                // When the app was paused, a correct PIN resumes it and navigates only on the
                // first load; otherwise no navigation is made from here.
                if (app.IsPaused)
                {
                    app.Resumed();

                    if (app.IsFirstLoad)
                    {
                        app.IsFirstLoad = false;
                        ShowViewModel<TabBarViewModel>();
                    }
                }
                else
                {
                    app.IsFirstLoad = false;
                    ShowViewModel<TabBarViewModel>();   
                }

                return true;
            }

            // CheckSpecialCodes counts the miss, except for "0000", which instead writes the MQTT
            // thread log to trace output.
            CheckSpecialCodes(_pinCode);

            Message = Localization.LocalizeText("pin_incorrect");
            // The field is cleared directly rather than through PinCode, because the setter's
            // short-input branch would replace the incorrect-PIN message with the prompt.
            _pinCode = string.Empty;
            RaisePropertiesChanged();

            // With three counted misses, e.g. 1111, 2222 and 3333 against a different stored PIN,
            // the recovery dialog appears, and again on each later miss since the counter is not
            // reset in this class.
            if (wrongAttempts >= 3)
            {
                ShowRecoverPinMessage();
            }

            return false;
        }


        /// <summary>
        /// Notifies every property derived from the PIN text, since one change affects all four
        /// digits and the bullets.
        /// </summary>
        void RaisePropertiesChanged()
        {
            RaisePropertyChanged(() => FirstDigit);
            RaisePropertyChanged(() => SecondDigit);
            RaisePropertyChanged(() => ThirdDigit);
            RaisePropertyChanged(() => FourthDigit);
            RaisePropertyChanged(() => PinCode);
            RaisePropertyChanged(() => PinCodeBullets);
        }

        //SPECIAL CODES GO HERE
        
        void CheckSpecialCodes(string code)
        {
            try
            {
                if (code == "0000")
                {
                    TraceMqttThread();
                }
                else
                {
                    wrongAttempts++;
                }
            }
            catch (Exception ex)
            {
                Mvx.Error("Error handling special code: " + ex.ToString());
            }
        }

        void TraceMqttThread()
        {
            var log = Mvx.GetSingleton<Ixnovik.Core.Background.IMqttService>().GetCurrentThreadLog();

            foreach (var m in log)
            {
                Mvx.Trace("[MqttServiceThreadLog] " + m);
            }
        }
        
        void ShowRecoverPinMessage()
        {
            var dialogBuilder = Mvx.Resolve<IAlertDialogBuilder>();
            AlertDialog alert = dialogBuilder.Create();

            alert.Message = Localization.LocalizeText("pin_recover_message");

            // Confirming opens the login screen in recovery mode; the neutral button only
            // dismisses the dialog.
            alert.PositiveButton = new AlertAction(Localization.LocalizeText("pin_recover_confirmation"), ShowLoginView);
            alert.NeutralButton = new AlertAction(Localization.LocalizeText("pin_recover_refuse"));

            dialogBuilder.Show(alert);
        }

        void ShowLoginView()
        {
            ShowViewModel<LoginViewModel>(new {RecoverPin = true}); 
        }
    }
}
