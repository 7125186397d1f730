using System;

namespace Markers.Model
{
    /// <summary>
    /// One trade of a market item, as the stream delivered it.
    /// </summary>
    public class Trade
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
    }
}
