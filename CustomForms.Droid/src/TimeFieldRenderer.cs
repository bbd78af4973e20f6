/*
 * Time-only variant of MomentFieldRenderer. A tap opens a 24-hour TimePickerDialog seeded from
 * SelectedDate, and the chosen time is shown as a short time string.
 */
using System;
using CustomForms.Core.Fields;
using Android.Widget;
using Android.App;
using Android.Content;
using Android.Content.Res;

namespace CustomForms.Droid
{
    public class TimeFieldRenderer : MomentFieldRenderer, TimePickerDialog.IOnTimeSetListener
    {
        public TimeFieldRenderer (Context context, CustomField field) : base(context, field)
        {
            MomentText.Text = SelectedDate.ToShortTimeString ();
        }

        #region IonTimeSetListener implementation

        void TimePickerDialog.IOnTimeSetListener.OnTimeSet (TimePicker view, int hour, int minute)
        {
            // The date part becomes today, not the previous SelectedDate's date; for example,
            // picking 9:05 gives today at 09:05:00.
            SelectedDate = DateTime.Now.Date + new TimeSpan (hour, minute, 0);
            MomentText.Text = SelectedDate.ToShortTimeString (); 
        }
        #endregion
        protected override void ShowPicker (object sender, EventArgs args)
        {
            var picker = new TimePickerDialog (Context, this, SelectedDate.Hour, SelectedDate.Minute, true);
            picker.Show ();
        }
    }
}
