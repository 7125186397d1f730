using System.Collections.Generic;
using System.Linq;
using Markers.Compatibility.Charting;

namespace Markers.Model
{
    /// <summary>
    /// The trades of a trade list, either oldest first (appended) or newest first (prepended).
    /// </summary>
    public class OrderedTradeCollection : QuickObservableCollection<Trade>
    {
        /// <summary>
        /// Appends the trades in the order given.
        /// </summary>
        public void ForceAddRange(IEnumerable<Trade> trades)
        {
            AddRange(trades);
        }

        /// <summary>
        /// Puts the trades in front, newest first, with one Reset.
        /// </summary>
        public void ForceInsertRange(IEnumerable<Trade> trades)
        {
            CheckReentrancy();
            int index = 0;
            foreach (Trade trade in trades.OrderByDescending(t => t.Date).ToList())
            {
                Items.Insert(index++, trade);
            }
            RaiseReset();
        }
    }
}
