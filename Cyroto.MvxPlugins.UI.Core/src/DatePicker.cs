/*
 * Carries a date and a callback for the selected date.
 */
using System;

namespace Cyroto.MvxPlugins.UI.Core
{
    public class DatePicker
    {
        /// <summary>
        /// Public field with no default, so it stays null until assigned.
        /// </summary>
        public Action<DateTime> OnDateSelected;

        public DateTime Date { get; set; }
    }
}
