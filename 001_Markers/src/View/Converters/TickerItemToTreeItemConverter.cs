using System;
using System.Windows.Data;
using Markers.Compatibility.Charting;

namespace Markers.View.Converters
{
    /// <summary>
    /// Ez a konverter a TickerFinder által kiválasztott instrumentumot (TickerItem) a
    /// MainViewModel.SelectedTreeItem tulajdonság típusára (TickerTreeItem) alakítja; a nézetmodell
    /// csak az azonosítót használja. Csak a forrás felé (OneWayToSource) működik.
    /// </summary>
    public class TickerItemToTreeItemConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TickerItem ticker = value as TickerItem;

            // Üres kiválasztás nem jut el a nézetmodellig.
            if (ticker == null)
                return Binding.DoNothing;

            return new TickerTreeItem { Id = ticker.Id, TickerName = ticker.TickerName, FullName = ticker.FullName, Type = ticker.Type };
        }

        #endregion
    }
}
