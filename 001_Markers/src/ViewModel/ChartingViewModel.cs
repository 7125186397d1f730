/*
 * Keeps a chart series for one instrument and one Interval in an OrderedStockDataCollection. The
 * series fills from two sources: paging calls (GetAmount, GetRange) that pull bars from the market
 * item's Stocks store, and events (DataUpdated and the DataStore begin, completed and aborted
 * notifications) that append bars and toggle IsBusy and WarningMessage. Changing the market item
 * or the interval clears the collection, so data must be paged in again afterward. Each load also
 * sets the collection's IsSuspended, LastUpdateHistorical and FirstLoadNotFinished flags.
 * Broadcaster links it to the main view model's listener list, and the adapter saves and restores
 * interval, data count and viewport.
 */
using System;
using System.Linq;
using System.Windows;
using Markers.Base;
using Markers.Model;
using Markers.Base.Extensions;
using Markers.Compatibility.Charting;
using Markers.Extensions;
using Markers.ViewModel.Infrastructure.Resources;
using Markers.View.Charting.Extensions;
using Markers.Persistency;
using Markers.Communication;
using Markers.Model.Infrastructure;

namespace Markers.ViewModel
{
    public class ChartingViewModel : PerItemViewModel, IListenerViewModel, IPersistencyAdapterProvider<ChartingViewModel.PersistencyAdapter>
    {
        /// <summary>
        /// Only the StockDataCollection setter replaces this instance; the loaders and
        /// GetInitialRange change the same instance in place through Clear and ForceAddRange.
        /// </summary>
        protected OrderedStockDataCollection stockDataCollection = new OrderedStockDataCollection();
        protected Interval interval = Interval.Daily;
        private Trade lastTrade = null;
        protected string intervalName = null;
        protected string warningMessage;

        /// <summary>
        /// Holds the DataCount saved in a previous session, filled by RestoreFromAdapter; the live
        /// count comes from DataCount instead.
        /// </summary>
        private int oldDataCount;
        private bool isActive;
        private bool isBusy;
        /// <summary>
        /// Set by GetAmount when it is called for a first load. The next DataUpdated for the
        /// current interval clears it together with the collection's FirstLoadNotFinished flag, and
        /// either GetRange overload resets it to false.
        /// </summary>
        private bool firstLoad;
        private int? firstLoadTake;
        private int? firstLoadCount;

        public ChartingViewModel()
        {
            Adapter = new PersistencyAdapter();
            IntervalShortName = interval.FriendlyNameShort();
            // These handlers are attached to the DataStore singleton and are detached in
            // Cleanup.
            DataStore.Instance.GetDataAborted += Instance_GetDataAborted;
            DataStore.Instance.GetDataCompleted += Instance_GetDataCompleted;
            DataStore.Instance.BeginGetData += Instance_BeginGetData;
        }

        /// <summary>
        /// Marks the view busy only for requests that match this item's ticker and current
        /// interval; requests for other tickers or intervals are ignored.
        /// </summary>
        private void Instance_BeginGetData(object sender, GetDataEventArgs e)
        {
            if (e != null && MarketItem != null && e.TickerName == MarketItem.TickerName && e.Interval == Interval)
            {
                IsBusy = true;
            }
        }

        private void Instance_GetDataCompleted(object sender, GetDataEventArgs e)
        {
            // IsBusy is cleared for every completion event whatever its ticker, while the warning
            // is cleared only for this item's ticker and interval. The same handler also listens
            // to the market item's Stocks.GetCompleted.
            IsBusy = false;
            if (e != null && MarketItem != null && e.TickerName == MarketItem.TickerName && e.Interval == Interval)
            {
                WarningMessage = string.Empty;
            }
        }

        private void Instance_GetDataAborted(object sender, GetDataAbortedEventArgs e)
        {
            // Busy is cleared for every aborted request here too. The warning text is set only for
            // the two listed warning types, and any other type keeps the previous message.
            IsBusy = false;
            if (MarketItem != null && e.TickerName == MarketItem.TickerName && e.Interval == Interval)
            {
                if (e.Type == GetDataWarningType.InsufficientPermission)
                {
                    WarningMessage = UIMessages.WarningMessage_InsufficientPermission;
                }
                else if (e.Type == GetDataWarningType.NotSupportedInterval)
                {
                    WarningMessage = UIMessages.WarningMessage_NotSupportedInterval;
                }
            }
        }

        public PersistencyAdapter Adapter
        {
            get;
            set;
        }

        public OrderedStockDataCollection StockDataCollection
        {
            get { return stockDataCollection; }
            set
            {
                if (stockDataCollection != value)
                {
                    stockDataCollection = value;
                    OnPropertyChanged("StockDataCollection");
                }
            }
        }

        public Trade LastTrade
        {
            get { return lastTrade; }
            set
            {
                if (lastTrade != value)
                {
                    lastTrade = value;
                    OnPropertyChanged("LastTrade");
                }
            }
        }

        /// <summary>
        /// Counts only bars dated before the server's current day, so bars from today are left out;
        /// UpdateAdapter saves this value as the adapter's DataCount.
        /// </summary>
        public int DataCount
        {
            get
            {
                return StockDataCollection.Where(s => s.Date.Date < ServerDate).ToList().Count;
            }
        }

        /*
         * Get the date of the server, even if not connected
         */
        public DateTime ServerDate
        {
            get
            {
                // Falls back to the local machine date when the communication layer has no server
                // date; in both cases the time of day is dropped.
                return CommunicationManager.Instance.ServerDate == null ? DateTime.Now.Date : CommunicationManager.Instance.ServerDate.Value.Date;
            }
        }

        public Interval Interval
        {
            get { return interval; }
            set
            {
                if (interval != value)
                {
                    interval = value;
                    // Clearing happens before the property-changed notification, so anything
                    // reacting to Interval finds an empty collection and must reload bars for the
                    // new interval. With no market item there is nothing to clear.
                    if (marketItem != null)
                    {
                        GetInitialRange();
                    }
                    IntervalShortName = interval.FriendlyNameShort();
                    OnPropertyChanged("Interval");
                }
            }
        }

        public string IntervalShortName
        {
            get { return intervalName; }
            set
            {
                if (intervalName != value)
                {
                    intervalName = value;
                    OnPropertyChanged("IntervalShortName");
                }
            }
        }

        public string WarningMessage
        {
            get
            {
                return warningMessage;
            }
            set
            {
                // Unlike the other setters, this one raises a change notification even when the
                // value is unchanged.
                warningMessage = value;
                OnPropertyChanged("WarningMessage");
            }
        }

        public IBroadcastingViewModel Broadcaster { get; set; }

        public int OldDataCount
        {
            get
            {
                return oldDataCount;
            }
            set
            {
                if (oldDataCount != value)
                {
                    oldDataCount = value;
                    OnPropertyChanged("OldDataCount");
                }
            }
        }

        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    OnPropertyChanged("IsActive");
                }
            }
        }

        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        public float ViewportMin { get; set; }
        public float ViewportMax { get; set; }

        public int PlanningAreaCount { get; set; }

        public float ViewportSize { get; set; }

        protected override void UpdateMarketItem(IStockMarketItem newValue)
        {
            // Handlers are detached from the old item before the swap, so events from the
            // previously shown instrument no longer append bars here.
            if (marketItem != null)
            {
                marketItem.Stocks.DataUpdated -= Stocks_DataUpdated;
                marketItem.Stocks.GetCompleted -= Instance_GetDataCompleted;
            }
            marketItem = newValue;
            if (marketItem != null)
            {
                marketItem.Stocks.DataUpdated += Stocks_DataUpdated;
                marketItem.Stocks.GetCompleted += Instance_GetDataCompleted;
                // The new item starts with an empty series; bars arrive only after a later
                // GetAmount or GetRange call or a DataUpdated event.
                GetInitialRange();
            }
        }

        /// <summary>
        /// Empties the series and marks it as live rather than historical until the next load
        /// decides otherwise.
        /// </summary>
        private void GetInitialRange()
        {
            StockDataCollection.Clear();
            StockDataCollection.LastUpdateHistorical = false;
        }

        private void Stocks_DataUpdated(object sender, StockDataUpdatedEventArgs e)
        {
            // Updates for other intervals of the same instrument are ignored.
            if (Interval == e.Interval)
            {
                if (firstLoad)
                {
                    StockDataCollection.FirstLoadNotFinished = false;
                    firstLoad = false;
                }
                // Only the newest bar in the change set decides the historical flag. A bar dated
                // before today's local date marks the series historical. A bar from today marks it
                // live and, when the sender's item is an Instrument, also refreshes LastTrade.
                StockData lastStockData = e.ChangeSet.LastOrDefault();
                if (lastStockData != null)
                {
                    if (lastStockData.Date < DateTime.Today)
                    {
                        StockDataCollection.LastUpdateHistorical = true;
                    }
                    else
                    {
                        StockDataCollection.LastUpdateHistorical = false;
                        if (sender is MarketItemStocks && (sender as MarketItemStocks).StockMarketItem is Instrument)
                        {
                            var ii = (sender as MarketItemStocks).StockMarketItem as Instrument;
                            if (ii != null)
                            {
                                LastTrade = ii.LastTrade;
                            }
                        }
                    }
                }
                // The change set is appended even when it is empty, and DisableUI is then
                // released.
                StockDataCollection.ForceAddRange(e.ChangeSet.ToViewModelItem());
                DisableUI = false;
            }
        }

        /// <summary>
        /// Converts an interval to its length in ticks, which the loaders use as a staleness
        /// margin. Monthly is counted as 30 days, and any interval not listed falls back to one
        /// minute.
        /// </summary>
        private Int64 GetIntervalInTicks(Interval interval)
        {
            switch (interval)
            {
                case Interval.Intra1:
                    return TimeSpan.FromMinutes(1).Ticks;
                case Interval.Intra5:
                    return TimeSpan.FromMinutes(5).Ticks;
                case Interval.Intra10:
                    return TimeSpan.FromMinutes(10).Ticks;
                case Interval.Intra15:
                    return TimeSpan.FromMinutes(15).Ticks;
                case Interval.Intra30:
                    return TimeSpan.FromMinutes(30).Ticks;
                case Interval.Intra60:
                    return TimeSpan.FromHours(1).Ticks;
                case Interval.Intra2H:
                    return TimeSpan.FromHours(2).Ticks;
                case Interval.Intra4H:
                    return TimeSpan.FromHours(4).Ticks;
                case Interval.Intra6H:
                    return TimeSpan.FromHours(6).Ticks;
                case Interval.Intra8H:
                    return TimeSpan.FromHours(8).Ticks;
                case Interval.Daily:
                    return TimeSpan.FromDays(1).Ticks;
                case Interval.Weekly:
                    return TimeSpan.FromDays(7).Ticks;
                case Interval.Monthly:
                    return TimeSpan.FromDays(30).Ticks;
            }
            return TimeSpan.FromMinutes(1).Ticks;
        }

        /// <summary>
        /// Loads the bars between from and to for the current interval and appends them. It
        /// requires MarketItem to be set, and it ends any pending first-load state.
        /// </summary>
        public void GetRange(DateTime from, DateTime to)
        {
            firstLoad = false;
            Boolean isSuspended;
            var values = marketItem.Stocks.TryGetRange(out isSuspended, interval, from, to);
            if (isSuspended)
            {
                // The suspended state is written to both the collection and DisableUI in one
                // assignment.
                StockDataCollection.IsSuspended = DisableUI = true;
            }
            else
            {
                StockDataCollection.IsSuspended = DisableUI = false;
            }
            // Worked case with Intra5 and a server time of 10:07: the cutoff is 10:02. A last bar
            // at 10:00 is older than the cutoff, so the series is flagged historical; a last bar
            // at 10:05 keeps it live. With no values the series counts as live.
            if (values.Count() > 0 && values.LastOrDefault().Date.Ticks < (CommunicationManager.Instance.ServerDate ?? DateTime.Now).Ticks - GetIntervalInTicks(Interval))
            {
                StockDataCollection.LastUpdateHistorical = true;
            }
            else
            {
                StockDataCollection.LastUpdateHistorical = false;
            }
            StockDataCollection.ForceAddRange(values.ToViewModelItem());
        }

        /// <summary>
        /// Works like the two-argument overload but loads every bar from from onward.
        /// </summary>
        public void GetRange(DateTime from)
        {
            firstLoad = false;
            Boolean isSuspended;
            var values = marketItem.Stocks.TryGetRange(out isSuspended, interval, from);
            if (isSuspended)
            {
                StockDataCollection.IsSuspended = DisableUI = true;
            }
            else
            {
                StockDataCollection.IsSuspended = DisableUI = false;
            }
            if (values.Count() > 0 && values.LastOrDefault().Date.Ticks < (CommunicationManager.Instance.ServerDate ?? DateTime.Now).Ticks - GetIntervalInTicks(Interval))
            {
                StockDataCollection.LastUpdateHistorical = true;
            }
            else
            {
                StockDataCollection.LastUpdateHistorical = false;
            }
            StockDataCollection.ForceAddRange(values.ToViewModelItem());
        }

        /// <summary>
        /// Loads up to take bars for the current interval after skipping skip of them. The call
        /// does nothing when no market item is set.
        /// </summary>
        public void GetAmount(int skip, int take, bool firstLoad)
        {
            if (marketItem != null)
            {
                // Records whether this call is a first load, so that a later DataUpdated can mark
                // that load finished.
                this.firstLoad = firstLoad;
                firstLoadTake = take;
                Boolean isSuspended;
                var values = marketItem.Stocks.TryGetAmount(out isSuspended, interval, skip, take);

                if (isSuspended)
                {
                    StockDataCollection.IsSuspended = DisableUI = true;
                }
                else
                {
                    StockDataCollection.IsSuspended = DisableUI = false;
                }
                int valuesCount = values.Count();
                // Bars are applied when some arrived, or when the store reports the historical
                // data for this interval as finalized even though none arrived.
                if (valuesCount > 0 || marketItem.Stocks.IsHistoricalDataFinalized(interval))
                {
                    if (valuesCount > 0 && values.LastOrDefault().Date.Ticks < (CommunicationManager.Instance.ServerDate ?? DateTime.Now).Ticks - GetIntervalInTicks(Interval)) // Add some margin time (1 interval) to avoid side effects of timezones subtleties between client and server 
                    {
                        StockDataCollection.LastUpdateHistorical = true;
                    }
                    else
                    {
                        StockDataCollection.LastUpdateHistorical = false;
                    }
                    // A first load that returns fewer bars than requested is marked unfinished.
                    // For example, take 200 with 150 returned sets FirstLoadNotFinished and
                    // records 150, while 200 returned clears the flag.
                    if (firstLoad && valuesCount<take)
                    {
                        StockDataCollection.FirstLoadNotFinished = true;
                        firstLoadCount = valuesCount;
                    }
                    else
                    {
                        StockDataCollection.FirstLoadNotFinished = false;
                    }
                    StockDataCollection.ForceAddRange(values.ToViewModelItem());
                }
                else
                {
                    // When nothing came back and the history is not finalized, only the listed
                    // coarser intervals still pass the empty result to ForceAddRange; other
                    // intervals leave the collection untouched.
                    if (valuesCount == 0)
                    {
                        if (interval == Interval.Weekly ||
                            interval == Interval.Monthly ||
                            interval == Interval.Intra4H ||
                            interval == Interval.Intra8H ||
                            interval == Interval.Intra6H ||
                            interval == Interval.Intra2H)
                        {
                            StockDataCollection.ForceAddRange(values.ToViewModelItem());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the broadcaster, used here as a MainViewModel, to pause background computing;
        /// nothing happens when no broadcaster is set.
        /// </summary>
        public void SuspendBackgroundComputing()
        {
            if (Broadcaster != null)
            {
                (Broadcaster as MainViewModel).RequestSuspendOnComputing();
            }
        }

        /// <summary>
        /// Counterpart of SuspendBackgroundComputing: asks the same MainViewModel to resume
        /// background computing.
        /// </summary>
        public void RestoreBackgroundComputing()
        {
            if (Broadcaster != null)
            {
                (Broadcaster as MainViewModel).RequestRestoreOnComputing();
            }
        }


        /// <summary>
        /// Registers again with the current broadcaster. It returns false when no broadcaster is
        /// set, and otherwise the result of AddListener.
        /// </summary>
        public Boolean Subscribe()
        {
            if (Broadcaster == null)
            {
                return false;
            }

            return Broadcaster.AddListener(this);
        }

        /// <summary>
        /// Moves this listener to vm. It is removed from any previous broadcaster first, so it does
        /// not stay registered on the old one.
        /// </summary>
        public Boolean Subscribe(IBroadcastingViewModel vm)
        {
            if (Broadcaster != null)
            {
                Broadcaster.RemoveListener(this);
            }

            Broadcaster = vm;
            return Broadcaster.AddListener(this);
        }

        /// <summary>
        /// Returns false when no broadcaster is set. The Broadcaster reference itself is kept after
        /// removal.
        /// </summary>
        public Boolean Unsubscribe()
        {
            if (Broadcaster == null)
            {
                return false;
            }

            return Broadcaster.RemoveListener(this);
        }

        /// <summary>
        /// Detaches the market item's events and the DataStore subscriptions made in the
        /// constructor.
        /// </summary>
        public void Cleanup()
        {
            DataStore.Instance.GetDataAborted -= Instance_GetDataAborted;
            DataStore.Instance.GetDataCompleted -= Instance_GetDataCompleted;
            DataStore.Instance.BeginGetData -= Instance_BeginGetData;
            if (marketItem != null)
            {
                marketItem.Stocks.DataUpdated -= Stocks_DataUpdated;
                marketItem.Stocks.GetCompleted -= Instance_GetDataCompleted;
            }
        }

        /// <summary>
        /// Builds the snapshot for saving. PlanningAreaCount is the empty space past the last bar:
        /// ViewportMax 120 with 100 bars gives 20, with any fraction truncated. ViewportSize is the
        /// visible width: 30 to 120 gives 90.
        /// </summary>
        public override void UpdateAdapter()
        {
            Adapter.MarketItem = MarketItem;
            Adapter.PersistencyId = PersistencyId.ToString();
            Adapter.Interval = Interval;
            Adapter.DataCount = DataCount;
            Adapter.PlanningAreaCount = (int)(ViewportMax - StockDataCollection.Count);
            Adapter.ViewportSize = ViewportMax - ViewportMin;
        }

        /// <summary>
        /// Interval is restored before MarketItem, and the saved DataCount becomes OldDataCount
        /// rather than a live count. The adapter that was read is then replaced with a fresh one.
        /// </summary>
        public override void RestoreFromAdapter()
        {
            PersistencyId = new Guid(Adapter.PersistencyId);
            Interval = Adapter.Interval;
            MarketItem = Adapter.MarketItem;
            OldDataCount = Adapter.DataCount;
            PlanningAreaCount = Adapter.PlanningAreaCount;
            ViewportSize = Adapter.ViewportSize;
            Adapter = new PersistencyAdapter();
        }

        /// <summary>
        /// Serializable state added on top of the base adapter's market item and id. UpdateAdapter
        /// writes each SerializationTarget property and RestoreFromAdapter reads it back.
        /// </summary>
        public class PersistencyAdapter : PerItemViewModel.PersistencyAdapter
        {
            [SerializationTarget]
            public Interval Interval { get; set; }

            [SerializationTarget]
            public int DataCount { get; set; }

            [SerializationTarget]
            public float ViewportSize { get; set; }

            [SerializationTarget]
            public int PlanningAreaCount { get; set; }
        }
    }
}
