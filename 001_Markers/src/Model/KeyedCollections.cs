using System.Collections.ObjectModel;

namespace Markers.Model
{
    /// <summary>
    /// Tickers by Id.
    /// </summary>
    public class KeyedTickerBasedCollection<T> : KeyedCollection<int, T> where T : Ticker
    {
        protected override int GetKeyForItem(T item)
        {
            return item.Id;
        }
    }

    /// <summary>
    /// Market items by Id.
    /// </summary>
    public class KeyedStockMarketItemCollection : KeyedCollection<int, IStockMarketItem>
    {
        protected override int GetKeyForItem(IStockMarketItem item)
        {
            return item.Id;
        }
    }

    /// <summary>
    /// Summary items by the Id of their market item.
    /// </summary>
    public class KeyedSummaryItemCollection : KeyedCollection<int, SummaryItem>
    {
        protected override int GetKeyForItem(SummaryItem item)
        {
            return item.StockMarketItem.Id;
        }
    }
}
