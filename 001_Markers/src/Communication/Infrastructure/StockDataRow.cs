using System;

namespace Markers.Communication.Infrastructure
{
    /// <summary>
    /// code behind a row in the order history of a given ticker - a single candle in the history
    /// </summary>
    public class StockDataRow
    {
        public decimal Volume { get; internal set; }

        public decimal Open { get; internal set; }

        public decimal Close { get; internal set; }

        public decimal Low { get; internal set; }

        public decimal High { get; internal set; }

        public DateTime Date { get; internal set; }
        /// <summary>
        /// Close, Low and High default to 0, so a row built from only date, volume and open reports
        /// zero for the others rather than an unknown value.
        /// </summary>
        public StockDataRow(DateTime date, decimal volume, decimal open, decimal close = 0, decimal low = 0, decimal high = 0)
        {
            this.Date = date;
            this.Volume = volume;
            this.Open = open;
            this.Close = close;
            this.Low = low;
            this.High = high;
        }
    }
}
