/*
 * Maps a Logger.LogType value to a bitmap from the assembly's Resources folder for one-way WPF
 * bindings; any other value yields null, and converting back throws.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows;

namespace Markers.View.Converters
{
    /// <summary>
    /// Ez a konverter a Logger által megtestesített bejegyzés típusához rendel
    /// hozzá képi információt.
    /// </summary>
    public class LogTypeConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Relative pack-style URI prefix that each image name is appended to, e.g. path +
            // "Information.png" gives /Markers;component/Resources/Information.png.
            string path = "/Markers;component/Resources/";

            if ( value is Logger.LogType )
                switch ((Logger.LogType)value)
                {
                    case Logger.LogType.Error:
                        return new BitmapImage(new Uri(path + "Exclamation.png", UriKind.Relative));

                    case Logger.LogType.Information:
                        return new BitmapImage(new Uri(path + "Information.png", UriKind.Relative));

                    case Logger.LogType.Warning:
                        return new BitmapImage(new Uri(path + "Error.png", UriKind.Relative));

                    // An enum value outside the three handled cases gets no image rather than an
                    // exception.
                    default: return null;
                }
            else
                return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
