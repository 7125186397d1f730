using System;
using System.Collections.Generic;
using Markers.Communication.Infrastructure.Messages;

namespace Markers.Communication.Infrastructure
{
    /// <summary>
    /// class that is being used for communication in respect of minutely collected data
    /// </summary>
    public class Min1ResponseEventArgs : EventArgs
    {
        // minutely aggregated data, ticker status updates and indicative price information
        public List<Min1Data> Datas { get; protected set; }

        public List<TickerStatusUpdate> StatusUpdates { get; protected set; }

        public List<IndicativePriceRow> IndicativePriceRows { get; protected set; }

        /// <summary>
        /// The first list is stored in Datas even though the parameter is named trades; the lists
        /// are kept by reference.
        /// </summary>
        public Min1ResponseEventArgs(List<Min1Data> trades, List<TickerStatusUpdate> updates, List<IndicativePriceRow> indicativePriceRows)
        {
            Datas = trades;
            StatusUpdates = updates;
            IndicativePriceRows = indicativePriceRows;
        }
    }
}
