/*
 * Opens a 24-hour time dialog on the current top activity, starting at the picker's stored hours
 * and minutes. When the user sets a time, it is raised to MinTime if needed, stored in Time, and
 * then passed to OnTimeSelected. Create only returns a new TimePicker for the caller to set up
 * before calling Show.
 */
using System;
using Android.App;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore;
using Cyroto.MvxPlugins.UI.Core;

namespace Cyroto.MvxPlugins.UI.Droid
{
    public class TimePickerBuilder : ITimePickerBuilder
    {
        public TimePicker Create()
        {
            return new TimePicker();
        }

        public void Show(TimePicker timePicker)
        {
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            activity.RunOnUiThread(() =>
            {
                var timerDialog = new TimePickerDialog(
                    activity,
                    (object sender, TimePickerDialog.TimeSetEventArgs e) =>
                    {
                        // Seconds are always zero, so the stored time holds whole minutes only.
                        var time = new TimeSpan(e.HourOfDay, e.Minute, 0);

                        // A MinTime of zero counts as unset. Otherwise an earlier pick is raised to
                        // MinTime, e.g. 08:15 with MinTime 09:00 stores 09:00.
                        if (timePicker.MinTime != default(TimeSpan) &&
                            timePicker.MinTime > time)
                            time = timePicker.MinTime;
                        timePicker.Time = time;

                        // The callback gets the stored value after clamping, not the raw pick.
                        if (timePicker.OnTimeSelected != null)
                            timePicker.OnTimeSelected(timePicker.Time);
                    },
                    timePicker.Time.Hours,
                    timePicker.Time.Minutes,
                    true
                );
                // The dialog is built and shown on the UI thread.
                timerDialog.Show();
            });
        }
    }
}
