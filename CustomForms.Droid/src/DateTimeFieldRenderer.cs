/*
 * Picks a date and then a time in two dialogs. A tap opens the date dialog, and setting a date
 * immediately opens a 24-hour time dialog. Each step updates SelectedDate first and then the "g"
 * text (short date plus short time), so each step stores a value through the base class.
 */
using System;
using CustomForms.Core.Fields;
using Android.Content;
using Android.Widget;
using Android.Content.Res;
using Android.App;

namespace CustomForms.Droid
{
    public class DateTimeFieldRenderer : MomentFieldRenderer, DatePickerDialog.IOnDateSetListener, TimePickerDialog.IOnTimeSetListener
    {
        public DateTimeFieldRenderer (Context context, CustomField field) : base(context, field)
        {
            MomentText.Text = SelectedDate.ToString ("g");
        }

        #region IOnDateSetListener implementation

        void DatePickerDialog.IOnDateSetListener.OnDateSet (DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // Keeps the previous time of day; for example, an old value at 14:30 stays at 14:30 on
            // the newly picked date.
            SelectedDate = new DateTime (year, monthOfYear + 1, dayOfMonth) + SelectedDate.TimeOfDay;
            MomentText.Text = SelectedDate.ToString ("g");

            // The final true selects the 24-hour view.
            var picker = new TimePickerDialog (Context, this, SelectedDate.Hour, SelectedDate.Minute, true);
            picker.Show ();
        }

        #endregion

        #region IOnTimeSetListener implementation

        void TimePickerDialog.IOnTimeSetListener.OnTimeSet (TimePicker view, int hour, int minute)
        {
            // Keeps the chosen date and replaces only the time, with seconds set to zero.
            SelectedDate = SelectedDate.Date + new TimeSpan (hour, minute, 0);
            MomentText.Text = SelectedDate.ToString ("g"); 
        }

        #endregion

        protected override void ShowPicker (object sender, EventArgs args)
        {
            var picker = new DatePickerDialog (Context, this,
                             SelectedDate.Year, SelectedDate.Month - 1, SelectedDate.Day);

            picker.Show ();
        }
    }
}
