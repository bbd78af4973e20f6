/*
 * Shows a native date picker dialog for a cross-platform DatePicker description and writes the
 * chosen date back into it. The dialog opens on the description's current date. Through its
 * listener it converts Android's zero-based month, raises any selected date earlier than today to
 * today, and then calls OnDateSelected with the stored value.
 */
using System;
using Android.App;
using Android.Widget;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore;
using Cyroto.MvxPlugins.UI.Core;
using DatePicker = Cyroto.MvxPlugins.UI.Core.DatePicker;

namespace Cyroto.MvxPlugins.UI.Droid
{
    public class DatePickerBuilder : Java.Lang.Object, IDatePickerBuilder
    {
        internal class DatePickerListener : Java.Lang.Object, DatePickerDialog.IOnDateSetListener
        {
            readonly DatePicker datePicker;

            public DatePickerListener(DatePicker datePicker)
            {
                this.datePicker = datePicker;
            }

            /// <summary>
            /// Android months are zero-based, so July arrives as 6 and becomes 7. A date before
            /// today is stored as today's date at midnight, and the callback receives that clamped
            /// value.
            /// </summary>
            public void OnDateSet(Android.Widget.DatePicker dtp, int year, int monthOfYear, int dayOfMonth)
            {
                var selectedDate = new DateTime(year, monthOfYear + 1, dayOfMonth);
                var today = DateTime.Now;

                if (selectedDate.Date < today.Date)
                {
                    datePicker.Date = today.Date;
                }
                else
                {
                    datePicker.Date = selectedDate;
                }
                // The callback is optional, and it always receives the stored date, never the raw
                // selection.
                if (datePicker.OnDateSelected != null)
                {
                    datePicker.OnDateSelected(datePicker.Date);
                }
            }
        }

        public DatePicker Create()
        {
            return new DatePicker();
        }

        public void Show(DatePicker datePicker)
        {
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            // The dialog opens on the picker's current date; it is built and shown on the UI thread.
            activity.RunOnUiThread(() =>
            {
                // The month is converted back to zero-based here, so a date in July is passed as
                // 6.
                var dateDialog = new DatePickerDialog(activity, new DatePickerListener(datePicker), datePicker.Date.Year, datePicker.Date.Month - 1, datePicker.Date.Day);
                dateDialog.Show();
            });
        }
    }
}
