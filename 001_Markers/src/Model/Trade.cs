using System;
using Markers.Base;

namespace Markers.Model
{
    /// <summary>
    /// One trade of a market item, as the stream delivered it; its trend compares it with the item's previous trade.
    /// </summary>
    public class Trade : ITrendProvider
    {
        public Trade(IStockMarketItem stockMarketItem, DateTime date, decimal price, ulong amount)
        {
            StockMarketItem = stockMarketItem;
            Date = date;
            Price = price;
            Amount = amount;
        }

        public IStockMarketItem StockMarketItem { get; private set; }

        public DateTime Date { get; private set; }

        public decimal Price { get; private set; }

        public ulong Amount { get; private set; }

        public Trend Trend { get; set; }
    }
}
