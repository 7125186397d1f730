using System;

namespace Markers.Model
{
    /// <summary>
    /// One bar (candle) of a market item for an interval, keyed by its date.
    /// </summary>
    public class StockData
    {
        public StockData(DateTime date, decimal volume, decimal open, decimal close, decimal low, decimal high)
        {
            Date = date;
            Volume = volume;
            Open = open;
            Close = close;
            Low = low;
            High = high;
        }

        public DateTime Date { get; private set; }

        public decimal Volume { get; private set; }

        public decimal Open { get; private set; }

        public decimal Close { get; private set; }

        public decimal Low { get; private set; }

        public decimal High { get; private set; }
    }
}
