/*
 * Carries a newly added trade to event handlers: the ticker and strategy names, the interval, the
 * strategy status and a trade summary.
 */
using System;
using Markers.Base;
using Markers.Base.Enums;

namespace Markers.View.Charting.Core.Trading
{
    public class TradeAddedEventArgs : EventArgs
    {
        public string TickerName
        {
            get;
            set;
        }        
        
        public string StrategyName
        {
            get;
            set;
        }

        public Interval Interval
        {
            get;
            set;
        }

        public StrategyStatus Status
        {
            get;
            set;
        }

        public TradeSummaryItem SummaryItem
        {
            get;
            set;
        }

        public TradeAddedEventArgs(string tickerName, string strtegyName, Interval interval, StrategyStatus status, TradeSummaryItem tsi)
        {
            TickerName = tickerName;
            StrategyName = strtegyName;
            Interval = interval;
            Status = status;
            // This stores the value returned by TradeSummaryItem.Copy(tsi), not the caller's tsi
            // instance itself.
            SummaryItem = TradeSummaryItem.Copy(tsi);
        }            
    }
}
