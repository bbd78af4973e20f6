/*
 * Carries a time, a minimum time and a selection callback.
 */
using System;


namespace Cyroto.MvxPlugins.UI.Core
{
    public class TimePicker
    {
        public Action<TimeSpan> OnTimeSelected;

        public TimeSpan Time { get; set; }

        public TimeSpan MinTime { get; set; }
    }
}
