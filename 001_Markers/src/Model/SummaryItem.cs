using System;
using Markers.Base;

namespace Markers.Model
{
    /// <summary>
    /// The summary (SV) line of a market item: previous close and P/E from the summary reply, the
    /// day's values from the computed bars, the best offers and the indicative price from the stream.
    /// </summary>
    public class SummaryItem
    {
        public SummaryItem(IStockMarketItem stockMarketItem, decimal prevClose, double peFactor)
        {
            StockMarketItem = stockMarketItem;
            PrevClose = prevClose;
            PPerE = peFactor;
        }

        public IStockMarketItem StockMarketItem { get; private set; }

        public decimal PrevClose { get; private set; }

        public double PPerE { get; private set; }

        public DateTime Date { get; set; }

        public decimal OpenPrice { get; set; }

        public decimal MaxPrice { get; set; }

        public decimal MinPrice { get; set; }

        public decimal LastPrice { get; set; }

        public decimal Volume { get; set; }

        public decimal BidPrice { get; set; }

        public decimal BidVolume { get; set; }

        public decimal AskPrice { get; set; }

        public decimal AskVolume { get; set; }

        public decimal IndicativePrice { get; set; }

        public Trend Trend { get; set; }

        /// <summary>
        /// Last price less the previous close; zero while there is no last price.
        /// </summary>
        public decimal ChangePrice
        {
            get { return LastPrice == 0M ? 0M : LastPrice - PrevClose; }
        }

        public decimal ChangePercent
        {
            get { return PrevClose == 0M ? 0M : ChangePrice / PrevClose * 100M; }
        }
    }
}
