using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;
using Markers.Base;
using Markers.Communication.Infrastructure;
using Markers.Communication.Infrastructure.Messages;
using Markers.Model.Infrastructure;
using static Markers.Model.Offers;
using Markers.View.Charting.UserControls;
using Markers.Communication;

namespace Markers.Model
{
    /// <summary>
    /// Container for all business, calculated and UI related situational information
    /// </summary>
    /// <remarks>
    /// This class is implemented as a singleton, therefore direct instantiating is not possible -
    /// use Instance property to work with it.
    /// </remarks>
    public sealed class DataStore
    {
        #region Singleton implementation

        /// <summary>
        /// Gets static instance from the data store. If it doesn't exists, creates a new one.
        /// </summary>
        public static DataStore Instance
        {
            // Double-checked locking; the instance field is volatile so that a reader never sees a
            // partly built store.
            get
            {
                if (instance == null)
                {
                    lock (DataStore.syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new DataStore();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Stores singleton instance
        /// </summary>
        private static volatile DataStore instance;

        /// <summary>
        /// Creates the store and initializes all of its parts.
        /// </summary>
        private DataStore()
        {
            // The Init methods run in order. The data collections are created before computing
            // starts, and the event handlers are subscribed last.
            InitBase();

            InitDataProviders();

            InitComputing();

            InitSumComputing();

            InitTickers();

            InitStreaming();

            InitHistoricalData();
        }

        #endregion Singleton implementation

        #region Synchronization

        private static object syncRoot = new object();

        private static object syncComputing = new object();

        private static object syncHistoricalComputing = new object();

        private static object syncData = new object();

        private static object syncStreaming = new object();

        private static object syncSumComputing = new object();

        #endregion Synchronization

        #region Base

        private bool isTickersUpdated;

        private bool isStreamStoped;

        /// <summary>
        /// Subscribes to authorization changes.
        /// </summary>
        private void InitBase()
        {
            CommunicationManager.Instance.AuthorizationStatusChanged += Communication_AuthorizationStatusChanged;
        }

        /// <summary>
        /// Stops streaming on logout, loads the tickers on the first authorization.
        /// </summary>
        /// <param name="sender">originator</param>
        /// <param name="e">arguments</param>
        private void Communication_AuthorizationStatusChanged(object sender, AuthorizationStatusChangeEventArgs e)
        {
            AuthorizationStatus status = e.NewStatus;

            if (status == AuthorizationStatus.NotAuthorized)
            {
                // isStreamStoped is set after logout; nothing in the shown code reads it.
                StopStreaming();

                isStreamStoped = true;
            }
            else if (status == AuthorizationStatus.Authorized && !isTickersUpdated)
            {
                // The flag is set before the request, so the ticker list is requested only on the
                // first authorization.
                isTickersUpdated = true;

                UpdateTickers();
            }
        }

        #endregion Base

        #region Computing

        private BackgroundWorker calculatorWorker;

        private volatile List<Trade> pendingTrades;

        private volatile List<Min1Data> pendingRows;

        private volatile bool isCalculatorBusy;

        private bool isComputingEnabled;

        /// <summary>
        /// Gets or sets whether computing is enabled.
        /// </summary>
        internal bool IsComputingEnabled
        {
            get
            {
                return isComputingEnabled;
            }
            set
            {
                // Turning computing on or off only has an effect when the value changes; turning
                // it on while the worker is idle serves work queued meanwhile.
                if (value != isComputingEnabled)
                {
                    isComputingEnabled = value;

                    if (!isCalculatorBusy)
                    {
                        CheckForPendingWork();
                    }
                }
            }
        }

        /// <summary>
        /// Initializes computing.
        /// </summary>
        private void InitComputing()
        {
            pendingTrades = new List<Trade>();

            pendingRows = new List<Min1Data>();

            isCalculatorBusy = false;

            // Setting the property can already call CheckForPendingWork, so the pending lists must
            // exist before this line.
            IsComputingEnabled = true;

            calculatorWorker = new BackgroundWorker();

            calculatorWorker.DoWork += new DoWorkEventHandler(CalculatorWorkerWorking);

            calculatorWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CalculatorWorkerDone);
        }

        /// <summary>
        /// Represents work to do when working.
        /// </summary>
        /// <param name="sender">Message originator</param>
        /// <param name="e">Event args</param>
        private void CalculatorWorkerWorking(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (e.Argument is List<Trade>)
                {
                    ComputeMarketData(e.Argument as List<Trade>);
                }
                else
                {
                    ComputeMarketData(e.Argument as List<Min1Data>);
                }
            }
            catch (Exception)
            {
                // The flag is cleared on failure; the completed handler still runs and calls
                // CheckForPendingWork, which serves any queued work.
                isCalculatorBusy = false;
            }
        }

        /// <summary>
        /// Represents work to do when job done.
        /// </summary>
        /// <param name="sender">Message originator</param>
        /// <param name="e">Event args</param>
        private void CalculatorWorkerDone(object sender, RunWorkerCompletedEventArgs e)
        {
            CheckForPendingWork();
        }

        /// <summary>
        /// Checks for pending work to do, and serves out if there is sg to serve.
        /// </summary>
        private void CheckForPendingWork()
        {
            lock (syncComputing)
            {
                // The busy flag is cleared before pending work is dispatched. Intraday rows are
                // served before queued trades, and only one batch is started per call; the rest
                // waits for the next completion.
                isCalculatorBusy = false;

                if (pendingRows.Count != 0)
                {
                    List<Min1Data> rowsToProcess = new List<Min1Data>(pendingRows);
                    pendingRows.Clear();
                    UpdateCalculations(rowsToProcess);
                }
                else if (pendingTrades.Count != 0)
                {
                    List<Trade> tradesToProcess = new List<Trade>(pendingTrades);
                    pendingTrades.Clear();
                    UpdateCalculations(tradesToProcess);
                }
            }
        }

        /// <summary>
        /// Calculates all required data from given trades
        /// </summary>
        /// <param name="pendingTrades">trades</param>
        private void UpdateCalculations(List<Trade> pendingTrades)
        {
            // A trade batch is started only when neither worker is running and computing is
            // enabled; otherwise it is queued. This keeps the candle worker and the summary worker
            // from running at the same time.
            if (!isCalculatorBusy && !isSumCalculatorBusy && IsComputingEnabled && !calculatorWorker.IsBusy)
            {
                lock (syncComputing)
                {
                    if (!calculatorWorker.IsBusy)
                    {
                        isCalculatorBusy = true;

                        calculatorWorker.RunWorkerAsync(pendingTrades);
                    }
                    else
                    {
                        this.pendingTrades.AddRange(pendingTrades);
                    }
                }
            }
            else
            {
                lock (syncComputing)
                {
                    this.pendingTrades.AddRange(pendingTrades);
                }
            }
        }


        /// <summary>
        /// Calculates all required data from given intraday data
        /// </summary>
        /// <param name="pendingRows">Intraday data</param>
        private void UpdateCalculations(List<Min1Data> pendingRows)
        {
            if (!isSumCalculatorBusy && IsComputingEnabled && !calculatorWorker.IsBusy)
            {
                lock (syncComputing)
                {
                    // The worker state is checked again inside the lock, because RunWorkerAsync
                    // throws if the worker is already running.
                    if (!calculatorWorker.IsBusy)
                    {
                        isCalculatorBusy = true;

                        // The check before the lock does not look at isCalculatorBusy, so rows can
                        // be started while a trade batch has only been marked busy. The recheck of
                        // IsBusy inside the lock is the only guard here.
                        calculatorWorker.RunWorkerAsync(pendingRows);
                    }
                    else
                    {
                        this.pendingRows.AddRange(pendingRows);
                    }
                }
            }
            else
            {
                lock (syncComputing)
                {
                    this.pendingRows.AddRange(pendingRows);
                }
            }
        }

        /// <summary>
        /// Calculates all possible kind of data based on a list of given trades,
        /// including daily and 1 minute-based datas for constituents and summary
        /// lines for indices.
        /// </summary>
        /// <param name="trades">list of new trades</param>
        /// <remarks>It is assumed that passed trades are representing server's information.</remarks>
        private void ComputeMarketData(List<Trade> trades)
        {
            if (trades.Count == 0)
                return;

            Dictionary<IStockMarketItem, List<Trade>> changeSetMap = new Dictionary<IStockMarketItem, List<Trade>>();

            foreach (Trade trade in trades)
            {
                if (!changeSetMap.ContainsKey(trade.StockMarketItem))
                {
                    changeSetMap.Add(trade.StockMarketItem, new List<Trade>());
                }

                changeSetMap[trade.StockMarketItem].Add(trade);
            }

            // The flat trade lists and the trade-added event are updated before the per-item
            // candles are rebuilt.
            AddTrades(trades);

            foreach (var item in changeSetMap.Keys)
            {
                if (item is Index)
                    (item as Index).AddTrades(changeSetMap[item]);
                else if (item is Instrument)
                    (item as Instrument).AddTrades(changeSetMap[item]);

                // trades that are being added - assumed they are sorted
                var newTrades = changeSetMap[item];

                // date that needs to be cleared out if existing
                DateTime invalidatedFrom = item.Trades.Min(trade => trade.Date);

                ComputeIntra1(item, invalidatedFrom);

                // build up depending candle types
                for (ushort index = (ushort)Interval.Intra5; index <= (ushort)Interval.Daily; index++)
                {
                    // offset for fixed times - 9:29:59.9999, which is still gets to be Min5
                    if (invalidatedFrom.Minute % 5 == 0 && invalidatedFrom.Second == 0)
                        invalidatedFrom -= new TimeSpan(0, 0, 0, 1);

                    ComputeCompositeData((Interval)index, item, invalidatedFrom);
                }
            }

            UpdateSummaries(changeSetMap.Keys);
        }

        /// <summary>
        /// Calculates all possible kind of data based on a list of given intraday data,
        /// including daily and 1 minute-based datas for constituents and summary
        /// lines for indices.
        /// </summary>
        /// <param name="data">list of new intraday data</param>
        /// <remarks>It is assumed that passed trades are representing server's information.</remarks>
        private void ComputeMarketData(List<Min1Data> data)
        {
            if (data.Count == 0)
                return;

            Dictionary<IStockMarketItem, List<Min1Data>> changeSetMap = new Dictionary<IStockMarketItem, List<Min1Data>>();
            
            foreach (Min1Data min1 in data)
            {
                // The item is looked up through Instance; the constructor must have finished,
                // because this runs only on the worker.
                IStockMarketItem item = Instance.TryGetStockMarketItem(min1.TickerId);

                if (item == null)
                    continue;

                if (!changeSetMap.ContainsKey(item))
                    changeSetMap.Add(item, new List<Min1Data>());

                changeSetMap[item].Add(min1);
            }

            foreach (var item in changeSetMap.Keys)
            {
                var newdata = changeSetMap[item];
                var stockdatas = new List<StockData>();

                DateTime invalidatedFrom;

                foreach (var nd in newdata)
                {
                    DateTime date = nd.Date;
                    decimal volume = (decimal)nd.Amount;
                    decimal open = nd.Open;
                    decimal close = nd.Close;
                    decimal low = nd.Low;
                    decimal high = nd.High;

                    stockdatas.Add(new StockData(date, volume, open, close, low, high));
                }

                // Incoming one-minute rows replace any stored ones before the larger candles are
                // built from them; rows whose ticker is unknown were dropped above.
                item.Stocks.UpdateRange(Interval.Intra1, stockdatas, true, false);

                
                // date that needs to be cleared out if existing
                invalidatedFrom = stockdatas.Min(d => d.Date);

                // offset for fixed times - 9:29:59.9999, which is still gets to be Min5
                if (invalidatedFrom.Minute % 5 == 0)
                    invalidatedFrom -= new TimeSpan(0, 0, 0, 1);

                // build up depending candle types
                for (ushort index = (ushort)Interval.Intra5; index <= (ushort)Interval.Daily; index++)
                {
                    ComputeCompositeData((Interval)index, item, invalidatedFrom);
                }
            }

            UpdateSummaries(changeSetMap.Keys);
        }

        /// <summary>
        /// Calculates the best, lowest, highest, earliest, latest values for the HCP stat values
        /// based on current set HCI value
        /// </summary>
        /// <param name="marketItem">instrument</param>
        /// <param name="invalidatedFrom">date invalidation starts from</param>
        private void ComputeIntra1(IStockMarketItem marketItem, DateTime invalidatedFrom)
        {
            // collection for results
            List<StockData> results = new List<StockData>();

            // store trades collection
            var tradeCollection = marketItem.Trades;

            // target interval for shortcut use
            Interval target = Interval.Intra1;

            // ceiling or not for grouped date, equals for composite type calculation,
            // no difference between uptoLast and invalidatedFrom here
            DateTime normalizedInvalidateFrom = FloorDateTimeToInterval_Normal(invalidatedFrom, target);

            // find relevant section
            var queryData = from trade in tradeCollection
                            where trade.Date >= normalizedInvalidateFrom
                            group trade by new WrappedValue<DateTime>(CeilDateTimeToInterval(trade.Date, target)) into g
                            select new { g.Key, Collection = g };

            foreach (var entry in queryData)
            {
                DateTime date = entry.Key.Interval;

                // first of them all
                DateTime firstDate = entry.Collection.Min(t => t.Date);

                // latest
                DateTime lastDate = entry.Collection.Max(t => t.Date);

                // First and Last pick the earliest and latest trade. When several trades share the
                // boundary time, the first and the last in collection order are used.
                decimal open = entry.Collection.First(t => t.Date == firstDate).Price;

                decimal close = entry.Collection.Last(t => t.Date == lastDate).Price;

                decimal low = entry.Collection.Min(t => t.Price);

                decimal high = entry.Collection.Max(t => t.Price);

                // For example, trades at 9:30:10 (price 100, amount 5) and 9:30:50 (price 102,
                // amount 3) make one candle keyed 9:31:00 with open 100, close 102, low 100, high
                // 102 and volume 8.
                decimal volume = entry.Collection.Sum(t => (decimal)t.Amount);

                results.Add(new StockData(date, volume, open, close, low, high));
            }

            // store results in the store
            marketItem.Stocks.UpdateRange(target, results, true, false);
        }

        /// <summary>
        /// Calculates the best, lowest, highest, earliest, latest values for the sliced HCP stat values
        /// based on current set HCI value
        /// </summary>
        /// <param name="target">the interval for sliced HCP values</param>
        /// <param name="item">instrument</param>
        /// <param name="invalidatedFrom">date invalidation starts from</param>
        private void ComputeCompositeData(Interval target, IStockMarketItem item, DateTime invalidatedFrom)
        {
            // invalid target interval
            if (target < Interval.Intra1)
            {
                return;
            }

            // collection to be calculated
            List<StockData> results = new List<StockData>();

            // source interval
            Interval source;

            switch (target)
            {
                case Interval.Intra15: source = Interval.Intra5; break;
                case Interval.Intra6H: source = Interval.Intra2H; break;
                case Interval.Intra8H: source = Interval.Intra4H; break;
                case Interval.Daily: source = Interval.Intra60; break;
                // Each interval is built from the one just below it in the enum, except for the
                // ones listed above, which skip to a source whose length divides theirs evenly (15
                // minutes from 5, 6 hours from 2, 8 hours from 4, daily from hourly). This depends
                // on the order of the Interval enum.
                default: source = (Interval)(ushort)(target - 1); break;
            }

            // source hci values
            KeyedStockDataCollection stockDataCollection = item.Stocks.GetDataCollection(source);

            // normalize date to min5 interval if it is bigger than that
            DateTime normalizedInvalidateFrom = FloorDateTimeToInterval_Upper(invalidatedFrom, target);

            // find relevant section
            var queryData = from entry in stockDataCollection.GetRange(normalizedInvalidateFrom)

                            // 5 min candles aren't sliced on strict point of time (for record 8:50 most of the cases)
                            // new candle is created with a modulus normalized date so for a breakpoint date (8:55:00.000)
                            // the right position is in the provded interval (8:50:00.001 - 8:55:00.000) and not beyond 8:55:00.000
                            group entry by new WrappedValue<DateTime>(target == Interval.Intra5 ? FloorDateTimeToInterval_Upper(entry.Date, target) : CeilDateTimeToInterval(entry.Date, target)) into g
                            select new { g.Key, Collection = g };

            foreach (var entry in queryData)
            {
                DateTime date = entry.Key.Interval;

                DateTime firstDate = entry.Collection.Min(d => d.Date);

                DateTime lastDate = entry.Collection.Max(d => d.Date);

                decimal open = entry.Collection.First(t => t.Date == firstDate).Open;

                decimal close = entry.Collection.Last(t => t.Date == lastDate).Close;

                decimal low = entry.Collection.Min(sd => sd.Low);

                decimal high = entry.Collection.Max(sd => sd.High);

                decimal volume = entry.Collection.Sum(sd => sd.Volume);

                results.Add(new StockData(date, volume, open, close, low, high));
            }

            // store results in the store
            item.Stocks.UpdateRange(target, results, true, false);
        }

        /// <summary>
        /// Calculates and store the best, lowest, highest, earliest, latest values for
        /// the composite HCP stat values based on current set Weekly or Monthly value
        /// </summary>
        /// <param name="target">the interval for composite HCP values</param>
        /// <param name="item">instrument</param>
        /// <param name="date">
        /// Date is mandatory for values that are not "current week/month" based,
        /// but should be null for current week/month.
        /// </param>
        /// <remarks>
        /// Date source values are always derived from Daily.
        /// </remarks>
        private StockData TryUpdateCompositeHistoricalData(Interval target, IStockMarketItem item,
            DateTime? date = null)
        {
            // unhandled interval
            if (target < Interval.Weekly)
            {
                return null;
            }

            bool isToday = false;

            DateTime today = DateTime.Today;

            KeyedStockDataCollection stockDay = item.Stocks.GetDataCollection(Interval.Daily);

            if (!date.HasValue)
            {
                isToday = true;

                // With no date, the current week or month is built and stamped with today's date;
                // with a date, the candle is stamped with the last daily date inside that period.
                date = (target == Interval.Weekly) ? today.StartOfWeek() :
                    today.StartOfMonth();
            }

            DateTime endDate = (target == Interval.Weekly) ? date.Value.EndOfWeek() :
                date.Value.EndOfMonth();

            IEnumerable<StockData> range = stockDay.GetRange(date.Value, endDate);

            // A period with no daily rows produces no candle, and the callers skip the null.
            if (range.Count() == 0)
                return null;

            DateTime firstDate = range.Min(sd => sd.Date);

            DateTime lastDate = range.Max(sd => sd.Date);

            decimal open = range.First(t => t.Date == firstDate).Open;

            decimal close = range.Last(t => t.Date == lastDate).Close;

            decimal low = range.Min(sd => sd.Low);

            decimal high = range.Max(sd => sd.High);

            decimal volume = range.Sum(sd => sd.Volume);

            DateTime targetDate = lastDate;
            if (isToday)
            {
                targetDate = today;
            }

            return new StockData(targetDate, volume, open, close, low, high);
        }


        /// <summary>
        /// Calculates and store the best, lowest, highest, earliest, latest values for
        /// the composite HCP stat values based on current set Weekly or Monthly value
        /// </summary>
        /// <param name="item">instrument</param>
        /// <param name="isIntradayUpdate">whether only the current week/month is updated</param>
        /// <remarks>
        /// Date source values are always derived from Daily.
        /// </remarks>
        internal void TryUpdateCompositeHistoricalData(IStockMarketItem item, bool isIntradayUpdate = false)
        {
            lock (syncHistoricalComputing)
            {

                if (item.Stocks.GetDataCollection(Interval.Daily).Count == 0)
                    return;

                List<StockData> weeklyResults = new List<StockData>();

                List<StockData> monthlyResults = new List<StockData>();

                if (isIntradayUpdate)
                {
                    StockData weekly = TryUpdateCompositeHistoricalData(Interval.Weekly, item);

                    if (weekly != null)
                        weeklyResults.Add(weekly);

                    StockData monthly = TryUpdateCompositeHistoricalData(Interval.Monthly, item);

                    if (monthly != null)
                        monthlyResults.Add(monthly);

                }
                else
                {
                    // DataAvailableFrom is read for each interval. The weekly and monthly passes
                    // walk backwards one period at a time, starting from the latest weekly or
                    // monthly date and stopping once the period holding the first daily row has
                    // been built.
                    DateTime firstAvailableDayDate = item.Stocks.DataAvailableFrom(Interval.Daily);

                    DateTime lastAvailableWeekDate = item.Stocks.DataAvailableFrom(Interval.Weekly);

                    DateTime lastAvailableMonthDate = item.Stocks.DataAvailableFrom(Interval.Monthly);

                    DateTime endOfFirstFetchedWeekDay = firstAvailableDayDate.EndOfWeek();

                    DateTime endOfFirstFetchedMonth = firstAvailableDayDate.EndOfMonth();

                    if (endOfFirstFetchedWeekDay < lastAvailableWeekDate)
                    {
                        // the recap must trace back to one full week before the last available date

                        for (DateTime startDate = lastAvailableWeekDate.StartOfWeek();
                             endOfFirstFetchedWeekDay <= startDate.EndOfWeek();
                             startDate = startDate.AddDays(-1.0).StartOfWeek())
                        {
                            StockData data;

                            // The current week goes through the no-date overload, so it is stamped
                            // with today instead of its last trading day.
                            if (DateTime.Today.StartOfWeek() == startDate)
                            {
                                data = TryUpdateCompositeHistoricalData(Interval.Weekly, item);
                            }
                            else
                            {
                                data = TryUpdateCompositeHistoricalData(Interval.Weekly, item, startDate);
                            }

                            if (data != null)
                                weeklyResults.Add(data);
                        }
                    }



                    if (endOfFirstFetchedMonth < lastAvailableMonthDate)
                    {
                        // the recap must trace back to one full month before the last available date

                        for (DateTime startDate = lastAvailableMonthDate.StartOfMonth();
                             endOfFirstFetchedMonth <= startDate.EndOfMonth();
                             startDate = startDate.AddDays(-1.0).StartOfMonth())
                        {
                            StockData data;

                            if (DateTime.Today.StartOfMonth() == startDate)
                            {
                                data = TryUpdateCompositeHistoricalData(Interval.Monthly, item);
                            }
                            else
                            {
                                data = TryUpdateCompositeHistoricalData(Interval.Monthly, item, startDate);
                            }

                            if (data != null)
                                monthlyResults.Add(data);
                        }
                    }
                }

                // weekly
                item.Stocks.UpdateRange(Interval.Weekly, weeklyResults, true, false);

                // monthly
                item.Stocks.UpdateRange(Interval.Monthly, monthlyResults, true, false);
            } // end of lock

        }

        internal void TryUpdateCompositeHistoricalDataHourly(IStockMarketItem item, bool isIntradayUpdate = false)
        {
            lock (syncHistoricalComputing)
            {

                if (item.Stocks.GetDataCollection(Interval.Intra60).Count == 0)
                    return;

                List<StockData> H2Results = new List<StockData>();

                List<StockData> H4Results = new List<StockData>();

                List<StockData> H6Results = new List<StockData>();

                List<StockData> H8Results = new List<StockData>();

                DateTime firstAvailableHourlyDate = item.Stocks.DataAvailableFrom(Interval.Intra60);

                DateTime lastAvailableH2Date = item.Stocks.DataAvailableFrom(Interval.Intra2H);

                DateTime lastAvailableH4Date = item.Stocks.DataAvailableFrom(Interval.Intra4H);

                DateTime lastAvailableH6Date = item.Stocks.DataAvailableFrom(Interval.Intra6H);

                DateTime lastAvailableH8Date = item.Stocks.DataAvailableFrom(Interval.Intra8H);

                DateTime endOfFirstFetchedtH2Day = firstAvailableHourlyDate.EndOf2Hourly(DefaultSettings.Instance.StartHour);

                DateTime endOfFirstFetchedH4Day = firstAvailableHourlyDate.EndOf4Hourly(DefaultSettings.Instance.StartHour);

                DateTime endOfFirstFetchedH6Day = firstAvailableHourlyDate.EndOf6Hourly(DefaultSettings.Instance.StartHour);

                DateTime endOfFirstFetchedH8Day = firstAvailableHourlyDate.EndOf8Hourly(DefaultSettings.Instance.StartHour);


                if (endOfFirstFetchedtH2Day < lastAvailableH2Date)
                {
                    for (DateTime startDate = lastAvailableH2Date.StartOf2Hourly(DefaultSettings.Instance.StartHour);
                            endOfFirstFetchedtH2Day <= startDate.EndOf2Hourly(DefaultSettings.Instance.StartHour);
                            startDate = startDate.AddHours(-1.0).StartOf2Hourly(DefaultSettings.Instance.StartHour))
                    {
                        StockData data = TryUpdateCompositeHistoricalDataHourly(Interval.Intra2H, item, startDate);
                            
                        if (data != null)
                            H2Results.Add(data);
                        
                    }
                }

                if (endOfFirstFetchedH4Day < lastAvailableH4Date)
                {
                    for (DateTime startDate = lastAvailableH4Date.StartOf4Hourly(DefaultSettings.Instance.StartHour);
                            endOfFirstFetchedH4Day <= startDate.EndOf4Hourly(DefaultSettings.Instance.StartHour);
                            startDate = startDate.AddHours(-1.0).StartOf4Hourly(DefaultSettings.Instance.StartHour))
                    {
                        StockData data = TryUpdateCompositeHistoricalDataHourly(Interval.Intra4H, item, startDate);
                            
                        if (data != null)
                            H4Results.Add(data);
                        
                    }
                }

                if (endOfFirstFetchedH6Day < lastAvailableH6Date)
                {
                    for (DateTime startDate = lastAvailableH6Date.StartOf6Hourly(DefaultSettings.Instance.StartHour);
                            endOfFirstFetchedH6Day <= startDate.EndOf6Hourly(DefaultSettings.Instance.StartHour);
                            startDate = startDate.AddHours(-1.0).StartOf6Hourly(DefaultSettings.Instance.StartHour))
                    {
                        StockData data = TryUpdateCompositeHistoricalDataHourly(Interval.Intra6H, item, startDate);
                            
                        if (data != null)
                            H6Results.Add(data);
                        
                    }
                }

                if (endOfFirstFetchedH8Day < lastAvailableH8Date)
                {
                    for (DateTime startDate = lastAvailableH8Date.StartOf8Hourly(DefaultSettings.Instance.StartHour);
                            endOfFirstFetchedH8Day <= startDate.EndOf8Hourly(DefaultSettings.Instance.StartHour);
                            startDate = startDate.AddHours(-1.0).StartOf8Hourly(DefaultSettings.Instance.StartHour))
                    {
                        StockData data = TryUpdateCompositeHistoricalDataHourly(Interval.Intra8H, item, startDate);
                            
                        if (data != null)
                            H8Results.Add(data);
                        
                    }
                }

                // H2
                item.Stocks.UpdateRange(Interval.Intra2H, H2Results, true, false);

                // H4
                item.Stocks.UpdateRange(Interval.Intra4H, H4Results, true, false);

                // H6
                item.Stocks.UpdateRange(Interval.Intra6H, H6Results, true, false);

                // H8
                item.Stocks.UpdateRange(Interval.Intra8H, H8Results, true, false);
            } // end of lock

        }

        /// <summary>
        /// Calculates the best, lowest, highest, earliest, latest values for
        /// the composite hourly HCP stat values based on the given multi-hour interval
        /// </summary>
        /// <param name="target">the interval for composite HCP values</param>
        /// <param name="item">instrument</param>
        /// <param name="date">start of the slot</param>
        /// <remarks>
        /// Date source values are always derived from Hourly.
        /// </remarks>
        private StockData TryUpdateCompositeHistoricalDataHourly(Interval target, IStockMarketItem item,
            DateTime date)
        {
            // unhandled interval
            if (target <= Interval.Intra60 || target >= Interval.Daily)
            {
                return null;
            }

            KeyedStockDataCollection stockHourly = item.Stocks.GetDataCollection(Interval.Intra60);

            DateTime endDate;

            switch (target)
            {

                case Interval.Intra4H: endDate = date.EndOf4Hourly(DefaultSettings.Instance.StartHour); break;
                case Interval.Intra6H: endDate = date.EndOf6Hourly(DefaultSettings.Instance.StartHour); break;
                case Interval.Intra8H: endDate = date.EndOf8Hourly(DefaultSettings.Instance.StartHour); break;
                // Any other value inside the allowed range falls back to a two-hour slot; the
                // early return above already rejects Hourly and below, and Daily and above.
                default: endDate = date.EndOf2Hourly(DefaultSettings.Instance.StartHour); break;
            }

            IEnumerable<StockData> range = stockHourly.GetRangeHourly(date, endDate);

            if (range.Count() == 0)
                return null;

            DateTime firstDate = range.Min(sd => sd.Date);

            DateTime lastDate = range.Max(sd => sd.Date);

            decimal open = range.First(t => t.Date == firstDate).Open;

            decimal close = range.Last(t => t.Date == lastDate).Close;

            decimal low = range.Min(sd => sd.Low);

            decimal high = range.Max(sd => sd.High);

            decimal volume = range.Sum(sd => sd.Volume);


            // Hourly composites are stamped with the end of their slot, while weekly and monthly
            // ones are stamped with their last daily row.
            return new StockData(endDate, volume, open, close, low, high);
        }


        /// <summary>
        /// Gets amount of ticks in a timespan for an interval.
        /// </summary>
        /// <param name="interval">interval</param>
        /// <returns>amount of ticks</returns>
        private long GetIntervalInTicks(Interval interval)
        {
            TimeSpan normalizedInterval;

            switch (interval)
            {
                case Interval.Intra5: normalizedInterval = new TimeSpan(0, 5, 0); break;
                case Interval.Intra10: normalizedInterval = new TimeSpan(0, 10, 0); break;
                case Interval.Intra15: normalizedInterval = new TimeSpan(0, 15, 0); break;
                case Interval.Intra30: normalizedInterval = new TimeSpan(0, 30, 0); break;
                case Interval.Intra60: normalizedInterval = new TimeSpan(1, 0, 0); break;
                case Interval.Intra2H: normalizedInterval = new TimeSpan(2, 0, 0); break;
                case Interval.Intra4H: normalizedInterval = new TimeSpan(4, 0, 0); break;
                case Interval.Intra6H: normalizedInterval = new TimeSpan(6, 0, 0); break;
                case Interval.Intra8H: normalizedInterval = new TimeSpan(8, 0, 0); break;
                case Interval.Daily: normalizedInterval = new TimeSpan(1, 0, 0, 0); break;
                case Interval.Weekly: normalizedInterval = new TimeSpan(7, 0, 0, 0); break;
                // A month is taken as a fixed 30 days, so flooring or ceiling to Monthly does not
                // follow calendar months.
                case Interval.Monthly: normalizedInterval = new TimeSpan(30, 0, 0, 0); break;
                // Min1 and every interval not listed fall back to one minute.
                default: normalizedInterval = new TimeSpan(0, 1, 0); break;
            }

            return normalizedInterval.Ticks;
        }

        /// <summary>
        /// Removes date's intraday overflow from its floored date.
        /// Greather than operation is used for mins higher that 1, since there is no point in a hour value - 9:30:59.9999 is still min30 record.
        /// </summary>
        /// <param name="date">input dateTime</param>
        /// <param name="interval">interval that gets compared with</param>
        /// <returns>Ceil DateTime result</returns>
        private DateTime FloorDateTimeToInterval_Upper(DateTime date, Interval interval)
        {
            long normalizedInterval = GetIntervalInTicks(interval);

            // Integer division drops the remainder, so with a 5-minute interval 9:27:40 floors to
            // 9:25:00; one second is then added, giving 9:25:01, so a candle that closes exactly
            // on 9:25:00 falls before this point and is left out.
            DateTime floored = new DateTime(((date.Ticks / normalizedInterval) * normalizedInterval));

            return floored.AddSeconds(1.0);
        }

        /// <summary>
        /// Removes date's intraday overflow from its floored date.
        /// </summary>
        /// <param name="date">input dateTime</param>
        /// <param name="interval">interval that gets compared with</param>
        /// <returns>Floored DateTime result</returns>
        private DateTime FloorDateTimeToInterval_Normal(DateTime date, Interval interval)
        {
            long normalizedInterval = GetIntervalInTicks(interval);

            return new DateTime(((date.Ticks / normalizedInterval) * normalizedInterval));
        }

        /// <summary>
        /// Normalizes a given datetime ceiled by an interval.
        /// </summary>
        /// <param name="date">date to be normalized</param>
        /// <param name="interval">interval</param>
        /// <returns>normalized datetimhe</returns>
        private DateTime CeilDateTimeToInterval(DateTime date, Interval interval)
        {
            long normalizedInterval = GetIntervalInTicks(interval);

            // Adding interval-1 ticks before dividing rounds up unless the date is already on a
            // boundary: with a 1-minute interval 9:30:00.0001 becomes 9:31:00, while 9:30:00 stays
            // 9:30:00. Each candle is therefore keyed by its closing time.
            return new DateTime(((date.Ticks + normalizedInterval - 1) / normalizedInterval) * normalizedInterval);

        }
        #endregion Computing

        #region DataProviders

        /// <summary>
        /// Initializes all data providers.
        /// </summary>
        private void InitDataProviders()
        {
            indices = new KeyedTickerBasedCollection<Index>();

            stockMarketItems = new KeyedStockMarketItemCollection();

            TickerTree = new LogicalGroup()
            {
                FullName = string.Empty,

                TickerName = string.Empty
            };

            MarketStockTree = new LogicalGroup()
            {
                FullName = string.Empty,

                TickerName = string.Empty
            };

            trades = new List<Trade>();

            trades_ReversedOrder = new List<Trade>();

            summaryItems = new KeyedSummaryItemCollection();

            indexLevelGroups = new KeyedTickerBasedCollection<LogicalGroup>();

        }

        #region Trade related
        internal void AddTrades(List<Trade> trades)
        {
            this.trades.AddRange(trades);

            // complexity calculation: new elements (new trades) * insert before list segment...
            // so we need to actually invert the range before we insert it into the place
            List<Trade> reversedTrades = new List<Trade>(trades);
            // New trades are reversed and inserted at the front in one block, so that the newest
            // trade ends up first in the reversed list.
            reversedTrades.Reverse();

            trades_ReversedOrder.InsertRange(0, reversedTrades);

            OnFlatTradesUpdated(trades);
        }

        /// <summary>
        /// Gets current list of trades.
        /// </summary>
        public IEnumerable<Trade> Trades
        {
            get
            {
                // The list handed out follows the order set in DefaultSettings; it is the live
                // list, not a copy.
                if (TradesOrder != ListingOrder.Normal)
                    return trades_ReversedOrder;
                else
                    return trades;
            }
        }
        #endregion Trade related

        #region Summary related

        /// <summary>
        /// Raises an event about that the summary (SV) list has been updated.
        /// </summary>
        /// <param name="changeSet">updated summaries</param>
        private void OnSummaryUpdated(IEnumerable<SummaryItem> changeSet)
        {
            if (SummaryUpdated != null)
                SummaryUpdated(this, new DataUpdatedEventArgs<SummaryItem>(changeSet));
        }

        #endregion Summary related

        #endregion DataProvider

        #region Historical data

        /// <summary>
        /// Sets the amount of GetData requests to wait for before streaming starts.
        /// </summary>
        /// <param name="count">iteration count</param>
        public void SetGetDataCount(int count)
        {
            getDataCount = count;
        }

        /// <summary>
        /// Initializes items needed for Historical data's fetching.
        /// </summary>
        private void InitHistoricalData()
        {
            CommunicationManager.Instance.CommunicationError += Instance_CommunicationError;
        }

        /// <summary>
        /// Calls GetDataCompleted even when there is an error as well.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Instance_CommunicationError(object sender, CommunicationErrorEventArgs e)
        {
            if (GetDataCompleted != null)
                GetDataCompleted(this, null);
        }

        /// <summary>
        /// Requests historical data of an instrument for a time range and
        /// translates it to a sequence of StockData objects.
        /// </summary>
        /// <param name="stockMarketItem">instrument</param>
        /// <param name="from">starting time</param>
        /// <param name="to">ending time</param>
        /// <param name="interval">interval</param>
        internal void GetData(IStockMarketItem stockMarketItem, DateTime from, DateTime to, Interval interval)
        {
            GetDataWarningType? warning = PermissionCheck(stockMarketItem, interval);

            // fire the event if there is a problem
            GetDataAbortedEventArgs dataAborted = new GetDataAbortedEventArgs(stockMarketItem.TickerName, interval, warning);
            if (dataAborted.Type != null)
            {
                // need to break if GetData is not possible
                if (GetDataAborted != null)
                {
                    GetDataAborted(this, dataAborted);
                }

                return;
            }

            if (BeginGetData != null)
                BeginGetData(this, new GetDataEventArgs(stockMarketItem.TickerName, interval));

            Action<ResponseEventArgs> actionToDo = (result) =>
            {
                // Event needs to be fired to update GUI.
                if (GetDataCompleted != null)
                    GetDataCompleted(this, new GetDataEventArgs(stockMarketItem.TickerName, interval));

                // An empty response ends the request without storing data, after the GUI has
                // already been told it completed.
                if (result.Response.Length == 0)
                    return;

                if (BaseResponse.IsErrorInsufficientPermissionMessage(result.Response))
                {
                    // A permission error stops all later requests for this item, because
                    // PermissionCheck returns InsufficientPermission while IsPermission is false.
                    stockMarketItem.Permissions.IsPermission = false;

                    if (GetDataAborted != null)
                    {
                        GetDataAborted(this, new GetDataAbortedEventArgs(stockMarketItem.TickerName, interval,
                            GetDataWarningType.InsufficientPermission));
                    }
                }
                else if (!BaseResponse.IsErrorMessage(result.Response))
                {
                    GetDataResponse response = GetDataResponse.Deserialize(result.Response);

                    lock (syncData)
                    {
                        List<StockData> stockDatas = new List<StockData>();
                        foreach (StockDataRow row in response.StockData)
                        {
                            stockDatas.Add(new StockData(row.Date, row.Volume, row.Open, row.Close, row.Low, row.High));
                        }

                        stockMarketItem.Stocks.UpdateRange(interval, stockDatas, true, false);
                    }
                }
                else
                {
                    if (BaseResponse.IsErrorInsufficientPermissionMessage(result.Response))
                    {
                        stockMarketItem.Permissions.IsPermission = false;

                        if (GetDataAborted != null)
                        {
                            GetDataAborted(this, new GetDataAbortedEventArgs(stockMarketItem.TickerName, interval,
                                GetDataWarningType.InsufficientPermission));
                        }
                    }

                    Logger.Instance.Log(String.Format("{0} Hiba: {1}", ModelResources.Logger_Group_HistoData,
                        String.Format(Markers.Communication.Infrastructure.Resources.LegacyErrors.DeserializationError, result.Response[0])),
                        Logger.LogType.Warning);
                }
            };

            CommunicationManager.Instance.RequestData(
                new GetDataMessage()
                {
                    InstrumentId = stockMarketItem.Id,
                    From = from,
                    To = to,
                    Interval = Markers.Communication.Infrastructure.Resources.LegacyConstants.ResourceManager.GetString(String.Format(INTERVAL_FORMAT, interval.ToString()))
                }, // message
                EncapsulateBusinessResponseHandler(actionToDo) // business callback
            );
        }

        /// <summary>
        /// Requests a given amount of historical data rows of an instrument and
        /// translates them to a sequence of StockData objects.
        /// </summary>
        /// <remarks>
        /// Start = skip
        /// Limit = take
        /// </remarks>
        /// <param name="stockMarketItem">instrument</param>
        /// <param name="skip">row in row skip</param>
        /// <param name="take">amount of rows to return</param>
        /// <param name="interval">interval</param>
        internal void GetData(IStockMarketItem stockMarketItem, int skip, int take, Interval interval)
        {
            GetDataWarningType? warning = PermissionCheck(stockMarketItem, interval);

            // fire the event if there is a problem
            GetDataAbortedEventArgs dataAborted = new GetDataAbortedEventArgs(stockMarketItem.TickerName, interval, warning);
            if (dataAborted.Type != null)
            {
                // A refused request never reaches GetDataResponseCompleted, so the counter is
                // lowered here; otherwise streaming would wait for a response that never comes.
                --getDataCount;

                // need to break if GetData is not possible
                if (GetDataAborted != null)
                {
                    GetDataAborted(this, dataAborted);
                }

                return;
            }

            if (BeginGetData != null)
                BeginGetData(this, new GetDataEventArgs(stockMarketItem.TickerName, interval));

            Action<ResponseEventArgs> actionToDo = (result) =>
            {
                // Event needs to be fired to update GUI.
                if (GetDataCompleted != null)
                    GetDataCompleted(this, new GetDataEventArgs(stockMarketItem.TickerName, interval));

                if (result.Response.Length == 0)
                {
                    // An empty response is still stored with the last flag set, so the collection
                    // is marked as having no more rows for this interval.
                    stockMarketItem.Stocks.UpdateRange(interval, new List<StockData>(), true, true);
                }
                else if (!BaseResponse.IsErrorMessage(result.Response))
                {
                    // deserialize the result

                    GetDataByAmountResponse response = GetDataByAmountResponse.Deserialize(result.Response);

                    if (response != null)
                    {
                        lock (syncData)
                        {
                            List<StockData> stockDatas = new List<StockData>();

                            foreach (StockDataRow row in response.StockData)
                            {
                                stockDatas.Add(new StockData(row.Date, row.Volume, row.Open, row.Close, row.Low, row.High));
                            }

                            // The requested row count is capped at the server maximum before it is
                            // compared, so a full page (count equal to take) is not mistaken for
                            // the end of the data; a shorter page marks the collection as
                            // complete.
                            int maxQuerySize = int.Parse(Markers.Communication.Infrastructure.Resources.LegacyConstants.MaxQuerySize);

                            if (take > maxQuerySize)
                                take = maxQuerySize;

                            // update datas in the stock datacollection
                            stockMarketItem.Stocks.UpdateRange(interval, stockDatas, true, (stockDatas.Count < take));
                        }
                    }
                }
                else
                {
                    if (BaseResponse.IsErrorInsufficientPermissionMessage(result.Response))
                    {
                        stockMarketItem.Permissions.IsPermission = false;

                        if (GetDataAborted != null)
                        {
                            GetDataAborted(this, new GetDataAbortedEventArgs(stockMarketItem.TickerName, interval,
                                GetDataWarningType.InsufficientPermission));
                        }
                    }

                    Logger.Instance.Log(String.Format("{0} Hiba: {1}", ModelResources.Logger_Group_HistoData,
                        String.Format(Markers.Communication.Infrastructure.Resources.LegacyErrors.DeserializationError, result.Response[0])),
                        Logger.LogType.Warning);
                }
            };

            CommunicationManager.Instance.RequestData(
                new GetDataByAmountMessage()
                {
                    InstrumentId = stockMarketItem.Id,
                    Start = skip,
                    Limit = take,
                    Interval = Markers.Communication.Infrastructure.Resources.LegacyConstants.ResourceManager.GetString(String.Format(INTERVAL_FORMAT, interval.ToString()))
                },
                EncapsulateBusinessResponseHandler(actionToDo, GetDataResponseCompleted));
        }

        /// <summary>
        /// Response completed event for GetData commands.
        /// </summary>
        private void GetDataResponseCompleted()
        {
            // Stream opened only when all GetData are valid and complete
            --getDataCount;

            // Streaming starts once, after every expected row-count request has either finished or
            // been refused. Refused requests lower the counter in GetData, because they never
            // reach this callback.
            if (!streamStarted && getDataCount <= 0)
            {
                StartStreaming();
                streamStarted = true;
            }
        }

        /// <summary>
        /// Checks if a given item with a given interval is allowed to perform a request.
        /// </summary>
        /// <param name="stockMarketItem">graphic item</param>
        /// <param name="interval">interval</param>
        /// <returns>result type. Null if permission is valid.</returns>
        private GetDataWarningType? PermissionCheck(IStockMarketItem stockMarketItem, Interval interval)
        {
            if (!stockMarketItem.Permissions.IsPermission)
            {
                return GetDataWarningType.InsufficientPermission;
            }
            else
            {
                bool? permissionFlag = stockMarketItem.Permissions.HasPermission(interval);

                // A null from HasPermission, meaning no flag for the interval, is treated as
                // allowed; only an explicit false refuses the request.
                if (permissionFlag.HasValue && !permissionFlag.Value)
                {
                    return GetDataWarningType.NotSupportedInterval;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion Historical data

        #region Streaming

        /// <summary>
        /// Initializes all the necessary items for Streaming to be able perform.
        /// </summary>
        private void InitStreaming()
        {
            pendingLines = new List<string>();

            unresolvedChunk = String.Empty;

            CommunicationManager.Instance.StreamingStatusChanged += StreamingStatusChanged;

            CommunicationManager.Instance.IntradayResponseReceived += IntradayResponseReceived;

            CommunicationManager.Instance.Min1ResponseReceived += Instance_Min1ResponseReceived;

            CommunicationManager.Instance.StreamedResponseChunkReceived += StreamedResponseChunkReceived;
        }

        /// <summary>
        /// Event handler for an intradata response callback for the new engine 
        /// mechanism.
        /// </summary>
        /// <param name="sender">originator</param>
        /// <param name="e">arguments</param>
        private void Instance_Min1ResponseReceived(object sender, Min1ResponseEventArgs e)
        {
            // must lock - data could get modified by calculator if it is fired from GetData
            lock (syncStreaming)
            {
                // status processing

                TickerStatusProcessingStrategy statusStrategy = new TickerStatusProcessingStrategy();

                foreach (TickerStatusUpdate row in e.StatusUpdates)
                {
                    statusStrategy.Process(row);
                }

                // indicativa processing

                IndicativePriceProcessingStrategy indicativeStrategy = new IndicativePriceProcessingStrategy();

                foreach (IndicativePriceRow row in e.IndicativePriceRows)
                {
                    indicativeStrategy.Process(row);
                }


                if (statusStrategy.ChangeSet.Count > 0)
                {
                    // filter out items that are present in the session
                    IEnumerable<SummaryItem> rangeToFire = summaryItems.Where(i => statusStrategy.ChangeSet.Contains(i.StockMarketItem));

                    OnSummaryUpdated(rangeToFire);
                }

                UpdateCalculations(e.Datas);
            }
        }

        /// <summary>
        /// Event handler for an intraday response callback.
        /// </summary>
        /// <param name="sender">originator</param>
        /// <param name="e">arguments</param>
        void IntradayResponseReceived(object sender, IntradayResponseEventArgs e)
        {
            // must lock - data could get modified by calculator if it is fired from GetData
            lock (syncStreaming)
            {
                // status processing

                TickerStatusProcessingStrategy statusStrategy = new TickerStatusProcessingStrategy();

                foreach (TickerStatusUpdate row in e.StatusUpdates)
                {
                    statusStrategy.Process(row);
                }

                if (statusStrategy.ChangeSet.Count > 0)
                {
                    // filter out items that are present in the session
                    IEnumerable<SummaryItem> rangeToFire = summaryItems.Where(i => statusStrategy.ChangeSet.Contains(i.StockMarketItem));

                    OnSummaryUpdated(rangeToFire);
                }

                // trade processing

                TradeProcessingStrategy strategy = new TradeProcessingStrategy();

                // Trades are processed oldest first, because the candle code expects them in
                // order.
                List<TradeRow> orderedTrades = e.Trades.OrderBy(i => i.Date).ToList();

                // process
                foreach (TradeRow row in orderedTrades)
                {
                    strategy.Process(row);
                }

                UpdateCalculations(strategy.PendingTrades);
            }
        }

        /// <summary>
        /// Event handler for an stream response callback.
        /// </summary>
        /// <param name="sender">originator</param>
        /// <param name="e">arguments</param>
        void StreamedResponseChunkReceived(object sender, StreamResponseChunkEventArgs e)
        {
            // must lock - data could get modified by calculator if it is fired from GetData
            lock (syncStreaming)
            {
                // divide into single words
                string workingChunk = unresolvedChunk + e.Chunk;

                // never divide words
                int lastDelimiter = workingChunk.LastIndexOf(DELIMITER);

                // When no delimiter is found, lastDelimiter is -1 and the delimiter length is 1,
                // so Substring(0) keeps the whole chunk as the unresolved tail for the next call.
                unresolvedChunk = workingChunk.Substring(lastDelimiter + DELIMITER.ToString().Length);

                if (lastDelimiter != -1)
                {
                    // Only the text before the last delimiter is split into lines here; the
                    // partial line after it has already been saved in unresolvedChunk, so a line
                    // cut across two chunks is joined before it is parsed.
                    workingChunk = workingChunk.Remove(lastDelimiter);
                }
                else
                {
                    workingChunk = String.Empty;
                }

                // The working chunk is split into complete lines. If no delimiter was found, the
                // chunk is only kept in unresolvedChunk and no line is split here.
                string[] pendingLines_local = workingChunk.Split(new char[] { DELIMITER });

                pendingLines.AddRange(pendingLines_local);

                ProcessLines();
            }
        }

        /// <summary>
        /// Processes pending lines in a single execution.
        /// </summary>
        private void ProcessLines()
        {
            Dictionary<string, ProcessingStrategy> processors = new Dictionary<string, ProcessingStrategy>();

            TickerStatusProcessingStrategy statusStrategy = new TickerStatusProcessingStrategy();

            TradeProcessingStrategy tradeStrategy = new TradeProcessingStrategy();

            AskProcessingStrategy askStrategy = new AskProcessingStrategy();

            BidProcessingStrategy bidStrategy = new BidProcessingStrategy();

            IndicativePriceProcessingStrategy indicativeStrategy = new IndicativePriceProcessingStrategy();

            processors.Add(Markers.Communication.Infrastructure.Resources.LegacyConstants.StreamData_SuspensionInfo, statusStrategy);

            processors.Add(Markers.Communication.Infrastructure.Resources.LegacyConstants.StreamData_Trade, tradeStrategy);

            processors.Add(Markers.Communication.Infrastructure.Resources.LegacyConstants.StreamData_Ask, askStrategy);

            processors.Add(Markers.Communication.Infrastructure.Resources.LegacyConstants.StreamData_Bid, bidStrategy);

            processors.Add(Markers.Communication.Infrastructure.Resources.LegacyConstants.StreamData_IndicativePrice, indicativeStrategy);

            processors.Add(Markers.Communication.Infrastructure.Resources.LegacyConstants.StreamData_Close, new CloseSignProcessingStrategy());

            processors.Add(Markers.Communication.Infrastructure.Resources.LegacyConstants.StreamData_HeartBeat, new HeartBeatSignProcessingStrategy());

            foreach (string pendingLine in pendingLines)
            {
                if (String.IsNullOrWhiteSpace(pendingLine))
                    continue;

                string[] parts = pendingLine.Split(Markers.Communication.Infrastructure.Resources.LegacyConstants.Delimiter[0]);
                string processorKey = String.Empty;
                // A processor key is read only from a first field of exactly two characters, and
                // its second character is used; any other first field leaves the key empty, so no
                // processor matches and the line is skipped.
                if (parts[0].Length == 2)
                {
                    processorKey = parts[0].Substring(1);
                }

                if (processors.ContainsKey(processorKey))
                {
                    if (!processors[processorKey].Process(parts))
                    {
                        Logger.Instance.Log(String.Format("{0} Ismeretlen adattípus. {1}",
                            ModelResources.Logger_Group_Stream, pendingLine),
                            Logger.LogType.Warning);

                        // A line that the matching processor rejects is skipped; the lines after
                        // it are still processed.
                        continue;
                    }
                    else
                    {
                        // The close-reason message box can be shown only once per store lifetime,
                        // and only for the first line processed successfully, because isFirstAlert
                        // is cleared whatever that line's type is.
                        if (isFirstAlert)
                        {
                            isFirstAlert = false;

                            if (processorKey == Markers.Communication.Infrastructure.Resources.LegacyConstants.StreamData_Close)
                            {
                                if (parts.Length == 3)
                                {
                                    if (parts[2] == "ERR02: Nincs bejelentkezve a felhasználó!")
                                    {
                                        MessageBox.Show("Kérjük ellenőrizze, hogy nincs-e bejelentkezve a Példaportál árfolyamoldalára böngészőből." + Environment.NewLine + Environment.NewLine + "Amennyiben igen kérjük jelentkezzen ki, mert az adatfolyamot csak ebben az esetben lehet elindítani!", "Stream lezárás", MessageBoxButton.OK, MessageBoxImage.Warning);
                                    }
                                    else
                                    {
                                        MessageBox.Show("A szerver ismeretlen okból lezárta az adatfolyamot!", "Stream lezárás", MessageBoxButton.OK);
                                    }

                                }
                                else
                                {
                                    MessageBox.Show("A szerver ismeretlen okból lezárta az adatfolyamot!", "Stream lezárás", MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            }
                        }
                    }
                }
            }

            // clear at the end of the processing
            pendingLines.Clear();

            if (statusStrategy.ChangeSet.Count > 0)
            {
                // filter out items that are present in the session
                IEnumerable<SummaryItem> rangeToFire = summaryItems.Where(i => statusStrategy.ChangeSet.Contains(i.StockMarketItem));

                OnSummaryUpdated(rangeToFire);
            }

            if (askStrategy.HasPendingChanges || bidStrategy.HasPendingChanges)
            {
                // unique set
                var changeSet = askStrategy.PendingSummarySources.Union(bidStrategy.PendingSummarySources);

                UpdateSummaries(changeSet);
            }

            UpdateCalculations(tradeStrategy.PendingTrades);
        }

        /// <summary>
        /// Begins intraday data streaming.
        /// </summary>
        internal void StartStreaming()
        {
            CommunicationManager.Instance.GetIntradayData();
        }

        /// <summary>
        /// Stops source streaming if it is started in this session.
        /// </summary>
        internal void StopStreaming()
        {
            CommunicationManager.Instance.StopStreaming();
        }

        /// <summary>
        /// Connection status changed event handler.
        /// </summary>
        /// <param name="sender">originator</param>
        /// <param name="e">arguments</param>
        private void StreamingStatusChanged(object sender, EventArgs e)
        {
            switch (CommunicationManager.Instance.StreamingStatus)
            {
                case CommunicationManager.StreamingState.Connected:
                    ResetAffectedStoreData();

                    // Other states keep the stored data.
                    break;

                case CommunicationManager.StreamingState.Connecting:
                case CommunicationManager.StreamingState.NotConnected:
                default:
                    break;
            }
        }

        /// <summary>
        /// Resets all kind of data affected by the Streaming.
        /// </summary>
        private void ResetAffectedStoreData()
        {
            lock (syncStreaming)
            {
                // Stored trades are cleared on reconnect only if any exist, so that the stream's
                // replay does not duplicate them.
                if (trades.Count > 0)
                {
                    pendingTrades.Clear();

                    trades.Clear();

                    trades_ReversedOrder.Clear();

                    foreach (var item in stockMarketItems)
                    {
                        item.ResetTrades();
                    }

                    pendingLines.Clear();
                }
            }
        }

        #endregion Streaming

        #region SUM Computing

        private BackgroundWorker sumCalculatorWorker;

        private volatile List<IStockMarketItem> pendingMarketItems;

        private volatile bool isSumCalculatorBusy;

        /// <summary>
        /// Initializes sum computing.
        /// </summary>
        private void InitSumComputing()
        {
            pendingMarketItems = new List<IStockMarketItem>();

            isSumCalculatorBusy = false;

            sumCalculatorWorker = new BackgroundWorker();

            sumCalculatorWorker.DoWork += new DoWorkEventHandler(SummaryCalculatorWorkerDoWork);

            sumCalculatorWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SummaryCalculatorWorkerRunWorkerCompleted);
        }

        /// <summary>
        /// Initializes summaries based on a given source collection.
        /// </summary>
        /// <param name="helperLines">source</param>
        private void PrepareSummaries(List<SummaryResponse.SummaryHelperLine> helperLines)
        {
            foreach (Index index in Indices)
            {
                if (index.FullName == ModelResources.StockExchange_BUX_Name ||
                    index.FullName == ModelResources.StockExchange_ATX_Name ||
                    index.FullName == ModelResources.StockExchange_DAX_Name)
                {
                    // insert a special bux card of the index itselft
                    if (index.FullName == ModelResources.StockExchange_BUX_Name)
                    {
                        // First throws if the summary response has no row for the BUX index.
                        var target = helperLines.Where(h => h.TickerId == index.Id).First();

                        summaryItems.Add(new SummaryItem(index, target.Close, target.PeFactor));
                    }

                    // insert subcomonents of indexx

                    foreach (Instrument instrument in index.Instruments)
                    {
                        // Only constituents that have a summary row get a card.
                        if (helperLines.Where(h => h.TickerId == instrument.Id).ToList().Count > 0)
                        {
                            var target = helperLines.Where(h => h.TickerId == instrument.Id).First();

                            summaryItems.Add(new SummaryItem(instrument, target.Close, target.PeFactor));
                        }
                    }

                    // insert subcomonents of indexx

                    foreach (Index idx in index.Indices)
                    {
                        if (helperLines.Where(h => h.TickerId == idx.Id).ToList().Count > 0)
                        {
                            var target = helperLines.Where(h => h.TickerId == idx.Id).First();

                            summaryItems.Add(new SummaryItem(idx, target.Close, target.PeFactor));
                        }
                    }
                }
            }

            foreach (var item in IndexLevelGroups)
            {
                IEnumerator<Ticker> indexChildrenCollection = item.Children.GetEnumerator();

                SummaryResponse.SummaryHelperLine target = null;

                while (indexChildrenCollection.MoveNext())
                {
                    // The cast assumes that every child of an index-level group is an Instrument.
                    Instrument marketItem = (Instrument)indexChildrenCollection.Current;

                    if (helperLines.Where(h => h.TickerId == marketItem.Id).ToList().Count > 0)
                    {
                        target = helperLines.Where(h => h.TickerId == marketItem.Id).First();
                        summaryItems.Add(new SummaryItem(marketItem, target.Close, target.PeFactor));
                    }
                }
            }
        }

        /// <summary>
        /// Computes all summary SV card information from their underlying instruments and nested summaries.
        /// </summary>
        /// <param name="sender">originator</param>
        /// <param name="e">argument</param>
        private void SummaryCalculatorWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                IEnumerable<IStockMarketItem> argument = e.Argument as IEnumerable<IStockMarketItem>;

                List<SummaryItem> result = new List<SummaryItem>();

                foreach (var item in argument)
                {
                    // going directly throgh summary collection, including summary cards 
                    // ont he index side as well.
                    // isTickerSuspended(item) -ra nem kell ellenőrizni mert a live listát nem frissítgetjük, hanem végigmetjük a kollekciót.

                    // item is either an index, either an instrument
                    if (summaryItems.Contains(item.Id))
                    {
                        SummaryItem target = summaryItems[item.Id];

                        var dailyCollection = item.Stocks.GetDataCollectionSafe(Interval.Intra1);
                        // coming in, adding values to it improves computing amount
                        if (dailyCollection != null && dailyCollection.Count > 0)
                        {
                            // Today's one-minute rows are used only to check that today has data;
                            // the values themselves come from the last daily candle below.
                            var daysToday = dailyCollection.Where(c => c != null && c.Date >= DateTime.Today);

                            // create new entry if this is a new day at its first greeting
                            if (daysToday.Count() > 0)
                            {
                                KeyedStockDataCollection daysToTryCollection = item.Stocks.GetDataCollection(Interval.Daily);

                                if (daysToTryCollection.Count > 0)
                                {
                                    StockData dayToday = daysToday.Last();

                                    StockData attemptData = daysToTryCollection.Last();

                                    // skip the item unless the last daily candle is today's: keyed by today's date (the
                                    // server's bars) or by its closing time, the next midnight (the candle that trades build)
                                    if (dayToday.Date.Date != attemptData.Date.Date && dayToday.Date.Date.AddDays(1) != attemptData.Date)
                                    {
                                        continue;
                                    }

                                    target.Date = dayToday.Date;

                                    // The open price is set only once, so a stored open survives
                                    // later updates.
                                    if (target.OpenPrice == 0M)
                                    {
                                        target.OpenPrice = attemptData.Open;
                                    }

                                    target.MaxPrice = attemptData.High;

                                    target.MinPrice = attemptData.Low;

                                    target.LastPrice = attemptData.Close;

                                    target.Volume = attemptData.Volume;
                                }
                            }
                        }

                        // is instrument - one valid offer per entry
                        if (item is Instrument)
                        {
                            Instrument marketItem = item as Instrument;

                            Offer offer;

                            // one valid offer at the most
                            offer = marketItem.Bids.BestOffers.FirstOrDefault();

                            if (offer != null)
                            {
                                target.BidPrice = offer.Price;

                                target.BidVolume = offer.Amount;
                            }

                            // one valid offer at the most
                            offer = marketItem.Asks.BestOffers.FirstOrDefault();

                            if (offer != null)
                            {
                                target.AskPrice = offer.Price;

                                target.AskVolume = offer.Amount;
                            }
                        }
                        // is summary index - add up instruments (big nested index)
                        else if (item is Index)
                        {
                            Index marketItem = item as Index;

                            Offer offer;

                            // one valid offer at the most
                            offer = marketItem.Bids.BestOffers.FirstOrDefault();

                            if (offer != null)
                            {
                                target.BidPrice = offer.Price;

                                target.BidVolume = offer.Amount;
                            }

                            // one valid offer at the most
                            offer = marketItem.Asks.BestOffers.FirstOrDefault();

                            if (offer != null)
                            {
                                target.AskPrice = offer.Price;

                                target.AskVolume = offer.Amount;
                            }
                        }

                        // handle indicativa
                        if (item.IndicativePriceRow != null)
                        {
                            target.IndicativePrice = item.IndicativePriceRow.IndicativePrice;
                        }

                        // trend can be handled for all with difference for daily datas.
                        target.Trend = (target.ChangePrice > 0M ? Trend.Increasing :
                            (target.ChangePrice < 0M ? Trend.Decreasing : Trend.Stagnating));

                        // add
                        result.Add(target);
                    }
                }

                e.Result = result;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(String.Format("{0} Probléma: {1}", ModelResources.Logger_Group_Stream, ex.Message), Logger.LogType.Warning);
            }
            finally
            {
                // The flag is cleared in finally on the worker thread, before the completed
                // handler raises events and serves queued items.
                isSumCalculatorBusy = false;
            }
        }

        /// <summary>
        /// Performs summary related strategies after the computing, like firing SummaryUpdated event and
        /// deciding wheter there is pending sum work to do.
        /// </summary>
        /// <param name="sender">originator</param>
        /// <param name="e">argument</param>
        private void SummaryCalculatorWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // If the work failed, Result is null and the event is raised with null.
            OnSummaryUpdated(e.Result as List<SummaryItem>);
            
            CheckForPendingSumWork();
        }

        /// <summary>
        /// Updates summary rows based on a given change set. Directly calls the calculation method
        /// if there is no work currently pending.
        /// </summary>
        /// <param name="changeSet">changed instruments, not necessarily unique</param>
        private void UpdateSummaries(IEnumerable<IStockMarketItem> changeSet)
        {
            // A summary run is started only when the worker is idle; otherwise the items are
            // queued and may repeat, since they are not made unique.
            if (!isSumCalculatorBusy && !sumCalculatorWorker.IsBusy)
            {
                lock (syncSumComputing)
                {
                    isSumCalculatorBusy = true;

                    try
                    {
                        sumCalculatorWorker.RunWorkerAsync(changeSet);
                    }
                    catch (Exception)
                    {
                        isSumCalculatorBusy = false;
                    }
                }
            }
            else
            {
                lock (syncSumComputing)
                {
                    pendingMarketItems.AddRange(changeSet);
                }
            }
        }

        /// <summary>
        /// Checks for pending work to do, and serves out if there is sg to serve.
        /// </summary>
        private void CheckForPendingSumWork()
        {
            List<IStockMarketItem> calculatingRetainer = new List<IStockMarketItem>();

            lock (syncSumComputing)
            {
                if (pendingMarketItems.Count != 0)
                {
                    calculatingRetainer = new List<IStockMarketItem>(pendingMarketItems);

                    pendingMarketItems.Clear();
                }
            }

            if (calculatingRetainer.Count > 0)
            {
                UpdateSummaries(calculatingRetainer);
            }

            // When summary work is done, any candle work that was queued behind it is started.
            if (!isCalculatorBusy)
            {
                CheckForPendingWork();
            }
        }

        #endregion SU, computing


        #region Tickers

        /// <summary>
        /// Initializes items needed for ticker list based actions.
        /// </summary>
        private void InitTickers()
        {
        }

        private KeyedTickerBasedCollection<Ticker> SetFlatTickerList(List<TickerRow> rows)
        {
            KeyedTickerBasedCollection<Ticker> list = new KeyedTickerBasedCollection<Ticker>();

            Dictionary<string, InstrumentType> typeMap = new Dictionary<string, InstrumentType>();
            typeMap.Add(Markers.Communication.Infrastructure.Resources.LegacyConstants.InstrumentType_Certification, InstrumentType.Certification);
            typeMap.Add(Markers.Communication.Infrastructure.Resources.LegacyConstants.InstrumentType_Currency, InstrumentType.Currency);
            typeMap.Add(Markers.Communication.Infrastructure.Resources.LegacyConstants.InstrumentType_Energy, InstrumentType.Energy);
            typeMap.Add(Markers.Communication.Infrastructure.Resources.LegacyConstants.InstrumentType_Index, InstrumentType.Index);
            typeMap.Add(Markers.Communication.Infrastructure.Resources.LegacyConstants.InstrumentType_IndexFutures, InstrumentType.IndexFutures);
            typeMap.Add(Markers.Communication.Infrastructure.Resources.LegacyConstants.InstrumentType_LogicalGroup, InstrumentType.LogicalGroup);
            typeMap.Add(Markers.Communication.Infrastructure.Resources.LegacyConstants.InstrumentType_Minerals, InstrumentType.Minerals);
            typeMap.Add(Markers.Communication.Infrastructure.Resources.LegacyConstants.InstrumentType_Share, InstrumentType.Share);
            typeMap.Add(Markers.Communication.Infrastructure.Resources.LegacyConstants.InstrumentType_ShareFutures, InstrumentType.ShareFutures);
            typeMap.Add(Markers.Communication.Infrastructure.Resources.LegacyConstants.InstrumentType_BETArv, InstrumentType.BeTaMarket);
            typeMap.Add(Markers.Communication.Infrastructure.Resources.LegacyConstants.InstrumentType_Investment, InstrumentType.Investment);

            foreach (TickerRow row in rows)
            {
                Ticker ticker = null;

                // Type codes not in the map are treated as Share. Unknown is never produced by the
                // map, so that case never skips a row.
                InstrumentType type = (typeMap.ContainsKey(row.Type)) ? typeMap[row.Type] : InstrumentType.Share;

                switch (type)
                {
                    case InstrumentType.Unknown:
                        continue;

                    case InstrumentType.Share:
                    case InstrumentType.Currency:
                    case InstrumentType.Certification:
                    case InstrumentType.ShareFutures:
                    case InstrumentType.Minerals:
                    case InstrumentType.Energy:
                    case InstrumentType.BeTaMarket:
                    case InstrumentType.Investment:
                        ticker = new Instrument()
                        {
                            Currency = row.Currency,

                            Decimals = row.Decimals,

                            ExpirationDate = row.ExpirationDate,

                            FullName = row.FullName,

                            Id = row.Id,

                            TickerName = row.TickerName,

                            Type = type,

                            Permissions = SetPermissions(row.Flags)
                        };
                        break;

                    case InstrumentType.Index:
                    case InstrumentType.IndexFutures:

                        ticker = new Index()
                        {
                            Currency = row.Currency,

                            Decimals = row.Decimals,

                            ExpirationDate = row.ExpirationDate,

                            FullName = row.FullName,

                            Id = row.Id,

                            TickerName = row.TickerName,

                            Type = type,

                            Permissions = SetPermissions(row.Flags)
                        };

                        break;

                    case InstrumentType.LogicalGroup:

                        ticker = new LogicalGroup()
                        {
                            FullName = row.FullName,

                            Id = row.Id,

                            TickerName = row.TickerName,

                            Type = type
                        };

                        break;
                }

                if (ticker != null)
                    list.Add(ticker);
            }

            return list;
        }

        private PermissionSet SetPermissions(bool[] flags)
        {
            PermissionSet permissionSet = new PermissionSet();

            for (int permissionIndex = 0; permissionIndex < flags.Length; permissionIndex++)
            {
                // Each flag's position is cast to an Interval value, so the server's flag order
                // has to match the order of the enum.
                permissionSet.Add((Interval)(ushort)permissionIndex, flags[permissionIndex]);
            }

            return permissionSet;
        }

        private void UpdateTickers()
        {
            Action<ResponseEventArgs> actionToDo = (result) =>
            {
                // deserialize
                TickerListResponse response = TickerListResponse.Deserialize(result.Response);

                // initialize collections
                lock (syncData)
                {
                    // The collections are cleared before they are refilled. stockMarketItems is
                    // not cleared here, so a second ticker load adds to it.
                    indices.Clear();

                    TickerTree.Clear();

                    indexLevelGroups.Clear();
                }

                // initialize flat collection
                KeyedTickerBasedCollection<Ticker> flatCollection = SetFlatTickerList(response.Tickers);

                foreach (TickerRow row in response.Tickers)
                {
                    // selecting ready ticker, not network item
                    Ticker ticker;

                    try
                    {
                        // Rows that were not added to the flat collection are skipped; the indexer
                        // throws for them.
                        ticker = flatCollection[row.Id];
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    // set download data (tickers that need continouos updating).
                    if (ticker is IStockMarketItem)
                    {
                        stockMarketItems.Add(ticker as IStockMarketItem);

                        // set list of indices needed for config
                        if (ticker is Index)
                        {
                            lock (syncData)
                            {
                                indices.Add(ticker as Index);
                            }
                        }
                    }

                    // set G1 = logicalgroup tree... filtered already, needed for config
                    if (ticker is LogicalGroup &&
                        CommunicationManager.Instance.Configuration.Rows.Where(r => r.Prefix == ticker.FullName).Count() > 0)
                    {
                        // Only logical groups whose name matches a market configuration prefix are
                        // kept for the footer.
                        indexLevelGroups.Add(ticker as LogicalGroup);
                    }

                    // set market category for composite
                    int marketItemId = row.MarketId;
                    int categoryItemId = row.MenuId;

                    // is constituent
                    if (marketItemId != 0 && marketItemId != ticker.Id && flatCollection.Contains(marketItemId))
                    {
                        if (flatCollection[marketItemId] is Index)
                        {
                            Index market = flatCollection[marketItemId] as Index;

                            ticker.Market = market;

                            switch (ticker.Type)
                            {
                                case InstrumentType.Index:
                                case InstrumentType.IndexFutures:

                                    // root level index data in overview
                                    market.AddIndex(ticker as Index);

                                    break;

                                default:

                                    market.AddInstrument(ticker as Instrument);

                                    break;
                            }
                        }
                    }
                    else
                    {
                        ticker.Market = null;
                    }

                    // set category (menu) if exists
                    if (categoryItemId != 0)
                    {
                        if (flatCollection.Contains(categoryItemId))
                        {
                            // The category is cast with as; if it is not a TickerGroup, the next
                            // two lines get null.
                            TickerGroup category = flatCollection[categoryItemId] as TickerGroup;

                            ticker.Group = category;

                            category.Add(ticker);
                        }
                    }
                    else
                    {
                        // Tickers with no category go to the root of the ticker tree.
                        ticker.Group = TickerTree;

                        lock (syncData)
                        {
                            TickerTree.Add(ticker);
                        }
                    }
                }
            };

            // request data
            CommunicationManager.Instance.RequestData(
                new TickerListMessage(), // message
                EncapsulateBusinessResponseHandler(actionToDo, OnTickerListConsumed) // business callback
            );
        }

        /// <summary>
        /// Ticker list response completed method.
        /// </summary>
        private void OnTickerListConsumed()
        {
            //
            // Summary ticker list request
            //

            Action<ResponseEventArgs> actionToDo = (result) =>
            {
                // deserialize
                SummaryResponse response = SummaryResponse.Deserialize(result.Response);

                // config holder
                MarketConfiguration currentConfiguration = CommunicationManager.Instance.Configuration;

                // exchanges (market levels)
                // bux category
                MarketConfiguration.MarketDefinition betDefinition = currentConfiguration.Rows.FirstOrDefault(c => c.Prefix == ModelResources.StockExchange_BET_Name);

                // atx category
                MarketConfiguration.MarketDefinition atxDefinition = currentConfiguration.Rows.FirstOrDefault(c => c.Prefix == ModelResources.StockExchange_ATX_Name);

                // dax category
                MarketConfiguration.MarketDefinition daxDefinition = currentConfiguration.Rows.FirstOrDefault(c => c.Prefix == ModelResources.StockExchange_DAX_Name);

                // fxinto category
                MarketConfiguration.MarketDefinition fxDefinition = currentConfiguration.Rows.FirstOrDefault(c => c.Prefix == ModelResources.StockExchange_FX_Name);

                // kibocsátói lvl1 bux item
                TickerGroup buxCategoryItem = indices.FirstOrDefault(i => i.FullName == ModelResources.StockExchange_BUX_Name);

                // kibocsátói lvl1  atx item
                TickerGroup atxCategoryItem = indices.FirstOrDefault(i => i.FullName == ModelResources.StockExchange_ATX_Name);

                // kibocsátói lvl1  dax item
                TickerGroup daxCategoryItem = indices.FirstOrDefault(i => i.FullName == ModelResources.StockExchange_DAX_Name);

                // valutapar
                Ticker fxCategoryItem = IndexLevelGroups.FirstOrDefault(i => i.FullName == ModelResources.StockExchange_FX_Name);

                // needed for bet components root
                // idéiglenesen itt
                TickerGroup bumix = indices.FirstOrDefault(i => i.FullName == ModelResources.StockExchange_BUMIX_Name);

                LogicalGroup bux = null; // local bux categotry
                LogicalGroup atx = null; // tmp
                LogicalGroup dax = null; // tmp
                LogicalGroup fx = null;

                if (buxCategoryItem != null && betDefinition != null)
                {
                    // kibocsátói lvl2 bux item
                    Index betIndex = new Index()
                    {
                        FullName = buxCategoryItem.FullName,
                        Id = buxCategoryItem.Id,
                        TickerName = buxCategoryItem.TickerName,
                        Type = buxCategoryItem.Type
                    };

                    bux = new LogicalGroup()
                    {
                        FullName = betDefinition.Name,

                        Type = InstrumentType.LogicalGroup,

                        Id = betIndex.Id
                    };

                    // new flat tree
                    MarketStockTree.Add(bux);

                    bux.Add(betIndex);

                    // bumix can be null if no index has that name.
                    bux.Add(bumix);
                }

                if (atxCategoryItem != null && atxDefinition != null)
                {
                    // kibocsátói lvl2 atx item
                    Index atxIndex = new Index()
                    {
                        FullName = atxCategoryItem.FullName,
                        Id = atxCategoryItem.Id,
                        TickerName = atxCategoryItem.TickerName,
                        Type = atxCategoryItem.Type
                    };

                    atx = new LogicalGroup()
                    {
                        FullName = atxDefinition.Name,

                        Type = InstrumentType.LogicalGroup,

                        Id = atxIndex.Id
                    };

                    // new flat tree
                    MarketStockTree.Add(atx);

                    atx.Add(atxIndex);
                }

                if (daxCategoryItem != null && daxDefinition != null)
                {
                    // kibocsátói lvl2 dax item
                    Index daxIndex = new Index()
                    {
                        FullName = daxCategoryItem.FullName,
                        Id = daxCategoryItem.Id,
                        TickerName = daxCategoryItem.TickerName,
                        Type = daxCategoryItem.Type
                    };

                    dax = new LogicalGroup()
                    {
                        FullName = daxDefinition.Name,

                        Type = InstrumentType.LogicalGroup,

                        Id = daxIndex.Id
                    };

                    // new flat tree
                    MarketStockTree.Add(dax);

                    dax.Add(daxIndex);
                }

                if (fxCategoryItem != null && fxDefinition != null)
                {
                    fx = new LogicalGroup()
                    {
                        FullName = fxDefinition.Name,

                        Type = InstrumentType.LogicalGroup,

                        Id = fxCategoryItem.Id
                    };

                    // new flat tree
                    MarketStockTree.Add(fx);
                }

                // kibocsátói lvl3
                foreach (SummaryResponse.SummaryHelperLine row in response.SummaryHelperLines)
                {
                    // betDefinition is used here without a null check, unlike the other markets,
                    // and bux is only set when both the BUX index and its definition exist. Only
                    // the first character of MarketId is compared.
                    if (betDefinition.Code == row.MarketId[0].ToString())
                    {
                        IStockMarketItem item = TryGetStockMarketItem(row.TickerId);

                        // because privates are also Unknowns 
                        if (item is Ticker && item.FullName != ModelResources.StockExchange_BUX_Name)
                        {
                            // The BUX index itself is skipped here because bux already holds its
                            // own copy of it.
                            bux.Add(item as Ticker);
                        }
                    }
                    else if (atxDefinition != null && atxDefinition.Code == row.MarketId[0].ToString())
                    {
                        IStockMarketItem item = TryGetStockMarketItem(row.TickerId);

                        if (item is Ticker)
                            atx.Add(item as Ticker);
                    }
                    else if (daxDefinition != null && daxDefinition.Code == row.MarketId[0].ToString())
                    {
                        IStockMarketItem item = TryGetStockMarketItem(row.TickerId);

                        if (item is Ticker)
                            dax.Add(item as Ticker);
                    }
                    else if (fxDefinition != null && fxDefinition.Code == row.MarketId[0].ToString())
                    {
                        IStockMarketItem item = TryGetStockMarketItem(row.TickerId);

                        if (item is Ticker)
                            fx.Add(item as Ticker);
                    }
                }

                // prepare summeries
                lock (syncData)
                {
                    PrepareSummaries(response.SummaryHelperLines);
                }
            };

            CommunicationManager.Instance.RequestData(
                new SummaryMessage(), // message
                EncapsulateBusinessResponseHandler(actionToDo, OnDataStorePrepared) // business callback
            );
        }

        /// <summary>
        /// Firing event if data store is ready to use.
        /// </summary>
        private void OnDataStorePrepared()
        {
            if (TickerListConsumed != null)
            {
                // Raised after the summaries have been prepared, on the worker's completion.
                TickerListConsumed(this, new EventArgs());
            }
        }

        #endregion Tickers

        #region Properties

        #region Instance or Market related properties

        /// <summary>
        /// Gets ticker tree.
        /// </summary>
        /// <remarks>
        /// 0 - Unknown
        /// 1 - IndexTree
        /// 2 - Not used?
        /// X - Logical Grouping (category instance)
        /// </remarks>
        public LogicalGroup TickerTree
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets market stock tree.
        /// </summary>
        public LogicalGroup MarketStockTree
        {
            get;
            private set;
        }


        public IEnumerable<IStockMarketItem> StockMarketItems
        {
            get
            {
                return stockMarketItems;
            }
        }

        public IStockMarketItem TryGetStockMarketItem(int id)
        {
            // Returns null instead of throwing for an unknown id.
            if (stockMarketItems.Contains(id))
                return stockMarketItems[id];
            else
                return null;
        }

        public IEnumerable<Index> Indices
        {
            get
            {
                return indices;
            }
        }

        public Index TryGetIndex(int id)
        {
            // Returns null instead of throwing for an unknown id.
            if (indices.Contains(id))
                return indices[id];
            else
                return null;
        }

        /// <summary>
        /// Gets order of trades.
        /// </summary>
        public ListingOrder TradesOrder
        {
            get
            {
                return DefaultSettings.Instance.TradesOrder;
            }
        }

        /// <summary>
        /// Gets the summary items.
        /// </summary>
        public IEnumerable<SummaryItem> SummaryItems
        {
            get
            {
                return summaryItems;
            }
        }

        /// <summary>
        /// Gets the logical groups needed in footer.
        /// </summary>
        public IEnumerable<LogicalGroup> IndexLevelGroups
        {
            get
            {
                return indexLevelGroups;
            }
        }

        #endregion Instance or Market related properties

        #region Local property instances
        /// <summary>
        /// Market ticker based container
        /// </summary>
        private KeyedStockMarketItemCollection stockMarketItems;

        /// <summary>
        /// Flat trades list, containing every single trade
        /// </summary>
        private List<Trade> trades;

        private List<Trade> trades_ReversedOrder;

        /// <summary>
        /// Flat summary list, containing every single summary
        /// </summary>
        private KeyedSummaryItemCollection summaryItems;

        /// <summary>
        /// Indices ticker based container.
        /// </summary>
        private KeyedTickerBasedCollection<Index> indices;

        /// <summary>
        /// Logical groups container that actually needed in footer.
        /// </summary>
        private KeyedTickerBasedCollection<LogicalGroup> indexLevelGroups;

        #endregion Local property instances

        #endregion Properties

        #region Event

        /// <summary>
        /// Event that is fired when trade order changes
        /// </summary>
        internal event EventHandler<DataUpdatedEventArgs<Trade>> FlatTradesUpdated;

        /// <summary>
        /// Event that is fired when "SV" list gets changed
        /// </summary>
        internal event EventHandler<DataUpdatedEventArgs<SummaryItem>> SummaryUpdated;

        /// <summary>
        /// Event that is fired when "SV" list gets changed in top10 level
        /// </summary>
        internal event EventHandler<DataUpdatedEventArgs<SummaryItem>> SummaryTop10Updated;

        /// <summary>
        /// Event that is fired when "SV" list gets changed in worst10 level
        /// </summary>
        internal event EventHandler<DataUpdatedEventArgs<SummaryItem>> SummaryWorst10Updated;

        /// <summary>
        /// Event that is fired when the ticker list and the summaries are ready to use.
        /// </summary>
        internal event EventHandler<EventArgs> TickerListConsumed;
        #endregion Event

        #region Operations
        private void OnFlatTradesUpdated(List<Trade> changeSet)
        {
            if (FlatTradesUpdated != null)
                FlatTradesUpdated(this, new DataUpdatedEventArgs<Trade>(changeSet));
        }
        #endregion Operations


        #region Characteristics

        #region Historical

        // Events that could adhere the application to modify on demand.
        public event EventHandler<GetDataAbortedEventArgs> GetDataAborted;
        public event EventHandler<GetDataEventArgs> GetDataCompleted;
        public event EventHandler<GetDataEventArgs> BeginGetData;

        private int getDataCount;

        #endregion Historical

        #region Streaming

        private bool streamStarted;

        /// <summary>
        /// Incomplete end of the last received chunk
        /// </summary>
        private string unresolvedChunk;

        private volatile List<string> pendingLines;

        private bool isFirstAlert = true;

        private const char DELIMITER = '\n';
        #endregion Streaming

        #endregion Characteristics

        #region Constants

        /// <summary>
        /// Format string for "interval" key values in depending configuration file.
        /// </summary>
        private const string INTERVAL_FORMAT = "Interval_{0}";

        #endregion Constants

        #region Live test

        internal const int H2_AMOUNT = 2;
        internal const int H4_AMOUNT = 4;
        internal const int H6_AMOUNT = 6;
        internal const int H8_AMOUNT = 8;
        internal const int WEEKLY_AMOUNT = 6;
        internal const int MONTHLY_AMOUNT = 25;

        #endregion Live test

        #region Private methods
        private Action<ResponseEventArgs> EncapsulateBusinessResponseHandler(Action<ResponseEventArgs> doWork,
            Action raiseWhenCompleted = null)
        {
            Action<ResponseEventArgs> toReturn = (result) =>
                {
                    // Each response is handled on its own background worker; the completion
                    // callback runs after doWork ends, whether or not doWork threw.
                    BackgroundWorker worker = new BackgroundWorker();

                    worker.DoWork += (bgsender, bge) => { doWork(result); };

                    worker.RunWorkerCompleted += (bgsender, bge) =>
                        {
                            if (raiseWhenCompleted != null)
                                raiseWhenCompleted();
                        };

                    worker.RunWorkerAsync();
                };

            return toReturn;
        }
        #endregion
    }
}
