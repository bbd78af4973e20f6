/*
 * Plain data classes describing an alert dialog: a title, a message, up to three buttons, an
 * optional checkbox and an optional text input. An IAlertDialogBuilder creates an AlertDialog and
 * shows it once these properties are filled in. Unset buttons and inputs stay null.
 */
using System;

namespace Cyroto.MvxPlugins.UI.Core
{
    public class AlertDialog
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public AlertAction NeutralButton { get; set; }

        public AlertAction NegativeButton { get; set; }

        public AlertAction PositiveButton { get; set; }

        public CheckBoxAction CheckBox { get; set; }

        public TextInputAction TextInput { get; set; }
    }

    public class AlertAction
    {
        public string Title { get; private set; }

        public Action Action { get; private set; }

        public AlertAction(string title)
        {
            Title = title;
            // A no-op default means a button given only a title can be invoked without a null
            // check.
            Action = () => { };
        }

        public AlertAction(string title, Action action)
        {
            Title = title;
            // The action is stored as given, so a null passed here stays null.
            Action = action;
        }
    }

    public class CheckBoxAction
    {
        public string Title { get; private set; }

        public Action<bool> CheckedChanged { get; private set; }

        public CheckBoxAction(string title, Action<bool> action)
        {
            Title = title;
            // Receives the new checked state each time it changes.
            CheckedChanged = action;
        }
    }

    public class TextInputAction
    {
        public string Placeholder { get; set; }

        public int LengthLimit { get; set; }

        public string Text { get; set; }

        public bool IsPassword { get; set; }

        public bool IsEmail { get; set; }

        public TextInputAction()
        {
            // Set to 0 explicitly, the same value an int property starts with anyway.
            LengthLimit = 0;
        }
    }
}
