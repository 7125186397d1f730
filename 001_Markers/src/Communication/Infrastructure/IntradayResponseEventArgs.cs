using System;
using System.Collections.Generic;
using Markers.Communication.Infrastructure.Messages;

namespace Markers.Communication.Infrastructure
{
    /// <summary>
    /// .. class, that is used when intraday data is asked for
    /// </summary>
    public class IntradayResponseEventArgs : EventArgs
    {
        public List<TradeRow> Trades { get; protected set; }
        public List<TickerStatusUpdate> StatusUpdates { get; protected set; }

        /// <summary>
        /// Lists are stored as passed, without copies; either may be null.
        /// </summary>
        public IntradayResponseEventArgs(List<TradeRow> trades, List<TickerStatusUpdate> updates)
        {
            Trades = trades;
            StatusUpdates = updates;
        }
    }
}
