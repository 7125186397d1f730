/*
 * Converts a single StopRisk value to a Hungarian display label for WPF binding; ConvertBack
 * always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Markers.Base.Enums;

namespace Markers.View.Charting.UserControls.Converters
{
    public class StopRiskToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // Null or any non-StopRisk value yields null rather than a label, whereas a StopRisk
            // with no case yields an empty string.
            if (!(value is StopRisk))
                return null;

            StopRisk stopRisk = (StopRisk)value;
            // Stays empty for StopRisk values that have no case below.
            string returnValue = string.Empty;

            switch (stopRisk)
            {
                case StopRisk.Lack:
                    returnValue = "Nincs";
                    break;
                case StopRisk.SeedMoney:
                    returnValue = "Kezdőtőkével kereskedő";
                    break;
                case StopRisk.FixPiece:
                    returnValue = "Fix darabszámmal kereskedő";
                    break;
                case StopRisk.CapitalPercent:
                    returnValue = "Tőke %-os kockázattal kereskedő";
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
