using System;
using System.Collections.Generic;
using System.Linq;
using Markers.Base;
using Markers.Model.Infrastructure;

namespace Markers.Model
{
    /// <summary>
    /// The bars of a market item, one collection per interval. What a chart asks for and the store
    /// lacks is requested from the server through DataStore.GetData; the reply arrives through
    /// UpdateRange and DataUpdated.
    /// </summary>
    public class MarketItemStocks
    {
        private readonly object sync = new object();
        private readonly Dictionary<Interval, KeyedStockDataCollection> collections = new Dictionary<Interval, KeyedStockDataCollection>();
        private readonly HashSet<Interval> finalized = new HashSet<Interval>();

        public MarketItemStocks(IStockMarketItem stockMarketItem)
        {
            StockMarketItem = stockMarketItem;
        }

        public IStockMarketItem StockMarketItem { get; private set; }

        /// <summary>
        /// Raised with the bars stored by UpdateRange.
        /// </summary>
        public event EventHandler<StockDataUpdatedEventArgs> DataUpdated;

        /// <summary>
        /// Raised when a request is answered from the stored bars, without asking the server.
        /// </summary>
        public event EventHandler<GetDataEventArgs> GetCompleted;

        public KeyedStockDataCollection GetDataCollection(Interval interval)
        {
            lock (sync)
            {
                KeyedStockDataCollection collection;
                if (!collections.TryGetValue(interval, out collection))
                {
                    collection = new KeyedStockDataCollection();
                    collections.Add(interval, collection);
                }
                return collection;
            }
        }

        /// <summary>
        /// A copy of the bars of the interval, or null when there are none yet.
        /// </summary>
        public KeyedStockDataCollection GetDataCollectionSafe(Interval interval)
        {
            lock (sync)
            {
                KeyedStockDataCollection collection;
                return collections.TryGetValue(interval, out collection) ? new KeyedStockDataCollection(collection) : null;
            }
        }

        /// <summary>
        /// Stores the bars, replacing those of the same date. isFinalized marks that the server has no
        /// older bars for the interval.
        /// </summary>
        public void UpdateRange(Interval interval, List<StockData> data, bool notify, bool isFinalized)
        {
            lock (sync)
            {
                KeyedStockDataCollection collection = GetDataCollection(interval);
                foreach (StockData item in data)
                {
                    collection.Put(item);
                }

                if (isFinalized)
                {
                    finalized.Add(interval);
                }
            }

            if (notify && DataUpdated != null)
            {
                DataUpdated(this, new StockDataUpdatedEventArgs(interval, data));
            }
        }

        /// <summary>
        /// Date of the oldest bar of the interval; now when there is none.
        /// </summary>
        public DateTime DataAvailableFrom(Interval interval)
        {
            lock (sync)
            {
                KeyedStockDataCollection collection = GetDataCollection(interval);
                return collection.Count > 0 ? collection[0].Date : DateTime.Now;
            }
        }

        public bool IsHistoricalDataFinalized(Interval interval)
        {
            lock (sync)
            {
                return finalized.Contains(interval);
            }
        }

        /// <summary>
        /// The stored bars from the date on; the rest is requested when older bars are missing.
        /// </summary>
        public IEnumerable<StockData> TryGetRange(out bool suspended, Interval interval, DateTime from)
        {
            return TryGetRange(out suspended, interval, from, DateTime.MaxValue);
        }

        /// <summary>
        /// The stored bars between the dates. Unless the stored bars reach back to the start (or the
        /// server has no older ones), the range is requested from the server. suspended tells that
        /// trading in the item is suspended.
        /// </summary>
        public IEnumerable<StockData> TryGetRange(out bool suspended, Interval interval, DateTime from, DateTime to)
        {
            List<StockData> result;
            bool covered;
            lock (sync)
            {
                KeyedStockDataCollection collection = GetDataCollection(interval);
                result = collection.GetRange(from, to).ToList();
                covered = (collection.Count > 0 && collection[0].Date <= from) || finalized.Contains(interval);
            }

            suspended = IsSuspended;
            Complete(covered, interval, () => DataStore.Instance.GetData(StockMarketItem, from, to, interval));
            return result;
        }

        /// <summary>
        /// Up to take bars after skipping skip bars, counted back from the newest. When fewer are
        /// stored and the server may have more, the amount is requested from the server.
        /// </summary>
        public IEnumerable<StockData> TryGetAmount(out bool suspended, Interval interval, int skip, int take)
        {
            List<StockData> result;
            bool covered;
            lock (sync)
            {
                KeyedStockDataCollection collection = GetDataCollection(interval);
                result = collection.Reverse().Skip(skip).Take(take).Reverse().ToList();
                covered = collection.Count >= skip + take || finalized.Contains(interval);
            }

            suspended = IsSuspended;
            Complete(covered, interval, () => DataStore.Instance.GetData(StockMarketItem, skip, take, interval));
            return result;
        }

        private bool IsSuspended
        {
            get { return StockMarketItem is Instrument && (StockMarketItem as Instrument).IsSuspended; }
        }

        private void Complete(bool covered, Interval interval, Action request)
        {
            if (!covered)
            {
                request();
            }
            else if (GetCompleted != null)
            {
                GetCompleted(this, new GetDataEventArgs(StockMarketItem.TickerName, interval));
            }
        }
    }
}
