using System.Collections.Generic;

namespace Markers.Compatibility.Charting
{
    /// <summary>
    /// The bars of a chart, kept ascending by Date with at most one bar per date.
    /// </summary>
    public class OrderedStockDataCollection : QuickObservableCollection<StockDataItem>
    {
        /// <summary>
        /// Set while a first load returned fewer bars than asked for and more are still expected.
        /// </summary>
        public bool FirstLoadNotFinished { get; set; }

        /// <summary>
        /// Set when the last update brought historical bars; MainAxis resets it once it has sized
        /// the viewport for them.
        /// </summary>
        public bool LastUpdateHistorical { get; set; }

        /// <summary>
        /// Inserts each item at its place by date, replacing the bar of the same date, then raises
        /// one Reset, even for an empty input.
        /// </summary>
        public void ForceAddRange(IEnumerable<StockDataItem> items)
        {
            CheckReentrancy();
            foreach (StockDataItem item in items)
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
                    Items[lo] = item;
                else
                    Items.Insert(lo, item);
            }
            RaiseReset();
        }
    }
}
