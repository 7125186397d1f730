/*
 * An immutable bar. Date, prices and volume are set only by the constructor, so a bar of the same
 * date is replaced by a new object rather than edited, as ForceAddRange does.
 */
using System;

namespace Markers.Compatibility.Charting
{
    /// <summary>
    /// One bar of a chart.
    /// </summary>
    public class StockDataItem
    {
        public DateTime Date { get; private set; }
        public decimal Open { get; private set; }
        public decimal Close { get; private set; }
        public decimal Low { get; private set; }
        public decimal High { get; private set; }
        public decimal Volume { get; private set; }

        public StockDataItem(DateTime date, decimal open, decimal close, decimal low, decimal high, decimal volume)
        {
            Date = date;
            Open = open;
            Close = close;
            Low = low;
            High = high;
            Volume = volume;
        }
    }
}
