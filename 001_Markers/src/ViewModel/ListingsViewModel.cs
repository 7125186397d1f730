/*
 * Abstract base for filterable listing view models that hold a notifying collection of values, a
 * subscription to a broadcasting view model, and lookups that turn logical groups in the data
 * store's market tree into ticker items. Subclasses supply ResetCollection and UpdateCollection,
 * and a filter reset from the base class ends in ResetCollection. Subscribe and Unsubscribe
 * register this instance as a listener on Broadcaster and return false when none is set.
 */
using System.Collections.Generic;
using System.Linq;
using Markers.Base;
using Markers.Compatibility.Charting;
using Markers.Model;
using Markers.Extensions;

namespace Markers.ViewModel
{
    public abstract class ListingsViewModel<T> : FilterableViewModel, IListenerViewModel, IListingsViewModel
    {
        #region Properties

        public string DefaultFilter { get; set; }

        public QuickObservableCollection<T> Values
        {
            get { return values; }
            set
            {
                // Reference comparison, so assigning the same collection again raises no change
                // notification.
                if (values == value)
                    return;

                values = value;

                OnPropertyChanged("Values");
            }
        }

        protected QuickObservableCollection<T> values = new QuickObservableCollection<T>();
        
        public IBroadcastingViewModel Broadcaster { get; set; }

        #endregion

        #region Constructor 
        
        public ListingsViewModel(IEnumerable<TickerItem> defaultFilter = null) : base(defaultFilter)
        {
            // The constructor argument goes only to the base class; DefaultFilter always starts as
            // null.
            DefaultFilter = null;
        }
        #endregion

        #region Method

        public bool Subscribe()
        {
            if (Broadcaster == null)
                return false;

            return Broadcaster.AddListener(this);
        }

        /// <summary>
        /// Detaches from any previous broadcaster first, so this instance listens to one
        /// broadcaster at a time; vm must not be null because AddListener is called on it.
        /// </summary>
        public bool Subscribe(IBroadcastingViewModel vm)
        {
            if (Broadcaster != null)
                Broadcaster.RemoveListener(this);

            Broadcaster = vm;
            return Broadcaster.AddListener(this);
        }

        public bool Unsubscribe()
        {
            if (Broadcaster == null)
                return false;

            return Broadcaster.RemoveListener(this);
        }

        protected override void ResetAffectedElements()
        {
            ResetCollection();
        }

        internal abstract void ResetCollection();
        internal abstract void UpdateCollection(IEnumerable<T> list);

        /// <summary>
        /// Captured once per instance from the shared DataStore singleton.
        /// </summary>
        private Markers.Model.DataStore store = Markers.Model.DataStore.Instance;

        private IEnumerable<TickerItem> GetTickersByMarket(int id, List<InstrumentType> instrumentTypeList)
        {
            var itemList = new List<TickerItem>();
            // Searches only the direct children of MarketStockTree; when no logical group has this
            // id, the result is an empty list.
            var lg = store.MarketStockTree.Children.FirstOrDefault(c => c.Type == InstrumentType.LogicalGroup && c.Id == id) as LogicalGroup;

            if (lg != null)
            {
                foreach (var item in lg.Children)
                {
                    bool isAlreadyAdded = false;
                    // Children in group 2593 (BETa) are listed only when BeTaMarket is requested,
                    // whatever their own Type, and are never added twice.
                    if (item.Group != null && item.Group.Id == 2593)
                    {
                        if (instrumentTypeList.Contains(InstrumentType.BeTaMarket))
                            itemList.Add((item as IStockMarketItem).ToViewModelItem());

                        isAlreadyAdded = true;
                    }

                    // Example: a child of type Stock in group 2593, with Stock but not BeTaMarket
                    // requested, is skipped because the group check above marked it as handled.
                    if (instrumentTypeList.Contains(item.Type) && !isAlreadyAdded)
                        itemList.Add((item as IStockMarketItem).ToViewModelItem());
                }
            }

            return itemList;
        }
        /// <summary>
        /// Overridable entry point that by default forwards to the type-filtered group lookup.
        /// </summary>
        public virtual IEnumerable<TickerItem> GetTickersOf(int indexId, List<InstrumentType> instrumentTypeList)
        {
            return GetTickersByMarket(indexId, instrumentTypeList);
        }

        public virtual IEnumerable<TickerItem> GetTickersByLogicalGroup(int indexId)
        {
            var itemList = new List<TickerItem>();
            var lg = store.MarketStockTree.Children.FirstOrDefault(c => c.Type == InstrumentType.LogicalGroup && c.Id == indexId) as LogicalGroup;

            if (lg != null)
            {
                // Unlike GetTickersByMarket, every child of the group is added with no type
                // filtering.
                foreach (var item in lg.Children)
                    itemList.Add((item as IStockMarketItem).ToViewModelItem());
            }

            return itemList;
        }
        #endregion

    }
}
