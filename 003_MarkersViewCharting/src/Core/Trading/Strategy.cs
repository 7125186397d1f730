/*
 * Backtests a trading strategy on the candles of one chart group and keeps the results for the
 * views and the group's price panel. Adding, editing or deleting conditions and filters, and
 * changing any calculation setting, all reach ScheduleUpdate, which queues one background Update
 * on the group's dispatcher. Update refreshes the indicators, Calculate walks the candles once and
 * fills Trades, TradeSummaryCollection and the stop lines, and UpdateAggregatedResult sums the
 * closed trades. Open, Close, FirstStop and NextStop share the running total and the current stop
 * that Calculate carries from candle to candle. Draw paints the markers from Trades, and the
 * adapter methods copy settings and conditions to and from a serializable PersistencyAdapter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;
using Markers.Base.Enums;
using Markers.Compatibility.Charting;
using Markers.Persistency;
using Markers.View.Charting.Core.Trading.StrategyIndicators;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;

namespace Markers.View.Charting.Core.Trading
{
    /// <summary>
    /// A trading strategy tested on the candles of one chart group. Each candle inside the trading
    /// windows is evaluated in date order: an open position is checked against its stop during
    /// the candle and against its close conditions at the candle's close (both only inside the
    /// close window); with no position open, the long and short open conditions are checked at the
    /// close (only inside the open window; a candle on which both hold opens nothing). Conditions
    /// of one group number must all hold, and one holding group is enough. A signal is carried out
    /// at the open of the next candle, a stop at its level (or at the candle's open when it opened
    /// beyond it), so the prices of a trade do not change while the last candle forms. Every
    /// recalculation rebuilds Trades, TradeSummaryCollection, the stop lines and AggregatedResult;
    /// on live updates a trade opened or closed on the last candle raises TradeAdded.
    /// </summary>
    public class Strategy : INotifyPropertyChanged, IPersistencyAdapterProvider<Strategy.PersistencyAdapter>
    {
        /// <summary>
        /// MenuItem tag that adds a candle-shape condition; any other tag adds an indicator
        /// condition.
        /// </summary>
        private const string ShapeConditionOption = "Shape";

        /// <summary>
        /// The group whose ChartingSource, MainChart panel, Dispatcher, CurrentInterval and
        /// ActiveTicker the strategy reads; it is fixed for the strategy's lifetime.
        /// </summary>
        private readonly ChartGroup chartGroup;
        /// <summary>
        /// The group's price panel, which gets this strategy as its Strategy and is redrawn after
        /// updates. CreateIndicatorsAndSeries reads it from the group again.
        /// </summary>
        private ComplexChartPanel panel;
        /// <summary>
        /// The candle collection every condition, filter and indicator was built on. Update
        /// compares it by reference with the group's current ChartingSource, and a different source
        /// makes it rebuild them all.
        /// </summary>
        private OrderedStockDataCollection itemsSource;
        /// <summary>
        /// Stop lines on the price panel; null until CreateIndicatorsAndSeries creates it. Every
        /// use checks for null, so trades are still calculated without it.
        /// </summary>
        private StopLevelSeries stopLevelSeries;

        // Indicators whose values at the open candle are written into each trade summary.
        private StrategyADX adx14, adx5;
        /// <summary>
        /// Built in pairs with periods 14 and 5 by CreateSummaryIndicators and null before that,
        /// which ValueAt, ReadIndicators and UpdateIndicatorValues allow for.
        /// </summary>
        private StrategyATR atr14, atr5;
        private StrategyRSI rsi14, rsi5;

        /// <summary>
        /// True while a background Update is queued, so that further changes in the meantime do not
        /// queue a second one.
        /// </summary>
        private bool isUpdateScheduled;
        /// <summary>
        /// Asks the next Update to recompute the indicators from the first candle instead of
        /// continuing them. It starts true, is set by ScheduleUpdate, CreateSummaryIndicators and
        /// an empty source, and is cleared by UpdateIndicators.
        /// </summary>
        private bool isFullUpdateNeeded = true;
        /// <summary>
        /// Whether the last Calculate ran on a non-empty source. A live update raises TradeAdded
        /// only when this held both before and after it, so the first calculation on a new or empty
        /// source raises nothing.
        /// </summary>
        private bool isCalculated;

        /// <summary>
        /// Raised around every recalculation, BeginUpdate before the indicators are refreshed and
        /// EndUpdate after AggregatedResult is set, whether or not there are candles.
        /// </summary>
        public event EventHandler<EventArgs> BeginUpdate;
        public event EventHandler<EventArgs> EndUpdate;
        /// <summary>
        /// Raised only by live updates, once per open or close on the last candle that the previous
        /// calculation did not have.
        /// </summary>
        public event EventHandler<TradeAddedEventArgs> TradeAdded;

        #region Properties

        /// <summary>
        /// Plain property without change notification; it is passed in TradeAdded events and saved
        /// by UpdateAdapter.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Condition lists. Within a list, the group number of each item splits it into
        /// alternatives (see IsConditionMet). Items join only through AddItem, so their
        /// PropertyChanged and Deleted events are subscribed.
        /// </summary>
        public ObservableCollection<StrategyItem> LongOpenStrategyItems { get; private set; }
        public ObservableCollection<StrategyItem> LongCloseStrategyItems { get; private set; }
        public ObservableCollection<StrategyItem> ShortOpenStrategyItems { get; private set; }
        public ObservableCollection<StrategyItem> ShortCloseStrategyItems { get; private set; }

        /// <summary>
        /// Filters a new position must pass, on every candle.
        /// </summary>
        public ObservableCollection<FiltrationCloudIndicatorItem> FiltrationIndicators { get; private set; }

        /// <summary>
        /// Filters a new position must pass inside the cloud filter open window, and a close by
        /// condition inside the cloud filter close window. Stops are never filtered.
        /// </summary>
        public ObservableCollection<FiltrationCloudIndicatorItem> FiltrationCloudIndicators { get; private set; }

        /// <summary>
        /// One item per trade in date order; the last one is still open when its CloseId is -1.
        /// The same instance is refilled on each recalculation.
        /// </summary>
        public ObservableCollection<TradeSummaryItem> TradeSummaryCollection { get; private set; }

        /// <summary>
        /// Every open and close in date order, for the candle colouring of the price series.
        /// </summary>
        public List<TradeItem> Trades { get; private set; }

        /// <summary>
        /// The same instance for the strategy's lifetime; UpdateAggregatedResult overwrites its
        /// fields in place.
        /// </summary>
        public AggregatedResult AggregatedResult { get; private set; }

        /// <summary>
        /// Index of the last candle inside the trading windows, -1 when there is none.
        /// </summary>
        public int EndId { get; private set; }

        /// <summary>
        /// Starting equity, one million by default. Volumes are sized from it plus the results of
        /// the trades closed so far.
        /// </summary>
        private double seedMoney;
        public double SeedMoney
        {
            get { return seedMoney; }
            // Like every calculation setting, an equal value does nothing; a new value raises
            // PropertyChanged and queues a recalculation.
            set { SetAndRecalculate(ref seedMoney, value, "SeedMoney"); }
        }

        private decimal commission;
        /// <summary>
        /// Cost of one trade, subtracted from its total.
        /// </summary>
        public decimal Commission
        {
            get { return commission; }
            set { SetAndRecalculate(ref commission, value, "Commission"); }
        }

        private StopType stopType;
        public StopType StopType
        {
            get { return stopType; }
            set
            {
                // StopHelper is derived from StopType, so its change is announced too, but only
                // when the value really changed.
                if (SetAndRecalculate(ref stopType, value, "StopType"))
                {
                    OnPropertyChanged("StopHelper");
                }
            }
        }

        private decimal stopValue;
        /// <summary>
        /// Distance of a fixed or trailing stop, its percent, the Donchian candle count, or the ATR
        /// multiple of the super trend stop.
        /// </summary>
        public decimal StopValue
        {
            get { return stopValue; }
            set { SetAndRecalculate(ref stopValue, value, "StopValue"); }
        }

        private decimal stopValue2;
        /// <summary>
        /// ATR period of the super trend stop.
        /// </summary>
        public decimal StopValue2
        {
            get { return stopValue2; }
            set { SetAndRecalculate(ref stopValue2, value, "StopValue2"); }
        }

        private bool isTrailingStopPercent;
        public bool IsTrailingStopPercent
        {
            get { return isTrailingStopPercent; }
            set
            {
                // IsTrailingStopPercent also decides which fields StopHelper shows, hence the
                // second notification.
                if (SetAndRecalculate(ref isTrailingStopPercent, value, "IsTrailingStopPercent"))
                {
                    OnPropertyChanged("StopHelper");
                }
            }
        }

        /// <summary>
        /// Which stop parameter fields the view shows for the current stop type.
        /// </summary>
        public StopHelper StopHelper
        {
            // Computed from the two settings on every read, so it needs no field; its
            // PropertyChanged comes from the StopType and IsTrailingStopPercent setters.
            get { return StopHelper.GetStopHelper(StopType, IsTrailingStopPercent); }
        }

        private StopRisk stopRisk;
        /// <summary>
        /// How the volume of a trade is set: one piece, as many as the equity buys, FixVolume
        /// pieces, or as many as keep the loss at the stop within RiskPercent of the equity.
        /// </summary>
        public StopRisk StopRisk
        {
            get { return stopRisk; }
            set { SetAndRecalculate(ref stopRisk, value, "StopRisk"); }
        }

        /// <summary>
        /// Pieces per trade under StopRisk.FixPiece; 1 by default.
        /// </summary>
        private int fixVolume;
        public int FixVolume
        {
            get { return fixVolume; }
            set { SetAndRecalculate(ref fixVolume, value, "FixVolume"); }
        }

        /// <summary>
        /// Percent of the equity that may be lost at the stop under StopRisk.CapitalPercent; 1 by
        /// default. Example: equity 1,000,000, RiskPercent 1 and a stop 20 away give 10,000 / 20 =
        /// 500 pieces.
        /// </summary>
        private decimal riskPercent;
        public decimal RiskPercent
        {
            get { return riskPercent; }
            set { SetAndRecalculate(ref riskPercent, value, "RiskPercent"); }
        }

        private bool isDrawCandle;
        /// <summary>
        /// When set, the price series colours its candles by the position they are in.
        /// </summary>
        public bool IsDrawCandle
        {
            get { return isDrawCandle; }
            // Display-only settings go through SetAndRedraw: the panel is redrawn but no trade is
            // recalculated.
            set { SetAndRedraw(ref isDrawCandle, value, "IsDrawCandle"); }
        }

        /// <summary>
        /// Brushes for the markers Draw paints: long opens, short opens, and every close
        /// (PositionWithoutCandleColor). They are saved as strings through the adapter.
        /// </summary>
        private SolidColorBrush positionWithoutCandleColor;
        public SolidColorBrush PositionWithoutCandleColor
        {
            get { return positionWithoutCandleColor; }
            set { SetAndRedraw(ref positionWithoutCandleColor, value, "PositionWithoutCandleColor"); }
        }

        private SolidColorBrush openLongCandleColor;
        public SolidColorBrush OpenLongCandleColor
        {
            get { return openLongCandleColor; }
            set { SetAndRedraw(ref openLongCandleColor, value, "OpenLongCandleColor"); }
        }

        private SolidColorBrush openShortCandleColor;
        public SolidColorBrush OpenShortCandleColor
        {
            get { return openShortCandleColor; }
            set { SetAndRedraw(ref openShortCandleColor, value, "OpenShortCandleColor"); }
        }

        /// <summary>
        /// Inclusive date range in which new positions may be signalled. The close window below
        /// limits stops and close conditions; Calculate visits only the candles between the
        /// earliest start and the latest end of the two.
        /// </summary>
        private DateTime startOpenTradingTime;
        public DateTime StartOpenTradingTime
        {
            get { return startOpenTradingTime; }
            set { SetAndRecalculate(ref startOpenTradingTime, value, "StartOpenTradingTime"); }
        }

        private DateTime endOpenTradingTime;
        public DateTime EndOpenTradingTime
        {
            get { return endOpenTradingTime; }
            set { SetAndRecalculate(ref endOpenTradingTime, value, "EndOpenTradingTime"); }
        }

        private DateTime startCloseTradingTime;
        public DateTime StartCloseTradingTime
        {
            get { return startCloseTradingTime; }
            set { SetAndRecalculate(ref startCloseTradingTime, value, "StartCloseTradingTime"); }
        }

        private DateTime endCloseTradingTime;
        public DateTime EndCloseTradingTime
        {
            get { return endCloseTradingTime; }
            set { SetAndRecalculate(ref endCloseTradingTime, value, "EndCloseTradingTime"); }
        }

        /// <summary>
        /// Inside the cloud filter open window an open signal must also pass
        /// FiltrationCloudIndicators; outside it those filters are not consulted.
        /// </summary>
        private DateTime cloudFilterStartOpenTradingTime;
        public DateTime CloudFilterStartOpenTradingTime
        {
            get { return cloudFilterStartOpenTradingTime; }
            set { SetAndRecalculate(ref cloudFilterStartOpenTradingTime, value, "CloudFilterStartOpenTradingTime"); }
        }

        private DateTime cloudFilterEndOpenTradingTime;
        public DateTime CloudFilterEndOpenTradingTime
        {
            get { return cloudFilterEndOpenTradingTime; }
            set { SetAndRecalculate(ref cloudFilterEndOpenTradingTime, value, "CloudFilterEndOpenTradingTime"); }
        }

        /// <summary>
        /// Same rule for closes by condition inside the cloud filter close window.
        /// </summary>
        private DateTime cloudFilterStartCloseTradingTime;
        public DateTime CloudFilterStartCloseTradingTime
        {
            get { return cloudFilterStartCloseTradingTime; }
            set { SetAndRecalculate(ref cloudFilterStartCloseTradingTime, value, "CloudFilterStartCloseTradingTime"); }
        }

        private DateTime cloudFilterEndCloseTradingTime;
        public DateTime CloudFilterEndCloseTradingTime
        {
            get { return cloudFilterEndCloseTradingTime; }
            set { SetAndRecalculate(ref cloudFilterEndCloseTradingTime, value, "CloudFilterEndCloseTradingTime"); }
        }

        /// <summary>
        /// Serializable snapshot of the strategy. UpdateAdapter fills it, RestoreFromAdapter reads
        /// it, and Update saves and reloads it when the data source changes.
        /// </summary>
        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }

        #endregion

        /// <summary>
        /// Every window starts unlimited, so a new strategy tests all candles, new ones included.
        /// The strategy becomes the one the group's price panel draws.
        /// </summary>
        public Strategy(ChartGroup chartGroup)
        {
            this.chartGroup = chartGroup;
            // A fresh adapter, so UpdateAdapter and RestoreItemsFromAdapter always have one to
            // work on.
            Adapter = new PersistencyAdapter();

            LongOpenStrategyItems = new ObservableCollection<StrategyItem>();
            LongCloseStrategyItems = new ObservableCollection<StrategyItem>();
            ShortOpenStrategyItems = new ObservableCollection<StrategyItem>();
            ShortCloseStrategyItems = new ObservableCollection<StrategyItem>();
            FiltrationIndicators = new ObservableCollection<FiltrationCloudIndicatorItem>();
            FiltrationCloudIndicators = new ObservableCollection<FiltrationCloudIndicatorItem>();
            TradeSummaryCollection = new ObservableCollection<TradeSummaryItem>();
            Trades = new List<TradeItem>();
            AggregatedResult = new AggregatedResult();
            // No candle has been walked yet.
            EndId = -1;

            // Defaults are assigned to the fields, not the properties, so construction raises no
            // PropertyChanged and queues no recalculation.
            seedMoney = 1000000;
            fixVolume = 1;
            riskPercent = 1;
            isDrawCandle = true;
            positionWithoutCandleColor = new SolidColorBrush(Colors.Gray);
            openLongCandleColor = new SolidColorBrush(Colors.Green);
            openShortCandleColor = new SolidColorBrush(Colors.Red);
            startOpenTradingTime = startCloseTradingTime = DateTime.MinValue;
            cloudFilterStartOpenTradingTime = cloudFilterStartCloseTradingTime = DateTime.MinValue;
            endOpenTradingTime = endCloseTradingTime = DateTime.MaxValue;
            cloudFilterEndOpenTradingTime = cloudFilterEndCloseTradingTime = DateTime.MaxValue;

            // Source and panel are taken now; stop lines and summary indicators wait for
            // CreateIndicatorsAndSeries, and nothing is calculated until an update runs.
            itemsSource = chartGroup.ChartingSource;
            panel = chartGroup.MainChart.Panel;
            panel.Strategy = this;
        }

        #region Conditions and filters

        /// <summary>
        /// option is the menu tag described at ShapeConditionOption; the same holds for the other
        /// three Add methods.
        /// </summary>
        public void AddLongOpenCondition(string option)
        {
            AddCondition(LongOpenStrategyItems, option);
        }

        public void AddLongCloseCondition(string option)
        {
            AddCondition(LongCloseStrategyItems, option);
        }

        public void AddShortOpenCondition(string option)
        {
            AddCondition(ShortOpenStrategyItems, option);
        }

        public void AddShortCloseCondition(string option)
        {
            AddCondition(ShortCloseStrategyItems, option);
        }

        private void AddCondition(ObservableCollection<StrategyItem> items, string option)
        {
            // The new item is built on the current source; the recalculation is queued rather than
            // run, so several additions in a row cost one.
            StrategyItem item = option == ShapeConditionOption
                ? (StrategyItem)new StrategyShapeItem(itemsSource)
                : new StrategyIndicatorItem(itemsSource);
            AddItem(items, item);
            ScheduleUpdate();
        }

        private void AddItem(ObservableCollection<StrategyItem> items, StrategyItem item)
        {
            // Subscribing here routes every edit of the item and its own delete request back into
            // a recalculation; RestoreItems adds items this way too.
            item.PropertyChanged += Item_PropertyChanged;
            item.Deleted += Item_Deleted;
            items.Add(item);
        }

        /// <summary>
        /// A deleted condition leaves whichever list holds it.
        /// </summary>
        private void Item_Deleted(object sender, EventArgs e)
        {
            // Unsubscribes first so the removed item no longer triggers updates. Removing it from
            // all four lists needs no lookup, as Remove on a list that lacks it just returns
            // false.
            var item = (StrategyItem)sender;
            item.PropertyChanged -= Item_PropertyChanged;
            item.Deleted -= Item_Deleted;
            foreach (var items in AllConditionLists())
            {
                items.Remove(item);
            }
            ScheduleUpdate();
        }

        /// <summary>
        /// Filters have no Deleted event, so they leave only through DeleteFiltrationIndicator and
        /// DeleteFiltrationCloudIndicator.
        /// </summary>
        public void AddFiltrationIndicator()
        {
            AddFilter(FiltrationIndicators, new FiltrationCloudIndicatorItem(itemsSource));
            ScheduleUpdate();
        }

        public void DeleteFiltrationIndicator(FiltrationCloudIndicatorItem item)
        {
            RemoveFilter(FiltrationIndicators, item);
            ScheduleUpdate();
        }

        public void AddFiltrationCloudIndicator()
        {
            AddFilter(FiltrationCloudIndicators, new FiltrationCloudIndicatorItem(itemsSource));
            ScheduleUpdate();
        }

        public void DeleteFiltrationCloudIndicator(FiltrationCloudIndicatorItem item)
        {
            RemoveFilter(FiltrationCloudIndicators, item);
            ScheduleUpdate();
        }

        private void AddFilter(ObservableCollection<FiltrationCloudIndicatorItem> filters, FiltrationCloudIndicatorItem item)
        {
            item.PropertyChanged += Item_PropertyChanged;
            filters.Add(item);
        }

        private void RemoveFilter(ObservableCollection<FiltrationCloudIndicatorItem> filters, FiltrationCloudIndicatorItem item)
        {
            // Unsubscribed before removal so the dropped filter no longer queues updates.
            item.PropertyChanged -= Item_PropertyChanged;
            filters.Remove(item);
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change of any condition or filter, whatever the property, queues a full
            // recalculation.
            ScheduleUpdate();
        }

        private IEnumerable<ObservableCollection<StrategyItem>> AllConditionLists()
        {
            // Fixed order: long open, long close, short open, short close. Clean-up, indicator
            // updates and UsedIndicators walk the lists in it.
            return new[] { LongOpenStrategyItems, LongCloseStrategyItems, ShortOpenStrategyItems, ShortCloseStrategyItems };
        }

        /// <summary>
        /// True when every condition of at least one group number holds on the candle; an empty
        /// list never holds.
        /// </summary>
        private static bool IsConditionMet(IEnumerable<StrategyItem> items, int id)
        {
            // Example: items A and B in group 1 and C in group 2 hold when A and B both hold or
            // when C holds. With no items GroupBy yields no groups and Any is false, so an empty
            // open list opens nothing and an empty close list never closes.
            return items.GroupBy(i => i.GroupNumber).Any(g => g.All(i => i.GetComparativeStatus(id)));
        }

        /// <summary>
        /// True when there is no filter, or every filter of at least one group number passes.
        /// </summary>
        private static bool IsFilterPassed(ICollection<FiltrationCloudIndicatorItem> filters, int id)
        {
            // Unlike conditions, an empty filter list passes, so no filter means no restriction;
            // the Count test is checked before any grouping.
            return filters.Count == 0 || filters.GroupBy(f => f.GroupNumber).Any(g => g.All(f => f.GetComparativeStatus(id)));
        }

        private static bool IsInWindow(DateTime date, DateTime start, DateTime end)
        {
            // Both ends are inclusive; with the default MinValue and MaxValue every date is
            // inside.
            return start <= date && date <= end;
        }

        #endregion

        #region Intervallum, cleaning, indicators

        /// <summary>
        /// Opens the open and close windows to every candle of the chart, from the first one on,
        /// later candles included.
        /// </summary>
        public void SetFullIntervallum()
        {
            // Starts at the first candle's date, or MinValue without candles. Each assignment goes
            // through its setter and queues an update, but ScheduleUpdate merges them into one.
            DateTime start = itemsSource != null && itemsSource.Count > 0 ? itemsSource[0].Date : DateTime.MinValue;
            StartOpenTradingTime = start;
            StartCloseTradingTime = start;
            EndOpenTradingTime = DateTime.MaxValue;
            EndCloseTradingTime = DateTime.MaxValue;
        }

        /// <summary>
        /// Removes every condition and filter together with the results they gave.
        /// </summary>
        public void StraegyClean()
        {
            // Condition items are unsubscribed before Clear so that the cleared items stop
            // triggering updates.
            foreach (var items in AllConditionLists())
            {
                foreach (var item in items)
                {
                    item.PropertyChanged -= Item_PropertyChanged;
                    item.Deleted -= Item_Deleted;
                }
                items.Clear();
            }
            foreach (var filters in new[] { FiltrationIndicators, FiltrationCloudIndicators })
            {
                // ToList copies the filters first, because RemoveFilter removes from the
                // collection being enumerated.
                foreach (var item in filters.ToList())
                {
                    RemoveFilter(filters, item);
                }
            }
            // Recalculates at once instead of queueing, so the emptied results show immediately;
            // with no conditions no trade opens.
            Update(true, true);
        }

        /// <summary>
        /// Creates the stop lines on the group's price panel and the indicators sampled for the
        /// trade summaries, then tests the strategy.
        /// </summary>
        public void CreateIndicatorsAndSeries()
        {
            // The panel is read again and linked to this strategy, which makes later calls follow
            // the group's current main chart.
            panel = chartGroup.MainChart.Panel;
            panel.Strategy = this;
            // The stop series is made only once; on creation it picks up any saved stop line
            // settings from the adapter.
            if (stopLevelSeries == null)
            {
                stopLevelSeries = new StopLevelSeries(panel);
                RestoreStopLevelSeries();
            }
            // Fresh summary indicators, computed with everything else by the full, redrawn update
            // that follows.
            CreateSummaryIndicators();
            Update(true, true);
        }

        private void CreateSummaryIndicators()
        {
            // Replaces any earlier instances, so their values start empty; the flag below makes
            // the next update compute them from the first candle.
            adx14 = new StrategyADX(itemsSource) { Period = 14 };
            atr14 = new StrategyATR(itemsSource) { Period = 14 };
            rsi14 = new StrategyRSI(itemsSource) { Period = 14 };
            adx5 = new StrategyADX(itemsSource) { Period = 5 };
            atr5 = new StrategyATR(itemsSource) { Period = 5 };
            rsi5 = new StrategyRSI(itemsSource) { Period = 5 };
            isFullUpdateNeeded = true;
        }

        /// <summary>
        /// The indicators whose values the strategy reads: the compared one of an indicator
        /// condition only when it compares with an indicator.
        /// </summary>
        private IEnumerable<StrategyIndicator> UsedIndicators()
        {
            // Nulls are dropped: summary indicators before CreateSummaryIndicators runs, and any
            // item or filter whose indicator is null.
            return ReadIndicators().Where(i => i != null);
        }

        private IEnumerable<StrategyIndicator> ReadIndicators()
        {
            // Shape conditions carry no indicator and are skipped by OfType; an indicator
            // condition contributes its own indicator and, when it compares with one, the compared
            // indicator.
            foreach (var item in AllConditionLists().SelectMany(l => l).OfType<StrategyIndicatorItem>())
            {
                yield return item.Indicator;
                if (item.ComparativeType == ComparativeType.Indicator)
                {
                    yield return item.ComparativeIndicator;
                }
            }
            foreach (var filter in FiltrationIndicators.Concat(FiltrationCloudIndicators))
            {
                yield return filter.Indicator;
            }
            foreach (var indicator in new StrategyIndicator[] { adx14, atr14, rsi14, adx5, atr5, rsi5 })
            {
                yield return indicator;
            }
        }

        private static decimal? ValueAt(StrategyIndicator indicator, int id)
        {
            // Null when the indicator is missing, id is negative or past its values, or the entry
            // at id holds no value; otherwise the first value of that entry.
            if (indicator == null || id < 0 || indicator.Values.Count <= id || indicator.Values[id].Values.Count == 0)
            {
                return null;
            }
            return indicator.Values[id].Values[0];
        }

        #endregion

        #region Update

        /// <summary>
        /// Recalculates on the dispatcher once the current changes are over, so a burst of setting
        /// changes costs one recalculation.
        /// </summary>
        private void ScheduleUpdate()
        {
            // Set even when an update is already queued, so the queued one recomputes the
            // indicators in full.
            isFullUpdateNeeded = true;
            if (isUpdateScheduled)
            {
                return;
            }
            isUpdateScheduled = true;
            // Background priority lets pending input and rendering run first. The flag is cleared
            // inside the callback before Update, so a change made during Update queues another
            // one.
            chartGroup.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                isUpdateScheduled = false;
                Update(true, true);
            }));
        }

        /// <summary>
        /// Recalculates the indicators and the trades. A live update (isHistoricalUpdate false)
        /// continues the indicators from their last values and raises TradeAdded for trades opened
        /// or closed on the last candle; a change of the chart's data source rebuilds the
        /// conditions on the new one. With isRedraw the price panel is redrawn afterwards.
        /// </summary>
        public void Update(bool isRedraw, bool isHistoricalUpdate)
        {
            // Reference comparison: a different source means every item was built on the old one.
            // Saving to the adapter first and restoring from it rebuilds the current conditions
            // and filters on the new source.
            if (itemsSource != chartGroup.ChartingSource)
            {
                UpdateAdapter();
                itemsSource = chartGroup.ChartingSource;
                RestoreItemsFromAdapter();
                // Summary indicators are rebuilt on the new source, and isCalculated is reset so
                // that this update raises no TradeAdded.
                CreateSummaryIndicators();
                isCalculated = false;
            }

            if (BeginUpdate != null)
            {
                BeginUpdate(this, new EventArgs());
            }

            // A copy of the trades before this recalculation; Calculate clears the collection, and
            // RaiseTradeAdded compares the new trades against this copy.
            var previous = TradeSummaryCollection.ToList();
            bool isSourceEmpty = itemsSource == null || itemsSource.Count == 0;
            // Without candles the indicators are left as they are and the flag stays set, so the
            // first update with candles recomputes in full.
            if (isSourceEmpty)
            {
                isFullUpdateNeeded = true;
            }
            else
            {
                UpdateIndicators(isHistoricalUpdate || isFullUpdateNeeded);
            }

            // The state before this run, needed for the TradeAdded rule below.
            bool wasCalculated = isCalculated;
            Calculate();
            isCalculated = !isSourceEmpty;
            UpdateAggregatedResult();

            if (EndUpdate != null)
            {
                EndUpdate(this, new EventArgs());
            }

            // TradeAdded needs a live update and a calculated, non-empty source both before and
            // after, so a source switch or the first run raises nothing.
            if (!isHistoricalUpdate && wasCalculated && isCalculated)
            {
                RaiseTradeAdded(previous);
            }

            // The panel is redrawn only after EndUpdate and the TradeAdded events.
            if (isRedraw && panel != null)
            {
                panel.DrawAll(UpdateReason.PlotAreaInvalidated);
            }
        }

        /// <summary>
        /// An indicator can only be continued from values it already has; a continued update that
        /// leaves any used indicator out of step with the candles is redone in full.
        /// </summary>
        private void UpdateIndicators(bool isFull)
        {
            // An indicator without values cannot be continued, so any such used indicator makes
            // the update full.
            isFull = isFull || UsedIndicators().Any(i => i.Values.Count == 0);
            if (!isFull)
            {
                UpdateIndicatorValues(false);
                // Continued indicators must have one value per candle. Example: 500 candles and
                // one indicator with 499 values after continuing means everything is recomputed
                // from the first candle.
                isFull = UsedIndicators().Any(i => i.Values.Count != itemsSource.Count);
            }
            if (isFull)
            {
                UpdateIndicatorValues(true);
            }
            // Whichever path ran, the indicators now match the candles, so the flag is cleared.
            isFullUpdateNeeded = false;
        }

        private void UpdateIndicatorValues(bool isHistoricalUpdate)
        {
            // Conditions and filters are updated through their own Update so that their indicators
            // and compared values follow; summary indicators are updated directly, skipping nulls.
            foreach (var item in AllConditionLists().SelectMany(l => l))
            {
                item.Update(isHistoricalUpdate);
            }
            foreach (var filter in FiltrationIndicators.Concat(FiltrationCloudIndicators))
            {
                filter.Update(isHistoricalUpdate);
            }
            foreach (var indicator in new StrategyIndicator[] { adx14, atr14, rsi14, adx5, atr5, rsi5 }.Where(i => i != null))
            {
                indicator.Update(isHistoricalUpdate);
            }
        }

        private void Calculate()
        {
            // Everything is cleared first so results never mix with an earlier run; with no
            // candles the method returns with empty results and EndId -1.
            TradeSummaryCollection.Clear();
            Trades.Clear();
            if (stopLevelSeries != null)
            {
                stopLevelSeries.LinesClear();
            }
            EndId = -1;

            if (itemsSource == null || itemsSource.Count == 0)
            {
                return;
            }

            // The walk spans both windows: from the earlier start to the later end. Candles before
            // it are skipped and the first candle after it ends the loop, so later candles are
            // never visited.
            DateTime windowStart = StartOpenTradingTime < StartCloseTradingTime ? StartOpenTradingTime : StartCloseTradingTime;
            DateTime windowEnd = EndOpenTradingTime > EndCloseTradingTime ? EndOpenTradingTime : EndCloseTradingTime;
            // position is the open trade or null; stop is its level for the current candle;
            // cumulativeTotal sums closed results after commission; pendingOpenLong (true long,
            // false short) and pendingClose carry a signal of the previous candle to this one's
            // open.
            TradeSummaryItem position = null;
            decimal? stop = null;
            decimal cumulativeTotal = 0;
            bool? pendingOpenLong = null;
            bool pendingClose = false;

            for (int i = 0; i < itemsSource.Count; i++)
            {
                StockDataItem candle = itemsSource[i];
                if (candle.Date < windowStart)
                {
                    continue;
                }
                if (candle.Date > windowEnd)
                {
                    break;
                }
                // Ends as the index of the last candle visited.
                EndId = i;

                // Signals of the previous candle are carried out at this candle's open.
                if (pendingClose)
                {
                    // The close fills at this candle's open and adds its result to the running
                    // total before anything else happens on this candle. A pending close and a
                    // pending open never coexist, as open signals are only checked with no
                    // position.
                    cumulativeTotal = Close(position, i, candle, candle.Open, cumulativeTotal);
                    position = null;
                }
                else if (pendingOpenLong.HasValue)
                {
                    // The new trade's stop becomes the running stop and is tested on this same
                    // candle.
                    position = Open(pendingOpenLong.Value, i, candle, cumulativeTotal);
                    stop = position.StopLevel;
                }
                // Both signals are used up on this candle whether or not they were carried out.
                pendingClose = false;
                pendingOpenLong = null;

                bool isInCloseWindow = IsInWindow(candle.Date, StartCloseTradingTime, EndCloseTradingTime);
                if (position != null)
                {
                    bool isLong = position.Trend == MarkerType.Long;
                    // The stop line gets a point for every candle the trade is open, stop hit or
                    // not.
                    AddStopValue(position, candle.Date, stop);
                    // A long is hit when the low reaches the stop, a short when the high does, and
                    // only inside the close window; outside it the trade survives any price.
                    if (isInCloseWindow && stop.HasValue && (isLong ? candle.Low <= stop.Value : candle.High >= stop.Value))
                    {
                        position.IsStopped = true;
                        // Fills at the stop, or at the open when the candle opened beyond it.
                        // Example: long stop 95, open 93 gives exit min(93, 95) = 93; short stop
                        // 105, open 108 gives exit 108.
                        decimal exitPrice = isLong ? Math.Min(candle.Open, stop.Value) : Math.Max(candle.Open, stop.Value);
                        cumulativeTotal = Close(position, i, candle, exitPrice, cumulativeTotal);
                        position = null;
                    }
                }

                // Still open after the stop test. A trade stopped on this candle leaves position
                // null, so the open conditions below are checked on this same candle.
                if (position != null)
                {
                    bool isLong = position.Trend == MarkerType.Long;
                    // A close by condition needs the close window; inside the cloud filter close
                    // window the cloud filters must pass too. The general FiltrationIndicators are
                    // not consulted for closes.
                    pendingClose = isInCloseWindow
                        && IsConditionMet(isLong ? LongCloseStrategyItems : ShortCloseStrategyItems, i)
                        && (!IsInWindow(candle.Date, CloudFilterStartCloseTradingTime, CloudFilterEndCloseTradingTime)
                            || IsFilterPassed(FiltrationCloudIndicators, i));
                    // The stop for the next candle is computed from this one, even when a close is
                    // pending.
                    stop = NextStop(position, i, stop);
                }
                else if (IsInWindow(candle.Date, StartOpenTradingTime, EndOpenTradingTime))
                {
                    // Both lists are evaluated on every candle of the open window without a
                    // position.
                    bool isLongSignal = IsConditionMet(LongOpenStrategyItems, i);
                    bool isShortSignal = IsConditionMet(ShortOpenStrategyItems, i);
                    // Exactly one side must signal; then the general filters must pass and, inside
                    // the cloud filter open window, the cloud filters too.
                    if (isLongSignal != isShortSignal && IsFilterPassed(FiltrationIndicators, i)
                        && (!IsInWindow(candle.Date, CloudFilterStartOpenTradingTime, CloudFilterEndOpenTradingTime)
                            || IsFilterPassed(FiltrationCloudIndicators, i)))
                    {
                        pendingOpenLong = isLongSignal;
                    }
                }
            }
        }

        /// <summary>
        /// Opens a trade at the open of the candle at id. The indicator values are those of the
        /// signal candle before it; the volume follows StopRisk from the equity reached so far.
        /// </summary>
        private TradeSummaryItem Open(bool isLong, int id, StockDataItem candle, decimal cumulativeTotal)
        {
            // Trade ids count from 1 in order of opening. CumulativeTotal starts as the total
            // before this trade and Close overwrites it.
            var tsi = new TradeSummaryItem(chartGroup.CurrentInterval)
            {
                Id = TradeSummaryCollection.Count + 1,
                Trend = isLong ? MarkerType.Long : MarkerType.Short,
                OpenId = id,
                OpenDate = candle.Date,
                EntryPrice = candle.Open,
                Commission = Commission,
                CumulativeTotal = cumulativeTotal,
                ADX14 = ValueAt(adx14, id - 1),
                ATR14 = ValueAt(atr14, id - 1),
                RSI14 = ValueAt(rsi14, id - 1),
                ADX5 = ValueAt(adx5, id - 1),
                ATR5 = ValueAt(atr5, id - 1),
                RSI5 = ValueAt(rsi5, id - 1)
            };
            // The stop uses the entry price; Donchian and super trend stops read the candles up to
            // the signal candle, id - 1.
            tsi.StopLevel = FirstStop(isLong, id, tsi.EntryPrice);
            if (tsi.StopLevel.HasValue)
            {
                // StopSpace is the absolute distance to the stop; CapitalPercent sizing divides by
                // it.
                tsi.StopSpace = Math.Abs(tsi.EntryPrice - tsi.StopLevel.Value);
            }
            // Equity is the seed money plus the closed results so far, so sizing follows the
            // running total. Example: seed 1,000,000, total -50,000 and entry 100 under
            // StopRisk.SeedMoney give 9,500 pieces.
            tsi.Volume = GetVolume(tsi, (decimal)SeedMoney + cumulativeTotal);

            TradeSummaryCollection.Add(tsi);
            // The open marker sits on the fill candle, not the signal candle; the Guid ties
            // marker, summary and stop line together.
            Trades.Add(new TradeItem { Status = isLong ? StrategyStatus.OpenLong : StrategyStatus.OpenShort, StockDataItem = candle, Guid = tsi.Guid });
            // Only trades with a stop get a line; AddStopValue checks the same condition before
            // adding points to it.
            if (stopLevelSeries != null && tsi.StopLevel.HasValue)
            {
                stopLevelSeries.AddLine();
                stopLevelSeries.SetGuid(tsi.Guid);
            }
            return tsi;
        }

        /// <summary>
        /// Closes the trade on the candle at id and returns the running total with its result.
        /// </summary>
        private decimal Close(TradeSummaryItem position, int id, StockDataItem candle, decimal exitPrice, decimal cumulativeTotal)
        {
            position.CloseDate = candle.Date;
            position.CloseId = id;
            position.ExitPrice = exitPrice;
            // The running total grows by the trade's Total less its Commission, and the trade
            // keeps the total including itself.
            cumulativeTotal += position.Total - position.Commission;
            position.CumulativeTotal = cumulativeTotal;
            // The close marker also sits on the fill candle, whether stopped or closed by
            // condition.
            Trades.Add(new TradeItem
            {
                Status = position.Trend == MarkerType.Long ? StrategyStatus.CloseLong : StrategyStatus.CloseShort,
                StockDataItem = candle,
                Guid = position.Guid
            });
            return cumulativeTotal;
        }

        private int GetVolume(TradeSummaryItem tsi, decimal equity)
        {
            // Any StopRisk not listed sizes one piece. Example CapitalPercent: equity 200,000,
            // RiskPercent 2 and StopSpace 8 give 200,000 * 2 / 100 / 8 = 500 pieces; without a
            // positive stop distance it falls back to equity / entry price.
            decimal volume;
            switch (StopRisk)
            {
                case StopRisk.SeedMoney:
                    volume = equity / tsi.EntryPrice;
                    break;
                case StopRisk.FixPiece:
                    volume = FixVolume;
                    break;
                case StopRisk.CapitalPercent:
                    volume = tsi.StopSpace.HasValue && tsi.StopSpace.Value > 0
                        ? equity * RiskPercent / 100 / tsi.StopSpace.Value
                        : equity / tsi.EntryPrice;
                    break;
                default:
                    volume = 1;
                    break;
            }
            // Whole pieces, rounded down; the value is capped at int.MaxValue before the cast so
            // it cannot overflow, and zero or negative sizes give 0.
            return volume > 0 ? (int)Math.Floor(Math.Min(volume, int.MaxValue)) : 0;
        }

        private void AddStopValue(TradeSummaryItem position, DateTime date, decimal? stop)
        {
            // Points are added only for trades that got a line when opened.
            if (stopLevelSeries != null && position.StopLevel.HasValue)
            {
                stopLevelSeries.AddValue(date, stop, position);
            }
        }

        /// <summary>
        /// The stop of a trade opened at entryPrice on the candle at id, from the candles before
        /// it; null without a stop type.
        /// </summary>
        private decimal? FirstStop(bool isLong, int id, decimal entryPrice)
        {
            // sign is -1 for a long, putting the stop below the entry, and +1 for a short. Example
            // at 100 with StopValue 5: FixStop gives 95 long or 105 short; PercentStop gives 100 *
            // 0.95 = 95 long or 105 short.
            int sign = isLong ? -1 : 1;
            switch (StopType)
            {
                case StopType.FixStop:
                    return entryPrice + sign * StopValue;
                case StopType.PercentStop:
                    return entryPrice * (1 + sign * StopValue / 100);
                case StopType.FixDonchian:
                // Both Donchian kinds start from the same channel; they differ only in NextStop,
                // where FixDonchian stays put.
                case StopType.Donchian:
                    return Donchian(isLong, id - 1);
                case StopType.SuperTrendStop:
                    return SuperTrend(isLong, id - 1);
                case StopType.TrailingStop:
                    // A new trailing stop trails from the entry price itself.
                    return Trailing(isLong, entryPrice);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The stop for the candle after id. Fixed, percent and fixed Donchian stops stay where they
        /// were set; the others follow the price and only move in the trade's favour.
        /// </summary>
        private decimal? NextStop(TradeSummaryItem position, int id, decimal? stop)
        {
            // Moving stops are recomputed from the candles up to id and combined with the old
            // level: the higher for a long, the lower for a short. Example long: stop 95 and a new
            // Donchian value 93 keep 95; a new 97 moves it to 97.
            bool isLong = position.Trend == MarkerType.Long;
            decimal? next;
            switch (StopType)
            {
                case StopType.Donchian:
                    next = Donchian(isLong, id);
                    break;
                case StopType.SuperTrendStop:
                    next = SuperTrend(isLong, id);
                    break;
                case StopType.TrailingStop:
                    // Extreme since the fill candle, both included: highest high for a long,
                    // lowest low for a short. Example long, StopValue 3, highs 101, 104, 102: stop
                    // 104 - 3 = 101.
                    var since = Enumerable.Range(position.OpenId, id - position.OpenId + 1).Select(i => itemsSource[i]);
                    next = Trailing(isLong, isLong ? since.Max(c => c.High) : since.Min(c => c.Low));
                    break;
                default:
                    return stop;
            }
            // When either level is missing the other one is kept, null only when both are.
            if (!stop.HasValue || !next.HasValue)
            {
                return next ?? stop;
            }
            return isLong ? Math.Max(stop.Value, next.Value) : Math.Min(stop.Value, next.Value);
        }

        /// <summary>
        /// Lowest low (long) or highest high (short) of the StopValue candles ending at id.
        /// </summary>
        private decimal Donchian(bool isLong, int id)
        {
            // StopValue is truncated to whole candles, at least 1. Near the start the range is cut
            // to the candles that exist: a count of 20 at id 5 uses candles 0 to 5.
            int count = Math.Max(1, (int)StopValue);
            var candles = Enumerable.Range(Math.Max(0, id - count + 1), Math.Min(count, id + 1)).Select(i => itemsSource[i]);
            return isLong ? candles.Min(c => c.Low) : candles.Max(c => c.High);
        }

        /// <summary>
        /// Mid price of the candle at id less (long) or plus (short) StopValue times the average
        /// true range of the StopValue2 candles ending at id; null for the first candle.
        /// </summary>
        private decimal? SuperTrend(bool isLong, int id)
        {
            // StopValue2 truncated to whole candles, at least 1.
            int period = Math.Max(1, (int)StopValue2);
            if (id < 1)
            {
                return null;
            }
            decimal sum = 0;
            int count = 0;
            // True range of each candle: the largest of high minus low and the distances of high
            // and low from the previous close. The range starts at candle 1 since candle 0 has no
            // previous close, so early candles average fewer values.
            for (int i = Math.Max(1, id - period + 1); i <= id; i++)
            {
                decimal prevClose = itemsSource[i - 1].Close;
                sum += Math.Max(itemsSource[i].High - itemsSource[i].Low,
                    Math.Max(Math.Abs(itemsSource[i].High - prevClose), Math.Abs(itemsSource[i].Low - prevClose)));
                count++;
            }
            decimal mid = (itemsSource[id].High + itemsSource[id].Low) / 2;
            // Example: period 3 with true ranges 2, 4 and 3 averages 3; with StopValue 2 the band
            // is 6, so mid 100 gives a long stop 94 and a short stop 106.
            decimal band = StopValue * sum / count;
            return isLong ? mid - band : mid + band;
        }

        /// <summary>
        /// StopValue below the highest price (long) or above the lowest (short), as a price
        /// distance or, with IsTrailingStopPercent, as a percent of that price.
        /// </summary>
        private decimal Trailing(bool isLong, decimal extreme)
        {
            // Example: extreme 200 and StopValue 2 give a distance of 4 as a percent, a long stop
            // at 196, or 2 as a price, a long stop at 198.
            decimal distance = IsTrailingStopPercent ? extreme * StopValue / 100 : StopValue;
            return isLong ? extreme - distance : extreme + distance;
        }

        /// <summary>
        /// Raises TradeAdded for each open and close on the last candle that the previous
        /// calculation did not have.
        /// </summary>
        private void RaiseTradeAdded(List<TradeSummaryItem> previous)
        {
            // Without subscribers nothing is compared.
            if (TradeAdded == null)
            {
                return;
            }
            // lastId is the source's last candle, not EndId. Since signals fill at the next open,
            // an event reports a trade whose signal came on the candle before.
            int lastId = itemsSource.Count - 1;
            string tickerName = chartGroup.ActiveTicker != null ? chartGroup.ActiveTicker.TickerName : null;
            // Enumerates a copy, so handlers that trigger changes to the collection do not disturb
            // the loop.
            foreach (var tsi in TradeSummaryCollection.ToList())
            {
                bool isLong = tsi.Trend == MarkerType.Long;
                // An open is new when no previous trade matches it by EqualsOpenPos; a close is
                // new when no previously closed trade matches by EqualsClosePos, so a trade that
                // was open before and closed now raises its close.
                if (tsi.OpenId == lastId && !previous.Any(p => p.EqualsOpenPos(tsi)))
                {
                    TradeAdded(this, new TradeAddedEventArgs(tickerName, Name, chartGroup.CurrentInterval,
                        isLong ? StrategyStatus.OpenLong : StrategyStatus.OpenShort, tsi));
                }
                if (tsi.CloseId == lastId && !previous.Any(p => p.CloseId != -1 && p.EqualsClosePos(tsi)))
                {
                    TradeAdded(this, new TradeAddedEventArgs(tickerName, Name, chartGroup.CurrentInterval,
                        isLong ? StrategyStatus.CloseLong : StrategyStatus.CloseShort, tsi));
                }
            }
        }

        /// <summary>
        /// Sums up the closed trades, each counted with its commission taken off. MaximumDrawdown
        /// is not set here; the recovery factor reads the value already there.
        /// </summary>
        public void UpdateAggregatedResult()
        {
            // Only closed trades count; CloseId -1 marks the open one. A result of exactly zero
            // counts as a trade but neither as a profit nor as a loss.
            var results = TradeSummaryCollection.Where(t => t.CloseId != -1).Select(t => t.Total - t.Commission).ToList();
            var profits = results.Where(r => r > 0).ToList();
            var losses = results.Where(r => r < 0).ToList();
            var a = AggregatedResult;

            a.TradeCount = results.Count;
            a.ProfitableTradeCount = profits.Count;
            a.LossTradeCount = losses.Count;
            // Example: results 300, -100, -50 and 0 give TradeCount 4, NetProfit 150, GrossProfit
            // 300, GrossLoss -150, AverageLossTrading -75, ProfitLossRatio 1 / 2 = 0.5,
            // ProfitFactor 300 / 150 = 2 and PayoffRatio 300 / 75 = 4.
            a.NetProfit = results.Sum();
            a.GrossProfit = profits.Sum();
            a.GrossLoss = losses.Sum();
            a.LargestProfitableTrading = profits.Count > 0 ? profits.Max() : 0;
            a.LargestTradingLoss = losses.Count > 0 ? losses.Min() : 0;
            a.AverageProfitTrading = profits.Count > 0 ? a.GrossProfit / profits.Count : 0;
            a.AverageLossTrading = losses.Count > 0 ? a.GrossLoss / losses.Count : 0;
            // SeedMoney is a double converted to decimal; every ratio below yields 0 instead of
            // dividing by zero.
            a.ClosingBalance = (decimal)SeedMoney + a.NetProfit;
            a.PercentageOfIncome = SeedMoney != 0 ? a.NetProfit / (decimal)SeedMoney * 100 : 0;
            // ProfitLossRatio compares trade counts; the loss sums are negative, so ProfitFactor
            // and PayoffRatio negate them to get positive ratios.
            a.ProfitLossRatio = losses.Count > 0 ? (decimal)profits.Count / losses.Count : 0;
            a.ProfitFactor = a.GrossLoss != 0 ? a.GrossProfit / -a.GrossLoss : 0;
            a.RecoveryFactor = a.MaximumDrawdown != 0 ? a.NetProfit / a.MaximumDrawdown : 0;
            a.PayoffRatio = a.AverageLossTrading != 0 ? a.AverageProfitTrading / -a.AverageLossTrading : 0;
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws the stop lines and a triangle at each open and close: pointing up below the
        /// candle for a long open or a short close, pointing down above it for a short open or a
        /// long close.
        /// </summary>
        public void Draw(System.Drawing.Graphics g)
        {
            // Nothing is drawn until a panel is known.
            if (panel == null)
            {
                return;
            }
            if (stopLevelSeries != null)
            {
                // Stop lines are drawn first, so the markers lie on top of them.
                stopLevelSeries.Draw(g);
            }

            const float size = 6;
            foreach (var trade in Trades)
            {
                // Up markers for long opens and short closes sit below the candle's low; down
                // markers for the other statuses sit above its high.
                bool isUp = trade.Status == StrategyStatus.OpenLong || trade.Status == StrategyStatus.CloseShort;
                SolidColorBrush brush = trade.Status == StrategyStatus.OpenLong ? OpenLongCandleColor
                    : trade.Status == StrategyStatus.OpenShort ? OpenShortCandleColor
                    : PositionWithoutCandleColor;
                System.Drawing.PointF p = panel.GetScreenPoint(trade.StockDataItem.Date,
                    (float)(isUp ? trade.StockDataItem.Low : trade.StockDataItem.High));
                // Screen Y grows downward: the tip sits 6 pixels from the candle, the base 9
                // pixels further out, and the triangle is 12 pixels wide.
                float tip = isUp ? p.Y + size : p.Y - size;
                float bottom = isUp ? tip + size * 1.5f : tip - size * 1.5f;
                var points = new[]
                {
                    new System.Drawing.PointF(p.X, tip),
                    new System.Drawing.PointF(p.X - size, bottom),
                    new System.Drawing.PointF(p.X + size, bottom)
                };
                // A GDI brush is made from the WPF colour for each marker and disposed right after
                // filling.
                using (var b = new System.Drawing.SolidBrush(brush.Color.ToDrawingColor()))
                {
                    g.FillPolygon(b, points);
                }
            }
        }

        #endregion

        #region Persistency

        public void UpdateAdapter()
        {
            // Copies every setting; each condition and filter writes its own adapter before it is
            // stored.
            Adapter.Name = Name;
            Adapter.SeedMoney = SeedMoney;
            Adapter.Commission = Commission;
            Adapter.StopType = StopType;
            Adapter.StopValue = StopValue;
            Adapter.StopValue2 = StopValue2;
            Adapter.IsTrailingStopPercent = IsTrailingStopPercent;
            Adapter.StopRisk = StopRisk;
            Adapter.FixVolume = FixVolume;
            Adapter.RiskPercent = RiskPercent;
            Adapter.IsDrawCandle = IsDrawCandle;
            // Colours are stored as strings, since brushes are not saved directly.
            Adapter.PositionWithoutCandleColor = PositionWithoutCandleColor.Color.ToSerializableString();
            Adapter.OpenLongCandleColor = OpenLongCandleColor.Color.ToSerializableString();
            Adapter.OpenShortCandleColor = OpenShortCandleColor.Color.ToSerializableString();
            Adapter.StartOpenTradingTime = StartOpenTradingTime;
            Adapter.EndOpenTradingTime = EndOpenTradingTime;
            Adapter.StartCloseTradingTime = StartCloseTradingTime;
            Adapter.EndCloseTradingTime = EndCloseTradingTime;
            Adapter.CloudFilterStartOpenTradingTime = CloudFilterStartOpenTradingTime;
            Adapter.CloudFilterEndOpenTradingTime = CloudFilterEndOpenTradingTime;
            Adapter.CloudFilterStartCloseTradingTime = CloudFilterStartCloseTradingTime;
            Adapter.CloudFilterEndCloseTradingTime = CloudFilterEndCloseTradingTime;

            // Each list is split by kind into indicator and shape adapters, so on restore all
            // indicator items of a list come before its shape items.
            Adapter.LongOpenIndicatorItems = IndicatorAdapters(LongOpenStrategyItems);
            Adapter.LongOpenShapeItems = ShapeAdapters(LongOpenStrategyItems);
            Adapter.LongCloseIndicatorItems = IndicatorAdapters(LongCloseStrategyItems);
            Adapter.LongCloseShapeItems = ShapeAdapters(LongCloseStrategyItems);
            Adapter.ShortOpenIndicatorItems = IndicatorAdapters(ShortOpenStrategyItems);
            Adapter.ShortOpenShapeItems = ShapeAdapters(ShortOpenStrategyItems);
            Adapter.ShortCloseIndicatorItems = IndicatorAdapters(ShortCloseStrategyItems);
            Adapter.ShortCloseShapeItems = ShapeAdapters(ShortCloseStrategyItems);
            Adapter.FiltrationIndicators = FilterAdapters(FiltrationIndicators);
            Adapter.FiltrationCloudIndicators = FilterAdapters(FiltrationCloudIndicators);

            // The stop line settings are taken only once the series exists; otherwise the adapter
            // keeps what it had.
            if (stopLevelSeries != null)
            {
                stopLevelSeries.UpdateAdapter();
                Adapter.StopLevelSeries = stopLevelSeries.Adapter;
            }
        }

        private static List<StrategyIndicatorItem.PersistencyAdapter> IndicatorAdapters(IEnumerable<StrategyItem> items)
        {
            var result = new List<StrategyIndicatorItem.PersistencyAdapter>();
            foreach (var item in items.OfType<StrategyIndicatorItem>())
            {
                // The item writes its current state into its adapter, and that same adapter object
                // is then stored in the list.
                item.UpdateAdapter();
                result.Add(item.Adapter);
            }
            return result;
        }

        private static List<StrategyShapeItem.PersistencyAdapter> ShapeAdapters(IEnumerable<StrategyItem> items)
        {
            var result = new List<StrategyShapeItem.PersistencyAdapter>();
            foreach (var item in items.OfType<StrategyShapeItem>())
            {
                item.UpdateAdapter();
                result.Add(item.Adapter);
            }
            return result;
        }

        private static List<FiltrationCloudIndicatorItem.PersistencyAdapter> FilterAdapters(IEnumerable<FiltrationCloudIndicatorItem> filters)
        {
            var result = new List<FiltrationCloudIndicatorItem.PersistencyAdapter>();
            foreach (var filter in filters)
            {
                filter.UpdateAdapter();
                result.Add(filter.Adapter);
            }
            return result;
        }

        /// <summary>
        /// Colours and lists missing from the adapter keep their current state.
        /// </summary>
        public void RestoreFromAdapter()
        {
            // Each assignment goes through its setter, so changed values raise PropertyChanged and
            // queue recalculations, merged with the one queued at the end.
            Name = Adapter.Name;
            SeedMoney = Adapter.SeedMoney;
            Commission = Adapter.Commission;
            StopType = Adapter.StopType;
            StopValue = Adapter.StopValue;
            StopValue2 = Adapter.StopValue2;
            IsTrailingStopPercent = Adapter.IsTrailingStopPercent;
            StopRisk = Adapter.StopRisk;
            FixVolume = Adapter.FixVolume;
            RiskPercent = Adapter.RiskPercent;
            IsDrawCandle = Adapter.IsDrawCandle;
            // A colour missing from the adapter keeps the current brush.
            if (Adapter.PositionWithoutCandleColor != null)
            {
                PositionWithoutCandleColor = new SolidColorBrush(Adapter.PositionWithoutCandleColor.ToColor());
            }
            if (Adapter.OpenLongCandleColor != null)
            {
                OpenLongCandleColor = new SolidColorBrush(Adapter.OpenLongCandleColor.ToColor());
            }
            if (Adapter.OpenShortCandleColor != null)
            {
                OpenShortCandleColor = new SolidColorBrush(Adapter.OpenShortCandleColor.ToColor());
            }
            StartOpenTradingTime = Adapter.StartOpenTradingTime;
            EndOpenTradingTime = Adapter.EndOpenTradingTime;
            StartCloseTradingTime = Adapter.StartCloseTradingTime;
            EndCloseTradingTime = Adapter.EndCloseTradingTime;
            CloudFilterStartOpenTradingTime = Adapter.CloudFilterStartOpenTradingTime;
            CloudFilterEndOpenTradingTime = Adapter.CloudFilterEndOpenTradingTime;
            CloudFilterStartCloseTradingTime = Adapter.CloudFilterStartCloseTradingTime;
            CloudFilterEndCloseTradingTime = Adapter.CloudFilterEndCloseTradingTime;

            // Items are rebuilt on the current data source, and the stop series is restored only
            // if it already exists.
            RestoreItemsFromAdapter();
            RestoreStopLevelSeries();
            ScheduleUpdate();
        }

        /// <summary>
        /// Rebuilds the conditions and filters from the adapter on the current data source.
        /// </summary>
        private void RestoreItemsFromAdapter()
        {
            // Each list is replaced only when the adapter holds something for it; see
            // RestoreItems.
            RestoreItems(LongOpenStrategyItems, Adapter.LongOpenIndicatorItems, Adapter.LongOpenShapeItems);
            RestoreItems(LongCloseStrategyItems, Adapter.LongCloseIndicatorItems, Adapter.LongCloseShapeItems);
            RestoreItems(ShortOpenStrategyItems, Adapter.ShortOpenIndicatorItems, Adapter.ShortOpenShapeItems);
            RestoreItems(ShortCloseStrategyItems, Adapter.ShortCloseIndicatorItems, Adapter.ShortCloseShapeItems);
            RestoreFilters(FiltrationIndicators, Adapter.FiltrationIndicators);
            RestoreFilters(FiltrationCloudIndicators, Adapter.FiltrationCloudIndicators);
        }

        private void RestoreItems(ObservableCollection<StrategyItem> items,
            List<StrategyIndicatorItem.PersistencyAdapter> indicatorAdapters, List<StrategyShapeItem.PersistencyAdapter> shapeAdapters)
        {
            // Both lists null means the adapter carries nothing for this list and the current
            // items stay; a single null list is read as empty.
            if (indicatorAdapters == null && shapeAdapters == null)
            {
                return;
            }
            // The old items are unsubscribed before Clear so they stop triggering updates.
            foreach (var item in items)
            {
                item.PropertyChanged -= Item_PropertyChanged;
                item.Deleted -= Item_Deleted;
            }
            items.Clear();
            foreach (var adapter in indicatorAdapters ?? new List<StrategyIndicatorItem.PersistencyAdapter>())
            {
                // The adapter is set before RestoreFromAdapter, which reads it; the item is built
                // on the current source.
                var item = new StrategyIndicatorItem(itemsSource) { Adapter = adapter };
                item.RestoreFromAdapter();
                AddItem(items, item);
            }
            foreach (var adapter in shapeAdapters ?? new List<StrategyShapeItem.PersistencyAdapter>())
            {
                var item = new StrategyShapeItem(itemsSource) { Adapter = adapter };
                item.RestoreFromAdapter();
                AddItem(items, item);
            }
        }

        private void RestoreFilters(ObservableCollection<FiltrationCloudIndicatorItem> filters, List<FiltrationCloudIndicatorItem.PersistencyAdapter> adapters)
        {
            // A null list keeps the current filters.
            if (adapters == null)
            {
                return;
            }
            foreach (var item in filters.ToList())
            {
                RemoveFilter(filters, item);
            }
            foreach (var adapter in adapters)
            {
                var item = new FiltrationCloudIndicatorItem(itemsSource) { Adapter = adapter };
                item.RestoreFromAdapter();
                AddFilter(filters, item);
            }
        }

        private void RestoreStopLevelSeries()
        {
            // Needs both the series and saved stop line settings; called when the series is
            // created and from RestoreFromAdapter.
            if (stopLevelSeries != null && Adapter.StopLevelSeries != null)
            {
                stopLevelSeries.Adapter = Adapter.StopLevelSeries;
                stopLevelSeries.RestoreFromAdapter();
            }
        }

        /// <summary>
        /// Saved under its own type name: StrategyTreeItemGroup's adapter already uses "Strategy".
        /// </summary>
        [XmlType(TypeName = "StrategyAdapter")]
        public class PersistencyAdapter : Markers.Persistency.PersistencyAdapter
        {
            [SerializationTarget]
            public string Name { get; set; }

            [SerializationTarget]
            public double SeedMoney { get; set; }

            [SerializationTarget]
            public decimal Commission { get; set; }

            [SerializationTarget]
            public StopType StopType { get; set; }

            [SerializationTarget]
            public decimal StopValue { get; set; }

            [SerializationTarget]
            public decimal StopValue2 { get; set; }

            [SerializationTarget]
            public bool IsTrailingStopPercent { get; set; }

            [SerializationTarget]
            public StopRisk StopRisk { get; set; }

            [SerializationTarget]
            public int FixVolume { get; set; }

            [SerializationTarget]
            public decimal RiskPercent { get; set; }

            [SerializationTarget]
            public bool IsDrawCandle { get; set; }

            [SerializationTarget]
            public string PositionWithoutCandleColor { get; set; }

            [SerializationTarget]
            public string OpenLongCandleColor { get; set; }

            [SerializationTarget]
            public string OpenShortCandleColor { get; set; }

            [SerializationTarget]
            public DateTime StartOpenTradingTime { get; set; }

            [SerializationTarget]
            public DateTime EndOpenTradingTime { get; set; }

            [SerializationTarget]
            public DateTime StartCloseTradingTime { get; set; }

            [SerializationTarget]
            public DateTime EndCloseTradingTime { get; set; }

            [SerializationTarget]
            public DateTime CloudFilterStartOpenTradingTime { get; set; }

            [SerializationTarget]
            public DateTime CloudFilterEndOpenTradingTime { get; set; }

            [SerializationTarget]
            public DateTime CloudFilterStartCloseTradingTime { get; set; }

            [SerializationTarget]
            public DateTime CloudFilterEndCloseTradingTime { get; set; }

            [SerializationTarget]
            public List<StrategyIndicatorItem.PersistencyAdapter> LongOpenIndicatorItems { get; set; }

            [SerializationTarget]
            public List<StrategyShapeItem.PersistencyAdapter> LongOpenShapeItems { get; set; }

            [SerializationTarget]
            public List<StrategyIndicatorItem.PersistencyAdapter> LongCloseIndicatorItems { get; set; }

            [SerializationTarget]
            public List<StrategyShapeItem.PersistencyAdapter> LongCloseShapeItems { get; set; }

            [SerializationTarget]
            public List<StrategyIndicatorItem.PersistencyAdapter> ShortOpenIndicatorItems { get; set; }

            [SerializationTarget]
            public List<StrategyShapeItem.PersistencyAdapter> ShortOpenShapeItems { get; set; }

            [SerializationTarget]
            public List<StrategyIndicatorItem.PersistencyAdapter> ShortCloseIndicatorItems { get; set; }

            [SerializationTarget]
            public List<StrategyShapeItem.PersistencyAdapter> ShortCloseShapeItems { get; set; }

            [SerializationTarget]
            public List<FiltrationCloudIndicatorItem.PersistencyAdapter> FiltrationIndicators { get; set; }

            [SerializationTarget]
            public List<FiltrationCloudIndicatorItem.PersistencyAdapter> FiltrationCloudIndicators { get; set; }

            [SerializationTarget]
            public StopLevelSeries.PersistencyAdapter StopLevelSeries { get; set; }

            /// <summary>
            /// A deep copy: the conditions, filters and stop line settings are copied through their
            /// own Copy methods, so the copy shares nothing with source.
            /// </summary>
            public static PersistencyAdapter Copy(PersistencyAdapter source)
            {
                // Strings, dates, numbers and enums are assigned as they are, as none of them can
                // be changed through a shared reference.
                return new PersistencyAdapter
                {
                    Name = source.Name,
                    SeedMoney = source.SeedMoney,
                    Commission = source.Commission,
                    StopType = source.StopType,
                    StopValue = source.StopValue,
                    StopValue2 = source.StopValue2,
                    IsTrailingStopPercent = source.IsTrailingStopPercent,
                    StopRisk = source.StopRisk,
                    FixVolume = source.FixVolume,
                    RiskPercent = source.RiskPercent,
                    IsDrawCandle = source.IsDrawCandle,
                    PositionWithoutCandleColor = source.PositionWithoutCandleColor,
                    OpenLongCandleColor = source.OpenLongCandleColor,
                    OpenShortCandleColor = source.OpenShortCandleColor,
                    StartOpenTradingTime = source.StartOpenTradingTime,
                    EndOpenTradingTime = source.EndOpenTradingTime,
                    StartCloseTradingTime = source.StartCloseTradingTime,
                    EndCloseTradingTime = source.EndCloseTradingTime,
                    CloudFilterStartOpenTradingTime = source.CloudFilterStartOpenTradingTime,
                    CloudFilterEndOpenTradingTime = source.CloudFilterEndOpenTradingTime,
                    CloudFilterStartCloseTradingTime = source.CloudFilterStartCloseTradingTime,
                    CloudFilterEndCloseTradingTime = source.CloudFilterEndCloseTradingTime,
                    LongOpenIndicatorItems = CopyList(source.LongOpenIndicatorItems, StrategyIndicatorItem.PersistencyAdapter.Copy),
                    LongOpenShapeItems = CopyList(source.LongOpenShapeItems, StrategyShapeItem.PersistencyAdapter.Copy),
                    LongCloseIndicatorItems = CopyList(source.LongCloseIndicatorItems, StrategyIndicatorItem.PersistencyAdapter.Copy),
                    LongCloseShapeItems = CopyList(source.LongCloseShapeItems, StrategyShapeItem.PersistencyAdapter.Copy),
                    ShortOpenIndicatorItems = CopyList(source.ShortOpenIndicatorItems, StrategyIndicatorItem.PersistencyAdapter.Copy),
                    ShortOpenShapeItems = CopyList(source.ShortOpenShapeItems, StrategyShapeItem.PersistencyAdapter.Copy),
                    ShortCloseIndicatorItems = CopyList(source.ShortCloseIndicatorItems, StrategyIndicatorItem.PersistencyAdapter.Copy),
                    ShortCloseShapeItems = CopyList(source.ShortCloseShapeItems, StrategyShapeItem.PersistencyAdapter.Copy),
                    FiltrationIndicators = CopyList(source.FiltrationIndicators, FiltrationCloudIndicatorItem.PersistencyAdapter.Copy),
                    FiltrationCloudIndicators = CopyList(source.FiltrationCloudIndicators, FiltrationCloudIndicatorItem.PersistencyAdapter.Copy),
                    StopLevelSeries = source.StopLevelSeries == null ? null : Trading.StopLevelSeries.PersistencyAdapter.Copy(source.StopLevelSeries)
                };
            }

            private static List<T> CopyList<T>(List<T> source, Func<T, T> copy)
            {
                // A null list stays null, which RestoreItems and RestoreFilters read as keeping
                // the current items.
                return source == null ? null : source.Select(copy).ToList();
            }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Raised on the calling thread.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private bool SetAndRecalculate<T>(ref T field, T value, string propertyName)
        {
            // Compared with the type's default equality; the result tells setters whether to
            // announce dependent properties.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            ScheduleUpdate();
            return true;
        }

        /// <summary>
        /// Same comparison and notification as SetAndRecalculate, but the change only needs a
        /// redraw, not new trades.
        /// </summary>
        private void SetAndRedraw<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(propertyName);
            if (panel != null)
            {
                panel.DrawAll(UpdateReason.PlotAreaInvalidated);
            }
        }

        #endregion
    }
}
