/*
 * Carries one strategy signal of a chart to event handlers: the ticker, the strategy name, the
 * interval, the status, the summary item and the time. The constructor sets all of them, and every
 * property stays writable afterwards.
 */
using System;
using Markers.Base;
using Markers.Base.Enums;
using Markers.View.Charting.Core.Trading;

namespace Markers.View.Charting
{
    /// <summary>
    /// A strategy signal of a chart, stamped with the date it was noticed at.
    /// </summary>
    public class StrategyTradeAddedEventArgs : EventArgs
    {
        public string TickerName { get; set; }

        public string StrategyName { get; set; }

        public Interval Interval { get; set; }

        public StrategyStatus Status { get; set; }

        public TradeSummaryItem SummaryItem { get; set; }

        public DateTime DateTime { get; set; }

        /// <summary>
        /// Each argument is stored as given, with no null or range checks, so a null ticker name or
        /// summary item reaches handlers unchanged.
        /// </summary>
        public StrategyTradeAddedEventArgs(string tickerName, string strategyName, Interval interval, StrategyStatus status, TradeSummaryItem summaryItem, DateTime dateTime)
        {
            TickerName = tickerName;
            StrategyName = strategyName;
            Interval = interval;
            Status = status;
            SummaryItem = summaryItem;
            DateTime = dateTime;
        }
    }
}
