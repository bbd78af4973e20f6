/*
 * Date-only variant of MomentFieldRenderer. A tap opens a DatePickerDialog seeded from
 * SelectedDate. The chosen date replaces SelectedDate and is shown as a short date string. That
 * text change makes the base class store the new value.
 */
using System;
using CustomForms.Core.Fields;
using Android.Content;
using Android.Content.Res;
using Android.Widget;
using Android.App;

namespace CustomForms.Droid
{
    public class DateFieldRenderer : MomentFieldRenderer, DatePickerDialog.IOnDateSetListener
    {
        public DateFieldRenderer (Context context, CustomField field) : base(context, field)
        {
            MomentText.Text = SelectedDate.ToShortDateString ();
        }

        #region IOnDateSetListener implementation

        void DatePickerDialog.IOnDateSetListener.OnDateSet (DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // Android's monthOfYear is 0-based, so 0 becomes January (month 1). The time of day is
            // reset to midnight.
            SelectedDate = new DateTime (year, monthOfYear + 1, dayOfMonth);
            MomentText.Text = SelectedDate.ToShortDateString ();
        }

        #endregion
        protected override void ShowPicker (object sender, EventArgs args)
        {
            // Converts the 1-based .NET month back to the 0-based month the dialog expects.
            var picker = new DatePickerDialog (Context, this,
                SelectedDate.Year, SelectedDate.Month - 1, SelectedDate.Day);

            picker.Show ();
        }
    }
}
