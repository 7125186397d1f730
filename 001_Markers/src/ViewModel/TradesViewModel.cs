/*
 * Shows the trades of the filtered ticker items in an OrderedTradeCollection, appending or
 * inserting new trades according to the TradesOrder setting. ResetAffectedElements sets a title
 * from the single filtered item and reloads all trades from DataStore. ClearCollection and
 * UpdateCollection share one lock, so a clear cannot run in the middle of an update. A volatile
 * flag lets overlapping update calls skip their work instead of waiting.
 */
using System.Collections.Generic;
using System.Linq;
using Markers.Model;
using Markers.View.Charting.UserControls;
using System;
using Markers.Base;
using Markers.Compatibility.Charting;
using Markers.Extensions;

namespace Markers.ViewModel
{
    public class TradesViewModel : ListingsViewModel<Trade>
    {
        #region Fields

        /// <summary>
        /// Guards collection against a concurrent clear and update; isUpdating is read outside this
        /// lock to turn callers away while an update runs.
        /// </summary>
        private readonly object syncUpdating = new object();
        protected volatile bool isUpdating;

        protected OrderedTradeCollection collection = new OrderedTradeCollection();

        protected string title;

        #endregion

        #region Properties

        #region Values

        /// <summary>
        /// Exposes the collection field; assigning a different instance raises PropertyChanged so
        /// that bound views rebind.
        /// </summary>
        public OrderedTradeCollection Values
        {
            get
            {
                return collection;
            }
            set
            {
                if (collection != value)
                {
                    collection = value;
                    OnPropertyChanged("Values");
                }
            }
        }

        #endregion

        #region Title

        /// <summary>
        /// Gets or sets the title for the ListView corresponding to the current assigned StocksMarketItem
        /// </summary>
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                if (title != value)
                {
                    title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        #endregion

        #endregion

        public TradesViewModel()
            : base(null)
        {
            // Update parameters from default settings
            IsVisibleGridLine = DefaultSettings.Instance.TradeListIsVisibleGrid;
            TrendBrushIncreasing = DefaultSettings.Instance.TradeListUpColor;
            TrendBrushStagnating = DefaultSettings.Instance.TradeListStagColor;
            TrendBrushDecreasing = DefaultSettings.Instance.TradeListDownColor;
            FontFamily = DefaultSettings.Instance.TradeListFontFamily;
            FontSize = DefaultSettings.Instance.TradeListFontSize;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one leaves the grid, colors and font at their
        /// base values.
        /// </summary>
        public TradesViewModel(IEnumerable<TickerItem> filter)
            : base(filter)
        {
        }

        protected override void ResetAffectedElements()
        {
            // With exactly one filtered item the title becomes " - " plus its FullName, e.g. a
            // FullName of X gives " - X"; with no items or several it is empty.
            Title = filter.Count == 1 ? string.Format(" - {0}", filter[0].FullName) : string.Empty;
            ResetCollection();
        }

        internal override void ResetCollection()
        {
            IEnumerable<Trade> temp = DataStore.Instance.Trades;
            // Clearing under the lock first makes the reload start from an empty collection
            // instead of duplicating trades.
            ClearCollection();

            UpdateCollection(temp);
        }

        internal void ClearCollection()
        {
            lock (syncUpdating)
            {
                Values.Clear();
            }
        }

        internal override void UpdateCollection(IEnumerable<Trade> list)
        {
            // The flag is checked before the lock is taken: a call that sees an update running
            // returns at once, and its trades are not added. Two calls that both pass the check
            // still run one after the other.
            if (!isUpdating)
                lock (syncUpdating)
                {
                    isUpdating = true;
                    try
                    {
                        // Get all ids which are currently filtered
                        IEnumerable<int> filteredIds = filter.Select(i => i.Id);

                        // Check if the filter is set or there are no ids
                        if (Filter.Count > 0)
                        {
                            // The order is read on every call and the collection is not rebuilt,
                            // so changing the setting affects only trades added afterward; a value
                            // other than these two adds nothing.
                            switch (DefaultSettings.Instance.TradesOrder)
                            {
                                case ListingOrder.Normal:
                                    {
                                        // A trade matches when the Id of its StockMarketItem is
                                        // among the filtered ids.
                                        collection.ForceAddRange(list.Where(i => filteredIds.Contains(i.StockMarketItem.Id)));
                                        break;
                                    }
                                case ListingOrder.Reversed:
                                    {
                                        collection.ForceInsertRange(list.Where(i => filteredIds.Contains(i.StockMarketItem.Id)));
                                        break;
                                    }
                            }
                        }
                    }
                    finally
                    {
                        // Cleared however the update ends, so that a failed one does not block the later ones.
                        isUpdating = false;
                    }
                }
        }
    }
}
