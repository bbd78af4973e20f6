/*
 * Converts dp to pixels, rounding to nearest: 15 dp at density 1.5 gives 23 pixels.
 */
using Android.Util;

namespace CustomForms.Droid.Extensions
{
    public static class DisplayMetricsExtensions
    {
        public static int DpToPx(this DisplayMetrics metrics, int dp)
        {
            var density = metrics.Density;

            return (int)(dp * density + 0.5f);
        }
    }
}
