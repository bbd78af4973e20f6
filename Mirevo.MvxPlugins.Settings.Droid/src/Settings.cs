/*
 * Stores typed values in one shared-preferences file and reads them back, converting on the way in
 * and out the types the preferences cannot hold as such. Every operation runs under one lock and
 * fetches the preferences again. Writes commit before returning.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Mirevo.MvxPlugins.Settings.Interfaces;

namespace Mirevo.MvxPlugins.Settings.Droid
{
    /// <summary>
    /// The settings kept in the app's shared preferences, so they outlive the process. Strings,
    /// ints, longs, floats and bools are stored as such; DateTime as its ticks; any other type
    /// (double, decimal, enums...) as its invariant text.
    /// </summary>
    public class Settings : ISettings
    {
        readonly object locker = new object();

        ISharedPreferences Preferences
        {
            get
            {
                var context = Application.Context;
                return context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
            }
        }

        public T GetValue<T>(string key, T defaultValue)
        {
            lock (locker)
            {
                object stored;
                // A missing key and a stored null both give the default.
                if (!Preferences.All.TryGetValue(key, out stored) || stored == null)
                    return defaultValue;

                // Nullable targets are handled as their underlying type, so int? follows the int
                // path.
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (type.IsInstanceOfType(stored))
                    return (T)stored;
                // DateTime was stored as its Ticks long, so the constructor rebuilds it; the Kind
                // is not kept and comes back Unspecified.
                if (type == typeof(DateTime))
                    return (T)(object)new DateTime(Convert.ToInt64(stored, CultureInfo.InvariantCulture));
                // Convert.ToString wrote enums as their name text, which Enum.Parse reads back.
                if (type.IsEnum)
                    return (T)Enum.Parse(type, Convert.ToString(stored, CultureInfo.InvariantCulture));
                if (type == typeof(Guid))
                    return (T)(object)Guid.Parse((string)stored);
                // The invariant culture keeps the decimal point fixed, so the text "2.5" converts
                // to 2.5 whatever the device culture.
                return (T)Convert.ChangeType(stored, type, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// A null value removes the key.
        /// </summary>
        public void AddOrUpdateValue<T>(string key, T value)
        {
            lock (locker)
            {
                var editor = Preferences.Edit();
                object boxed = value;
                // A nullable or reference value that holds nothing reaches this point as null.
                if (boxed == null)
                    editor.Remove(key);
                else if (boxed is string)
                    editor.PutString(key, (string)boxed);
                else if (boxed is int)
                    editor.PutInt(key, (int)boxed);
                else if (boxed is long)
                    editor.PutLong(key, (long)boxed);
                else if (boxed is float)
                    editor.PutFloat(key, (float)boxed);
                else if (boxed is bool)
                    editor.PutBoolean(key, (bool)boxed);
                else if (boxed is DateTime)
                    editor.PutLong(key, ((DateTime)boxed).Ticks);
                else
                    editor.PutString(key, Convert.ToString(boxed, CultureInfo.InvariantCulture));
                // Commit writes synchronously, so the value is saved by the time this method
                // returns.
                editor.Commit();
            }
        }

        public bool Contains(string key)
        {
            lock (locker)
            {
                return Preferences.Contains(key);
            }
        }

        public void ClearAllValues()
        {
            lock (locker)
            {
                Preferences.Edit().Clear().Commit();
            }
        }
    }
}
