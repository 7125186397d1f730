using Markers.Compatibility.Charting;
using System;

namespace Markers.View.Charting
{
    /// <summary>
    /// Tickerr tree buton event arguments
    /// </summary>
    public class TickerTreeEventArgs : EventArgs
    {
        /// <summary>
        /// SelectedTicker
        /// </summary>
        public TickerTreeItem SelectedTicker { get; set; }
    }
}
