/*
 * Maps a list of ComparativeType values to Hungarian display labels for WPF binding, one string
 * per entry in input order. The bound value is cast directly to List<ComparativeType>, so a null
 * or other-typed value throws instead of producing a default. ConvertBack always throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Markers.Base.Enums;

namespace Markers.View.Charting.UserControls.Converters
{
    public class ComparativeTypeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<ComparativeType> types = (List<ComparativeType>)value;
            List<string> strings = new List<string>();

            foreach (ComparativeType type in types)
            {
                // This empty string is always overwritten because the default case catches every
                // value, so no output entry is ever empty.
                string valueType = string.Empty;
                switch (type)
                {
                    // Every kind other than Value and Price falls here and shows as
                    // "Indikátor", so new kinds get that label without a new case.
                    default:
                        valueType = "Indikátor";
                        break;
                    case ComparativeType.Value:
                        valueType = "Érték";
                        break;
                    case ComparativeType.Price:
                        valueType = "Árfolyam";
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
