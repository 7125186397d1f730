/*
 * Turns a list of ComparativePriceType values into a list of display labels for WPF binding, with
 * one label per entry in the same order. Convert casts the bound value straight to
 * List<ComparativePriceType>. A null value therefore fails in the foreach, and any other type
 * fails at the cast; neither case returns a fallback. ConvertBack always throws, so only the
 * forward conversion works.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Markers.Base.Enums;

namespace Markers.View.Charting.UserControls.Converters
{
    public class ComparativePriceTypeToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<ComparativePriceType> types = (List<ComparativePriceType>)value;
            List<string> strings = new List<string>();

            foreach (ComparativePriceType type in types)
            {
                // A value with no case below keeps this empty string and is still added, so the
                // output list always has the same count and order as the input.
                string valueType = string.Empty;
                switch (type)
                {
                    case ComparativePriceType.Close:
                        valueType = "Close";
                        break;
                    case ComparativePriceType.High:
                        valueType = "High";
                        break;
                    case ComparativePriceType.Low:
                        valueType = "Low";
                        break;
                    case ComparativePriceType.Open:
                        valueType = "Open";
                        break;
                    case ComparativePriceType.HL2:
                        valueType = "H+L/2";
                        break;
                    case ComparativePriceType.OHL3:
                        valueType = "O+H+L/3";
                        break;
                    case ComparativePriceType.OHLC4:
                        valueType = "O+H+L+C/4";
                        break;
                }

                strings.Add(valueType);
            }

            return strings;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
