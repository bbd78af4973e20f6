/*
 * Carries a timestamp, a minimum timestamp and a selection callback.
 */
using System;

namespace Cyroto.MvxPlugins.UI.Core
{
    public class TimestampPicker
    {
        public Action<DateTime> OnTimestampSelected;

        public DateTime Timestamp { get; set; }

        public DateTime MinTimestamp { get; set; }
    }
}
