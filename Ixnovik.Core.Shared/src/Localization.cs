using Cirrious.MvvmCross.Localization;

namespace Ixnovik.Core.Shared
{
    public class Localization
    {
        public static string LocalizeText(string entryKey)
        {
            // Looks up the key in the "strings" text of the "Ixnovik" namespace.
            return new MvxLanguageBinder("Ixnovik", "strings").GetText(entryKey);
        }
        public static string LocalizeText(string entryKey, params object[] args)
        {
            // The localized text is used as a format string, so its placeholders must match args.
            return string.Format(new MvxLanguageBinder("Ixnovik", "strings").GetText(entryKey), args);
        }
    }
}
