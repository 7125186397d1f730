/*
 * Every notifying setter goes through Set, which compares the old and new value with the default
 * equality comparer and raises PropertyChanged only on a real change. Update copies each value
 * from another row through those setters, so bindings hear about only the values that differ. Id
 * and FullName are fixed at construction and never notify. IsSuspended here is an ordinary
 * notifying value, unrelated to the suspension of QuickObservableCollection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Markers.Base;

namespace Markers.Compatibility.Charting
{
    /// <summary>
    /// One row of the summary views. Rows already shown are refreshed in place through Update, so
    /// the grid keeps its objects and sees each changed value through PropertyChanged.
    /// </summary>
    public class SummaryItem : INotifyPropertyChanged, ITrendProvider
    {
        private decimal prevClose, askPrice, bidPrice, changePercent, changePrice, lastPrice, indicativePrice;
        private decimal maxPrice, minPrice, openPrice, volume, askVolume, bidVolume;
        private double? peFactor;
        private DateTime date;
        private Trend trend;
        private bool isSuspended;

        /// <summary>
        /// Only the identity and the two opening values are set here. Every price and volume starts
        /// at zero, and the date and trend start at their defaults, until assigned.
        /// </summary>
        public SummaryItem(int id, string fullName, decimal prevClose, double? peFactor)
        {
            Id = id;
            FullName = fullName;
            this.prevClose = prevClose;
            this.peFactor = peFactor;
        }

        /// <summary>
        /// Update leaves these two alone and does not compare Id, so the caller must pair rows of
        /// the same instrument.
        /// </summary>
        public int Id { get; private set; }
        public string FullName { get; private set; }
        /// <summary>
        /// PrevClose and PeFactor change after construction only through Update.
        /// </summary>
        public decimal PrevClose { get { return prevClose; } private set { Set(ref prevClose, value, "PrevClose"); } }
        public double? PeFactor { get { return peFactor; } private set { Set(ref peFactor, value, "PeFactor"); } }
        public decimal AskPrice { get { return askPrice; } set { Set(ref askPrice, value, "AskPrice"); } }
        public decimal BidPrice { get { return bidPrice; } set { Set(ref bidPrice, value, "BidPrice"); } }
        public decimal ChangePercent { get { return changePercent; } set { Set(ref changePercent, value, "ChangePercent"); } }
        public decimal ChangePrice { get { return changePrice; } set { Set(ref changePrice, value, "ChangePrice"); } }
        public decimal LastPrice { get { return lastPrice; } set { Set(ref lastPrice, value, "LastPrice"); } }
        public decimal IndicativePrice { get { return indicativePrice; } set { Set(ref indicativePrice, value, "IndicativePrice"); } }
        public decimal MaxPrice { get { return maxPrice; } set { Set(ref maxPrice, value, "MaxPrice"); } }
        public decimal MinPrice { get { return minPrice; } set { Set(ref minPrice, value, "MinPrice"); } }
        public decimal OpenPrice { get { return openPrice; } set { Set(ref openPrice, value, "OpenPrice"); } }
        public decimal Volume { get { return volume; } set { Set(ref volume, value, "Volume"); } }
        public decimal AskVolume { get { return askVolume; } set { Set(ref askVolume, value, "AskVolume"); } }
        public decimal BidVolume { get { return bidVolume; } set { Set(ref bidVolume, value, "BidVolume"); } }
        public DateTime Date { get { return date; } set { Set(ref date, value, "Date"); } }
        public Trend Trend { get { return trend; } set { Set(ref trend, value, "Trend"); } }
        public bool IsSuspended { get { return isSuspended; } set { Set(ref isSuspended, value, "IsSuspended"); } }

        /// <summary>
        /// Copies the values of another row of the same instrument into this one.
        /// </summary>
        public void Update(SummaryItem other)
        {
            // Each assignment raises its own PropertyChanged, in this order, with no batching; a
            // handler can see some values already new and the rest still old.
            PrevClose = other.PrevClose;
            PeFactor = other.PeFactor;
            AskPrice = other.AskPrice;
            BidPrice = other.BidPrice;
            ChangePercent = other.ChangePercent;
            ChangePrice = other.ChangePrice;
            LastPrice = other.LastPrice;
            IndicativePrice = other.IndicativePrice;
            MaxPrice = other.MaxPrice;
            MinPrice = other.MinPrice;
            OpenPrice = other.OpenPrice;
            Volume = other.Volume;
            AskVolume = other.AskVolume;
            BidVolume = other.BidVolume;
            Date = other.Date;
            Trend = other.Trend;
            IsSuspended = other.IsSuspended;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// decimal equality ignores scale, so 1.0 and 1.00 count as equal. Such a change raises
        /// nothing and keeps the old representation.
        /// </summary>
        private void Set<T>(ref T field, T value, string name)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            // The field is written before the event, so handlers that read the property see the
            // new value.
            field = value;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
