// Stands in for the small Mono.Android families: Android.Telephony, Android.Text (+ .Method), Android.Provider,
// Android.Database, Android.Preferences and Java.Interop.
using System;

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        public const string ActionPhoneStateChanged = "android.intent.action.PHONE_STATE";
        public const string ExtraState = "state";
        public const string ExtraStateIdle = "IDLE";
        public const string ExtraStateOffhook = "OFFHOOK";
        public const string ExtraStateRinging = "RINGING";

        /// <summary>The device's IMEI per SIM slot; a host sets them (none by default).</summary>
        public static string[] DeviceImeis { get; set; } = new string[0];

        public int PhoneCount { get { return DeviceImeis.Length; } }

        public string GetImei(int slotIndex)
        {
            // Slots at or past the number of IMEIs set give null, and no phone-state permission is
            // checked, where Android throws SecurityException to an app without one.
            return slotIndex < DeviceImeis.Length ? DeviceImeis[slotIndex] : null;
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        TextVariationEmailAddress = 32,
        TextVariationPassword = 128,
        TextFlagMultiLine = 131072
    }

    public interface IInputFilter : Android.Runtime.IJavaObject
    {
    }

    /// <summary>
    /// Only keeps Max: nothing here trims input to it, where Android's length filter cuts entered
    /// text to that many characters.
    /// </summary>
    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max)
        {
            Max = max;
        }

        public int Max { get; private set; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public string Text { get; private set; }
        public int Start { get; private set; }
        public int BeforeCount { get; private set; }
        public int AfterCount { get; private set; }
    }
}

namespace Android.Text.Method
{
    /// <summary>Only imported by the app; the namespace needs a type to exist.</summary>
    public class PasswordTransformationMethod : Java.Lang.Object
    {
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.Database
{
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged()
        {
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context)
        {
            return context.GetSharedPreferences(context.PackageName + "_preferences", Android.Content.FileCreationMode.Private);
        }
    }
}

namespace Java.Interop
{
    /// <summary>Only imported by the app; the namespace needs a type to exist.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
    }
}
