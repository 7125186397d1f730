using System.Collections.Generic;
using Markers.Compatibility.Charting;
using Markers.Model;
using Offer = Markers.Compatibility.Charting.Offer;
using SummaryItem = Markers.Compatibility.Charting.SummaryItem;

namespace Markers.Extensions
{
    /// <summary>
    /// Simple extensions to simple property convert model into viewmodel.
    /// </summary>
    public static class ModelToViewModelExtension
    {
        /// <summary>
        /// Converting entire enumeration.
        /// </summary>
        /// <param name="source">The enumeration of model items</param>
        /// <returns>The enumeration of viewmodel items</returns>
        public static IEnumerable<SummaryItem> ToViewModelEnum(this IEnumerable<Model.SummaryItem> source)
        {
            var data = new List<SummaryItem>();
            if (source != null)
            {
                foreach (var s in source)
                {
                    data.Add(s.ToViewModelItem());
                }
            }

            return data;
        }

        /// <summary>
        /// Converting model Offer to viewmodel Offer
        /// </summary>
        /// <param name="source">The source offer</param>
        /// <returns>The viewmodel offer</returns>
        public static Offer ToViewModelItem(this Model.Offers.Offer source)
        {
            return new Offer(source.Price, source.Amount, source.Offerers, source.AvailableOffers);
        }

        /// <summary>
        /// Converting model summary item to viewmodel summaryitem
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The converted viewmodel summaryitem</returns>
        public static SummaryItem ToViewModelItem(this Model.SummaryItem source)
        {
            return new SummaryItem(source.StockMarketItem.Id, source.StockMarketItem.FullName, source.PrevClose, source.PPerE)
            {
                AskPrice = source.AskPrice,
                AskVolume = source.AskVolume,
                BidPrice = source.BidPrice,
                BidVolume = source.BidVolume,
                ChangePercent = source.ChangePercent,
                ChangePrice = source.ChangePrice,
                Date = source.Date,
                LastPrice = source.LastPrice,
                IndicativePrice = source.IndicativePrice,
                MaxPrice = source.MaxPrice,
                MinPrice = source.MinPrice,
                OpenPrice = source.OpenPrice,
                Trend = source.Trend,
                Volume = source.Volume,
                IsSuspended = source.StockMarketItem is Instrument ? (source.StockMarketItem as Instrument).IsSuspended : false
            };
        }

        /// <summary>
        /// Converting entire enumeration
        /// </summary>
        /// <param name="source">The enumeration of model stockdata</param>
        /// <returns>The enumeration of viewmodel stockdata</returns>
        public static IList<StockDataItem> ToViewModelItem(this IEnumerable<StockData> source)
        {
            var list = new List<StockDataItem>();

            foreach (StockData sd in source)
            {
                list.Add(sd.ToViewModelItem());
            }

            return list;
        }

        /// <summary>
        /// Converting single item from model item to viewmodel item
        /// </summary>
        /// <param name="sd">The model item</param>
        /// <returns>The viewmodel item</returns>
        public static StockDataItem ToViewModelItem(this StockData sd)
        {
            return new StockDataItem(sd.Date, sd.Open, sd.Close, sd.Low, sd.High, sd.Volume);
        }

        /// <summary>
        /// Converting entire enumeration of tickers.
        /// </summary>
        /// <param name="source">The enumeration of system item</param>
        /// <returns>The enumeration of tickeritem</returns>
        public static IList<TickerItem> ToViewModelItem(this IEnumerable<IStockMarketItem> source)
        {
            var list = new List<TickerItem>();

            foreach (var smi in source)
            {
                list.Add(smi.ToViewModelItem());
            }

            return list;
        }

        /// <summary>
        /// Converting single city from model to viewmodel
        /// </summary>
        /// <param name="smi">The model item</param>
        /// <returns>The viewmodel item</returns>
        public static TickerItem ToViewModelItem(this IStockMarketItem smi)
        {
            var item = new TickerItem();

            item.Currency = smi.Currency;
            item.FullName = smi.FullName;
            item.Id = smi.Id;
            item.TickerName = smi.TickerName;
            item.Type = smi.Type;
            item.ExpirationDate = smi.ExpirationDate;

            if (smi is Ticker && (smi as Ticker).Group != null)
            {
                item.GroupId = (smi as Ticker).Group.Id;
            }

            if (smi is Ticker)
            {
                var ticker = smi as Ticker;
                item.ParentId = ticker.Market == null ? -1 : ticker.Market.Id;
            }

            return item;
        }

        /// <summary>
        /// Converting tickergroup to treeitem
        /// </summary>
        /// <param name="tg">The model item</param>
        /// <returns>The viewmodel tree</returns>
        public static TickerTreeItem ToViewModelTree(this TickerGroup tg)
        {
            TickerTreeItem root = tg.ToViewModelTreeItem();

            foreach (Ticker child in tg.Children)
            {
                TickerTreeItem branch;

                if (child is TickerGroup)
                {
                    branch = (child as TickerGroup).ToViewModelTree();
                }
                else
                {
                    if (child == null)
                    {
                        continue;
                    }

                    branch = child.ToViewModelTreeItem();
                }

                root.Add(branch);
            }

            return root;
        }

        /// <summary>
        /// Converting Ticker to TickerTreeItem
        /// </summary>
        /// <param name="t">The model item</param>
        /// <returns>The viewmodel item</returns>
        public static TickerTreeItem ToViewModelTreeItem(this Ticker t)
        {
            return new TickerTreeItem()
            {
                FullName = t.FullName,
                Id = t.Id,
                TickerName = t.TickerName,
                Type = t.Type
            };
        }
    }
}
