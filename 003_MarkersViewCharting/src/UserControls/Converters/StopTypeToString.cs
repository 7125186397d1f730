/*
 * Converts a single StopType value to a Hungarian display label for WPF binding; ConvertBack
 * always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Markers.Base.Enums;

namespace Markers.View.Charting.UserControls.Converters
{
    public class StopTypeToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxes without a type check, so null or a boxed value of an unrelated type throws
            // here, unlike StopRiskToString, which returns null for such input.
            StopType stopType = (StopType)value;
            // Returned unchanged for any StopType value that has no case below.
            string returnValue = string.Empty;

            switch (stopType)
            {
                // Lack is shown as "Nincs", matching the Lack label in StopRiskToString.
                case StopType.Lack:
                    returnValue = "Nincs";
                    break;
                case StopType.FixStop:
                    returnValue = "Fix Érték Stop";
                    break;
                case StopType.PercentStop:
                    returnValue = "Fix Százalékos Stop";
                    break;
                // FixDonchian and Donchian are distinct kinds, and each has its own label.
                case StopType.FixDonchian:
                    returnValue = "Fix Donchian Stop";
                    break;
                case StopType.Donchian:
                    returnValue = "Donchian";
                    break;
                case StopType.SuperTrendStop:
                    returnValue = "Super Trend Stop";
                    break;
                case StopType.TrailingStop:
                    returnValue = "Trailing Stop";
                    break;

            }

            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
