using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Markers.View.Charting.Series
{
    /// <summary>
    /// Last candle and viewport values of a stock data series, shown by its badge. Each setter
    /// raises PropertyChanged only when the value changes; StockDataSeries follows LastClose to
    /// move the last-price level.
    /// </summary>
    public class BadgeInfoItem : INotifyPropertyChanged
    {
        private decimal lastOpen;
        private decimal lastHigh;
        private decimal lastLow;
        private decimal lastClose;
        private string lastDate;
        private string priceChange;
        private float viewportMin;
        private DateTime viewportStartDate;
        private DateTime viewportEndDate;

        public event PropertyChangedEventHandler PropertyChanged;

        public decimal LastOpen { get { return lastOpen; } set { Set(ref lastOpen, value); } }

        public decimal LastHigh { get { return lastHigh; } set { Set(ref lastHigh, value); } }

        public decimal LastLow { get { return lastLow; } set { Set(ref lastLow, value); } }

        public decimal LastClose { get { return lastClose; } set { Set(ref lastClose, value); } }

        public string LastDate { get { return lastDate; } set { Set(ref lastDate, value); } }

        /// <summary>
        /// Change of the last close against the one before, e.g. "+5.00%".
        /// </summary>
        public string PriceChange { get { return priceChange; } set { Set(ref priceChange, value); } }

        public float ViewportMin { get { return viewportMin; } set { Set(ref viewportMin, value); } }

        public DateTime ViewportStartDate { get { return viewportStartDate; } set { Set(ref viewportStartDate, value); } }

        public DateTime ViewportEndDate { get { return viewportEndDate; } set { Set(ref viewportEndDate, value); } }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
