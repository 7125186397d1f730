using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Markers.Model
{
    /// <summary>
    /// The bars of one interval, keyed by date and kept ascending by date.
    /// </summary>
    public class KeyedStockDataCollection : KeyedCollection<DateTime, StockData>
    {
        public KeyedStockDataCollection()
        {
        }

        public KeyedStockDataCollection(IEnumerable<StockData> items)
        {
            foreach (StockData item in items)
            {
                Put(item);
            }
        }

        protected override DateTime GetKeyForItem(StockData item)
        {
            return item.Date;
        }

        /// <summary>
        /// Replaces the bar of the same date, or inserts the bar at its place by date.
        /// </summary>
        internal void Put(StockData item)
        {
            int lo = 0, hi = Items.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (Items[mid].Date < item.Date)
                    lo = mid + 1;
                else
                    hi = mid;
            }

            if (lo < Items.Count && Items[lo].Date == item.Date)
                SetItem(lo, item);
            else
                InsertItem(lo, item);
        }

        /// <summary>
        /// Bars dated from the given date on.
        /// </summary>
        public IEnumerable<StockData> GetRange(DateTime from)
        {
            return this.Where(d => d.Date >= from).ToList();
        }

        /// <summary>
        /// Bars dated between the two dates, both included.
        /// </summary>
        public IEnumerable<StockData> GetRange(DateTime from, DateTime to)
        {
            return this.Where(d => d.Date >= from && d.Date <= to).ToList();
        }

        /// <summary>
        /// Bars of an hourly slot: a bar is keyed by its closing time, so the slot's start belongs to
        /// the slot before.
        /// </summary>
        public IEnumerable<StockData> GetRangeHourly(DateTime from, DateTime to)
        {
            return this.Where(d => d.Date > from && d.Date <= to).ToList();
        }
    }
}
