/*
 * Binding converter that maps an appraisal value to steps of 25. Integer division drops the
 * remainder, so 75 and 99 both become 3, and 3 converts back to 75.
 */
using Cirrious.CrossCore.Converters;
using System;
using System.Globalization;

namespace Ixnovik.Android
{
    public class ProposalAppraisalConverter: MvxValueConverter<int, int>
    {
        protected override int Convert(int value, Type targetType, object parameter, CultureInfo culture)
        {
            return value/25;
        }

        protected override int ConvertBack(int value, Type targetType, object parameter, CultureInfo culture)
        {
            return value * 25;
        }
    }
}
