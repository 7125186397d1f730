using System.Collections.Generic;

namespace Markers.Model
{
    /// <summary>
    /// A ticker holding other tickers, in the order they were added.
    /// </summary>
    public abstract class TickerGroup : Ticker
    {
        private readonly List<Ticker> children = new List<Ticker>();

        public IEnumerable<Ticker> Children
        {
            get { return children; }
        }

        public void Add(Ticker ticker)
        {
            children.Add(ticker);
        }

        public void Clear()
        {
            children.Clear();
        }
    }
}
