/*
 * Shows a native Android alert dialog built from a cross-platform AlertDialog description on the
 * activity currently on top. Show picks one of three content modes: a checkbox layout, a single
 * text field, or a plain message. A button helper then wires the neutral, positive and negative
 * buttons to the description's actions. In text mode every button first copies the field's text
 * back into the description, so actions see the edited value. All views and buttons are configured
 * inside RunOnUiThread, and the finished dialog is shown as non-cancelable.
 */
using Android.App;
using Android.Content;
using Android.Text;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.Droid.Views;
using Java.Lang;
using Cyroto.MvxPlugins.UI.Core;
using AlertDialog = Cyroto.MvxPlugins.UI.Core.AlertDialog;

namespace Cyroto.MvxPlugins.UI.Droid
{
    public class AlertDialogBuilder : Java.Lang.Object, IAlertDialogBuilder
    {
        public AlertDialog Create()
        {
            return new AlertDialog();
        }

        public void Show(AlertDialog alertDialog)
        {
            // Dialogs attach to whichever activity is on top; when there is none, the request is
            // dropped and no button action will ever run.
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

            if (activity == null)
                return;

            // Only the builder is created here; its content and buttons are configured on the UI
            // thread below.
            var alertDialogBuilder = new Android.App.AlertDialog.Builder(activity);
            alertDialogBuilder.SetTitle(alertDialog.Title);

            activity.RunOnUiThread(() => {
                // The modes are checked in order and exclude each other: a checkbox wins over a
                // text input, so a description with both shows only the checkbox.
                if (alertDialog.CheckBox != null)
                {
                    // The checkbox layout has its own message TextView, so SetMessage is not used
                    // here; the checkbox state reaches the caller only through CheckedChanged, not
                    // through the buttons.
                    this.SetupCheckBoxComponent(alertDialog, activity, alertDialogBuilder);
                    this.CreateDefaultButtons(alertDialog, alertDialogBuilder);
                }
                else if (alertDialog.TextInput != null)
                {
                    alertDialogBuilder.SetMessage(alertDialog.Message);
                    var input = this.SetupTextInputComponent(alertDialog, activity, alertDialogBuilder);
                    // A limit of zero or less means no limit. A positive limit also adds the
                    // multi-line flag to the input type set by GetTextInputType.
                    if (alertDialog.TextInput.LengthLimit > 0)
                    {
                        input.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(alertDialog.TextInput.LengthLimit) });
                        input.InputType = input.InputType | InputTypes.TextFlagMultiLine;
                    }
                    this.CreateTextFieldBoundButtons(alertDialog, alertDialogBuilder, input);
                }
                else
                {
                    alertDialogBuilder.SetMessage(alertDialog.Message);
                    this.CreateDefaultButtons(alertDialog, alertDialogBuilder);
                }
                // Back presses and outside taps do not close the dialog; the neutral button, which
                // both button helpers always add, is the way to close it.
                alertDialogBuilder.SetCancelable(false);
                alertDialogBuilder.Show();
            });
        }

        private void SetupCheckBoxComponent(AlertDialog alertDialog, Activity activity, Android.App.AlertDialog.Builder alertDialogBuilder)
        {
            // The layout is inflated with no parent because the dialog becomes its host through
            // SetView.
            var innerView = activity.LayoutInflater.Inflate(Resource.Layout.alert_dialog_checkbox, null);
            innerView.FindViewById<TextView>(Resource.Id.alert_dialog_message).Text = alertDialog.Message;

            var checkbox = innerView.FindViewById<CheckBox>(Resource.Id.alert_dialog_checkbox);
            checkbox.Text = alertDialog.CheckBox.Title;
            // Every toggle is forwarded as it happens, so the caller sees each intermediate state
            // and not just the final one.
            checkbox.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs e)
            {
                alertDialog.CheckBox.CheckedChanged(e.IsChecked);
            };

            alertDialogBuilder.SetView(innerView);
        }

        private void CreateDefaultButtons(AlertDialog alertDialog, Android.App.AlertDialog.Builder alertDialogBuilder)
        {
            // If the caller set no neutral button, a plain OK that does nothing but close is
            // added, so the dialog always has at least one button.
            if (alertDialog.NeutralButton == null)
            {
                alertDialogBuilder.SetNeutralButton(
                    "OK",
                    delegate (object sender, DialogClickEventArgs e)
                    {
                    }
                );
            }
            else
            {
                alertDialogBuilder.SetNeutralButton(
                    alertDialog.NeutralButton.Title,
                    delegate (object sender, DialogClickEventArgs e)
                    {
                        alertDialog.NeutralButton.Action();
                    }
                );
            }

            // Positive and negative buttons are optional and are only added when the description
            // defines them.
            if (alertDialog.PositiveButton != null)
            {
                alertDialogBuilder.SetPositiveButton(
                    alertDialog.PositiveButton.Title,
                    delegate (object sender, DialogClickEventArgs e)
                    {
                        alertDialog.PositiveButton.Action();
                    }
                );
            }

            if (alertDialog.NegativeButton != null)
            {
                alertDialogBuilder.SetNegativeButton(
                    alertDialog.NegativeButton.Title,
                    delegate (object sender, DialogClickEventArgs e)
                    {
                        alertDialog.NegativeButton.Action();
                    }
                );
            }
        }

        /// <summary>
        /// The field is built in code and becomes the dialog's whole content view; a null or empty
        /// placeholder or initial text leaves the widget default.
        /// </summary>
        private EditText SetupTextInputComponent(AlertDialog alertDialog, Activity activity, Android.App.AlertDialog.Builder alertDialogBuilder)
        {
            var input = new EditText(activity);
            input.InputType = this.GetTextInputType(alertDialog);
            if (!string.IsNullOrEmpty(alertDialog.TextInput.Placeholder))
            {
                input.Hint = alertDialog.TextInput.Placeholder;
            }
            if (!string.IsNullOrEmpty(alertDialog.TextInput.Text))
            {
                input.Text = alertDialog.TextInput.Text;
            }
            alertDialogBuilder.SetView(input);

            return input;
        }

        /// <summary>
        /// Password takes precedence over email: with both flags set, the field gets the password
        /// variation. Both variations are combined with ClassText.
        /// </summary>
        private InputTypes GetTextInputType(AlertDialog alertDialog)
        {
            if (alertDialog.TextInput.IsPassword)
                return InputTypes.TextVariationPassword | InputTypes.ClassText;

            if (alertDialog.TextInput.IsEmail)
                return InputTypes.TextVariationEmailAddress | InputTypes.ClassText;

            return InputTypes.ClassText;
        }

        /// <summary>
        /// Mirrors CreateDefaultButtons, but every handler first stores the field's current text in
        /// TextInput.Text and only then calls the action, so the action reads the edited value.
        /// </summary>
        private void CreateTextFieldBoundButtons(AlertDialog alertDialog, Android.App.AlertDialog.Builder alertDialogBuilder, EditText input)
        {
            if (alertDialog.NeutralButton == null)
            {
                alertDialogBuilder.SetNeutralButton(
                    "OK",
                    delegate (object sender, DialogClickEventArgs e)
                    {
                        // Even the fallback OK saves the text, so a caller with no neutral button
                        // of its own can read it after the dialog closes.
                        alertDialog.TextInput.Text = input.Text;
                    }
                );
            }
            else
            {
                alertDialogBuilder.SetNeutralButton(
                    alertDialog.NeutralButton.Title,
                    delegate (object sender, DialogClickEventArgs e)
                    {
                        alertDialog.TextInput.Text = input.Text;
                        alertDialog.NeutralButton.Action();
                    }
                );
            }

            if (alertDialog.PositiveButton != null)
            {
                alertDialogBuilder.SetPositiveButton(
                    alertDialog.PositiveButton.Title,
                    delegate (object sender, DialogClickEventArgs e)
                    {
                        alertDialog.TextInput.Text = input.Text;
                        alertDialog.PositiveButton.Action();
                    }
                );
            }

            if (alertDialog.NegativeButton != null)
            {
                alertDialogBuilder.SetNegativeButton(
                    alertDialog.NegativeButton.Title,
                    delegate (object sender, DialogClickEventArgs e)
                    {
                        alertDialog.TextInput.Text = input.Text;
                        alertDialog.NegativeButton.Action();
                    }
                );
            }
        }

        public void OnDismiss(IDialogInterface dialogInterface)
        {
        }
    }
}
