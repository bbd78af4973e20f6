namespace Ixnovik.Core.DataModel {
	using System;

	using Newtonsoft.Json;

	/// <summary>
	/// Datetime extensions.
	/// </summary>
    public static class DateTimeExtensions {
        /// <summary>
		/// Returns a new instance of a DateTime the represent the datetime at which started the week.
        /// </summary>
        /// <param name="dt">Initial datetime.</param>
        /// <param name="startOfWeek"></param>
        /// <returns></returns>
        public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek) {
            // Days back to the week start, wrapped into 0..6; for a Sunday with Monday start, -1
            // becomes 6.
            int diff = dt.DayOfWeek - startOfWeek;
            if( diff < 0 ) {
                diff += 7;
            }

            // Drops the time part, so the result is midnight of the week's first day.
            return dt.AddDays(-1 * diff).Date;
        }
    }
}
