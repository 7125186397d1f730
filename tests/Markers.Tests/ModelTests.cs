/*
 * Checks the singleton model (User, DataStore, CommunicationManager) against a live server reached
 * through the shared ServerFixture. The constructor makes sure the store exists and has consumed a
 * ticker list for a signed-in user. Most facts ask the server directly with fixture.Ask and
 * compare its replies with what the store built, or request data and wait on the model's events
 * through fixture.Wait. The stream facts take lines the fixture has captured and feed them through
 * the processing strategies. All facts share the singletons, so the sign-in facts sign the
 * fixture's account back in inside finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Markers.Base;
using Markers.Communication;
using Markers.Communication.Infrastructure.Messages;
using Markers.Extensions;
using Markers.Model;
using Markers.Model.Infrastructure;
using Xunit;

namespace Markers.Tests
{
    /// <summary>
    /// The model as the program joins it: User signs in, DataStore builds itself from the server's
    /// replies, market items hand out bars and take trades.
    /// </summary>
    [Collection("Model")]
    public class ModelTests
    {
        /// <summary>
        /// One format serves three uses: it parses the date column of bar replies, it formats the
        /// from and to query values, and it stamps the hand-made trade lines.
        /// </summary>
        const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        readonly ServerFixture fixture = ServerFixture.Instance;
        readonly DataStore store;

        /// <summary>The store is made before the user signs in, as MainViewModel does, so it builds itself from the replies.</summary>
        public ModelTests()
        {
            // Read through fixture.Get, like the other singleton reads here. xUnit makes a new
            // instance for each fact, so this constructor runs before every test.
            store = fixture.Get(() => DataStore.Instance);
            // Once the store holds items and the user is signed in, later facts reuse that state
            // and skip the sign-in.
            if (store.StockMarketItems.Any() && User.Instance.IsAuthorized)
                return;
            // If the connection is authorized but the store is empty or the user is not,
            // communication is ended first. The next login then makes the server send the replies
            // the store builds from. This wait ends on the first status change.
            if (fixture.Get(() => CommunicationManager.Instance.Status) == AuthorizationStatus.Authorized)
                fixture.Wait<AuthorizationStatusChangeEventArgs>(h => CommunicationManager.Instance.AuthorizationStatusChanged += h,
                    h => CommunicationManager.Instance.AuthorizationStatusChanged -= h, () => CommunicationManager.Instance.TerminateCommunication());
            // The sign-in is handed to Wait as its action rather than called before it, so the
            // TickerListConsumed it leads to is waited on.
            fixture.Wait<EventArgs>(h => store.TickerListConsumed += h, h => store.TickerListConsumed -= h, () => SignIn(ServerFixture.User, ServerFixture.Password));
        }

        /// <summary>
        /// Starts the login and does not wait for it. Callers wait on StatusChanged or on another
        /// event.
        /// </summary>
        void SignIn(string user, string password)
        {
            User.Instance.UserName = user;
            User.Instance.Password = password;
            User.Instance.Login(0);
        }

        /// <summary>
        /// The predicate keeps a StatusChanged raised before authorization from ending the wait.
        /// </summary>
        void SignInAndWait(string user, string password) =>
            fixture.Wait<EventArgs>(h => User.Instance.StatusChanged += h, h => User.Instance.StatusChanged -= h, () => SignIn(user, password), e => User.Instance.IsAuthorized);

        /// <summary>
        /// Ends only when a StatusChanged finds the user no longer authorized.
        /// </summary>
        void SignOut() =>
            fixture.Wait<EventArgs>(h => User.Instance.StatusChanged += h, h => User.Instance.StatusChanged -= h, () => User.Instance.Logout(), e => !User.Instance.IsAuthorized);

        /// <summary>
        /// A property, so it is rebuilt on each use. After a sign-in it carries that session's user
        /// id.
        /// </summary>
        string Base => "userid=" + CommunicationManager.Instance.Credentials.UserId + "&prog=Markers";

        /// <summary>
        /// Each reply line is split on ';'. Field 0 is the date in DateFormat, field 5 is the
        /// second constructor argument and fields 1 to 4 follow in order. Invariant culture keeps
        /// '.' as the decimal point whatever the machine's culture.
        /// </summary>
        static List<StockData> Bars(IEnumerable<string> lines) => lines.Select(l => l.Split(';')).Select(p => new StockData(
            DateTime.ParseExact(p[0], DateFormat, CultureInfo.InvariantCulture), decimal.Parse(p[5], CultureInfo.InvariantCulture),
            decimal.Parse(p[1], CultureInfo.InvariantCulture), decimal.Parse(p[2], CultureInfo.InvariantCulture),
            decimal.Parse(p[3], CultureInfo.InvariantCulture), decimal.Parse(p[4], CultureInfo.InvariantCulture))).ToList();

        /// <summary>
        /// Compares bars as joined text, so order and all six values must match and a mismatch
        /// shows readable text. Checking that the expected bars are not empty stops two empty
        /// sequences from passing.
        /// </summary>
        static void AssertBars(IEnumerable<StockData> expected, IEnumerable<StockData> actual)
        {
            Func<StockData, string> text = d => string.Join(";", d.Date, d.Open, d.High, d.Low, d.Close, d.Volume);
            Assert.NotEmpty(expected);
            Assert.Equal(expected.Select(text), actual.Select(text));
        }

        [Fact]
        public void SignedInStoreHoldsTheServersTickersMarketsAndSummaries()
        {
            // Fields of a ticker-list row as used below: 0 id, 1 group id, 2 market id (0 for
            // none), 3 name, 6 type. Rows of type "menu" are tree nodes, not items.
            var rows = fixture.Ask("tickerlist.php", Base).Select(l => l.Split(';')).ToList();
            var items = rows.Where(r => r[6] != "menu").ToList();

            // Both sides are sorted, so the store's order does not matter but duplicate ids would
            // fail.
            Assert.Equal(items.Select(r => int.Parse(r[0])).OrderBy(i => i), store.StockMarketItems.Select(i => i.Id).OrderBy(i => i));
            Assert.Equal(items.Where(r => r[6] == "index" || r[6] == "indexfut").Select(r => int.Parse(r[0])).OrderBy(i => i), store.Indices.Select(i => i.Id).OrderBy(i => i));
            foreach (var r in items)
            {
                // The cast asserts that every non-menu item is a Ticker.
                var ticker = (Ticker)store.TryGetStockMarketItem(int.Parse(r[0]));
                Assert.Equal(r[3], ticker.TickerName);
                Assert.Equal(int.Parse(r[1]), ticker.Group.Id);
                // A market id of 0 means no market. Otherwise the store must hand out the very
                // Index object and list the ticker among its instruments or sub-indices.
                if (int.Parse(r[2]) != 0)
                {
                    Index market = store.TryGetIndex(int.Parse(r[2]));
                    Assert.Same(market, ticker.Market);
                    Assert.Contains(ticker, market.Instruments.Cast<Ticker>().Concat(market.Indices));
                }
            }

            // The market tree: one group per market of the login reply, holding what the summary reply lists for it.
            var summary = fixture.Ask("bettable.php", Base).Select(l => l.Split(';')).ToList();
            // The markets come from the login reply's configuration: each has a display Name and a
            // Code used in the summary reply's field 0.
            foreach (var market in CommunicationManager.Instance.Configuration.Rows)
            {
                // Single requires exactly one top-level group per market name.
                var group = (LogicalGroup)store.MarketStockTree.Children.Single(c => c.FullName == market.Name);
                // Null children are skipped. Every remaining id must appear in the summary reply's
                // field 1 under that market's code.
                var ids = group.Children.Where(c => c != null).Select(c => c.Id).ToList();
                Assert.Subset(new HashSet<int>(ids), new HashSet<int>(summary.Where(s => s[0] == market.Code).Select(s => int.Parse(s[1]))));
            }

            // Summary items: the BUX index and its constituents, with previous close and P/E from the summary reply
            // (the server prices at its clock, so the P/E is checked against the close the store got).
            Index bux = store.Indices.Single(i => i.FullName == "BUX");
            // The ids the summary may hold: BUX itself, its instruments and its sub-indices,
            // limited to those the summary reply lists.
            var expected = new[] { bux.Id }.Concat(bux.Instruments.Select(i => i.Id)).Concat(bux.Indices.Select(i => i.Id))
                .Where(id => summary.Any(s => int.Parse(s[1]) == id)).ToList();
            Assert.Subset(new HashSet<int>(store.SummaryItems.Select(s => s.StockMarketItem.Id)), new HashSet<int>(expected));
            foreach (var item in store.SummaryItems)
            {
                var line = summary.Single(s => int.Parse(s[1]) == item.StockMarketItem.Id);
                // Summary reply fields 2 and 3 are the server's close and P/E. P/E scales with
                // price, so it is rescaled to the store's close. For example, P/E 10 at close 2000
                // with PrevClose 2100 expects 10.5 within 0.05.
                double close = double.Parse(line[2], CultureInfo.InvariantCulture), pe = double.Parse(line[3], CultureInfo.InvariantCulture);
                Assert.True(item.PrevClose > 0M);
                Assert.InRange(item.PPerE, pe * (double)item.PrevClose / close - 0.05, pe * (double)item.PrevClose / close + 0.05);
            }
        }

        [Fact]
        public void TheTickerPanesGetCurrenciesIndexSharesExpiredSharesAndRawMaterialsFromTheTreesRoots()
        {
            // MainViewModel.DataStore_TickerListConsumed (it cannot load under Mono: WPF fields) converts the tree the same
            // way and hands its roots to the panes by position: 0 currencies, 1 index shares, 2 expired, 3 raw materials.
            var panes = store.TickerTree.ToViewModelTree().Children.Take(4)
                .Select(root => root.Children.Select(c => store.TryGetStockMarketItem(c.Id) as Instrument).ToList()).ToList();
            // Expiry is judged by the server's date, not the local clock. The date is set once
            // signed in.
            DateTime serverDate = CommunicationManager.Instance.ServerDate.Value;

            Assert.Equal(4, panes.Count);
            // A null entry means a tree child whose id does not resolve to an Instrument.
            Assert.All(panes, pane => { Assert.NotEmpty(pane); Assert.All(pane, Assert.NotNull); });
            Assert.All(panes[0], t => Assert.Equal(InstrumentType.Currency, t.Type));
            Assert.All(panes[1], t => { Assert.Equal(InstrumentType.Share, t.Type); Assert.NotNull(t.Market); });
            Assert.All(panes[2], t => Assert.True(t.ExpirationDate < serverDate));
            Assert.All(panes[3], t => Assert.Contains(t.Type, new[] { InstrumentType.Energy, InstrumentType.Minerals }));
            // Every pane except the expired one must hold no expired instrument. A null
            // ExpirationDate makes the lifted '<' false, so instruments without expiry pass.
            Assert.All(panes.Where((pane, i) => i != 2).SelectMany(pane => pane), t => Assert.False(t.ExpirationDate < serverDate));
        }

        [Fact]
        public void BarsArriveThroughMarketItemStocksByAmountAndByRangeAsTheServerComputedThem()
        {
            // Item 101 is taken to exist on the server. The same id is used for the synthetic
            // trades further down.
            var stocks = store.TryGetStockMarketItem(101).Stocks;
            int type = (int)Interval.Weekly;
            // The server's own answer for the first 8 weekly bars, fetched directly to compare
            // with what the store receives.
            var expected = Bars(fixture.Ask("getportfoliodata.php", "id=101&type=" + type + "&start=0&limit=8&" + Base));

            bool suspended = true;
            IEnumerable<StockData> first = null;
            // Nothing is held yet, so the call returns an empty set at once and asks the server.
            // The bars arrive later in DataUpdated for Weekly, which ends the wait.
            var byAmount = fixture.Wait<StockDataUpdatedEventArgs>(h => stocks.DataUpdated += h, h => stocks.DataUpdated -= h,
                () => first = stocks.TryGetAmount(out suspended, Interval.Weekly, 0, 8), e => e.Interval == Interval.Weekly);
            Assert.Empty(first);
            Assert.False(suspended);
            AssertBars(expected, byAmount.ChangeSet);

            // Now held: answered from the store, without asking the server.
            IEnumerable<StockData> again = null;
            // The same request now completes from held data. The bars come back as the return
            // value, and GetCompleted is raised instead of DataUpdated.
            var completed = fixture.Wait<GetDataEventArgs>(h => stocks.GetCompleted += h, h => stocks.GetCompleted -= h,
                () => again = stocks.TryGetAmount(out suspended, Interval.Weekly, 0, 8));
            Assert.Equal(Interval.Weekly, completed.Interval);
            AssertBars(expected, again);

            // Daily bars older than what is held: asked by range.
            var days = Bars(fixture.Ask("getportfoliodata.php", "id=101&type=" + (int)Interval.Daily + "&start=5&limit=10&" + Base));
            // The range is the first and last date of 10 daily bars starting at offset 5. The
            // expected bars come from the range endpoint with both ends formatted in DateFormat.
            DateTime from = days.First().Date, to = days.Last().Date;
            var expectedRange = Bars(fixture.Ask("getdata_dotnet.php", "id=101&type=" + (int)Interval.Daily + "&from=" + from.ToString(DateFormat) + "&to=" + to.ToString(DateFormat) + "&" + Base));
            // The wait ends only on a Daily update that contains the range's first date, so other
            // Daily updates are passed over.
            var byRange = fixture.Wait<StockDataUpdatedEventArgs>(h => stocks.DataUpdated += h, h => stocks.DataUpdated -= h,
                () => stocks.TryGetRange(out suspended, Interval.Daily, from, to), e => e.Interval == Interval.Daily && e.ChangeSet.Any(d => d.Date == from));
            AssertBars(expectedRange, byRange.ChangeSet);
            // The bars must also be kept in the daily collection, not only raised.
            AssertBars(expectedRange, stocks.GetDataCollection(Interval.Daily).GetRange(from, to));
        }

        [Fact]
        public void AnIntervalWithoutPermissionEndsInGetDataAborted()
        {
            // Field 7 is read as a permission string indexed by the interval's numeric value. The
            // first item whose character for Intra60 is '0' is taken.
            var row = fixture.Ask("tickerlist.php", Base).Select(l => l.Split(';')).First(r => r[6] != "menu" && r[7][(int)Interval.Intra60] == '0');
            var item = store.TryGetStockMarketItem(int.Parse(row[0]));

            bool suspended;
            // Matching on the ticker name ignores aborts raised for other items.
            var aborted = fixture.Wait<GetDataAbortedEventArgs>(h => store.GetDataAborted += h, h => store.GetDataAborted -= h,
                () => item.Stocks.TryGetAmount(out suspended, Interval.Intra60, 0, 10), e => e.TickerName == item.TickerName);
            Assert.Equal(GetDataWarningType.NotSupportedInterval, aborted.Type);
            Assert.Equal(Interval.Intra60, aborted.Interval);
            // An aborted request stores nothing for that interval.
            Assert.Empty(item.Stocks.GetDataCollection(Interval.Intra60));
        }

        /// <summary>Starts the stream unless it runs (the stream tests run in any order), and waits until it is connected.</summary>
        void StreamConnected()
        {
            // Connecting is skipped when the stream already runs. Reconnecting would clear the
            // trades the store holds.
            if (fixture.Get(() => CommunicationManager.Instance.StreamingStatus) != CommunicationManager.StreamingState.Connected)
                fixture.Wait<EventArgs>(h => CommunicationManager.Instance.StreamingStatusChanged += h, h => CommunicationManager.Instance.StreamingStatusChanged -= h,
                    () => store.StartStreaming(), e => CommunicationManager.Instance.StreamingStatus == CommunicationManager.StreamingState.Connected);
        }

        [Fact]
        public void StreamedTradesReachTheInstrumentTheTradeListAndTheSummaryCard()
        {
            // connecting the stream clears the trades the store holds, so the trade is handed over once it is connected
            StreamConnected();
            string[] parts = null;
            // Takes stream chunks, waiting up to 60 seconds for each. It stops at the first line
            // whose two-character header ends in 'T', that parses as a TradeRow, and whose field 2
            // is the id of a summary item.
            while (parts == null)
            {
                string chunk;
                Assert.True(fixture.Chunks.TryTake(out chunk, TimeSpan.FromSeconds(60)), "no stream chunk");
                parts = chunk.Split('\n').Select(l => l.Split(';')).FirstOrDefault(p => p[0].Length == 2 && p[0][1] == 'T'
                    && TradeRow.Deserialize(p) != null && store.SummaryItems.Any(s => s.StockMarketItem.Id == int.Parse(p[2])));
            }

            // DataStore.ProcessLines cannot run under Mono (it calls MessageBox.Show, so the store's chunk handler
            // fails): the line goes through the same TradeProcessingStrategy here, and the same trade computing
            // through the intraday trades event the store also listens to.
            var strategy = new TradeProcessingStrategy();
            // A single pending trade shows the strategy turned the line into exactly one trade,
            // bound to the store's item for field 2.
            Assert.True(strategy.Process(parts));
            var item = store.TryGetStockMarketItem(int.Parse(parts[2]));
            var trade = Assert.Single(strategy.PendingTrades);
            Assert.Same(item, trade.StockMarketItem);
            Assert.Equal(TradeRow.Deserialize(parts).Price, trade.Price);

            // The private raiser is called with the trade row and no status updates, the way the
            // stream would deliver an intraday response.
            var raise = typeof(CommunicationManager).GetMethod("OnIntradayResponseReceived", BindingFlags.NonPublic | BindingFlags.Instance);
            // the flat list is raised first; the item's trades and candles follow on the calculator's thread, possibly after
            // candles of the intraday rows that StartStreaming asked for: the trade's are told by the item's trades, read
            // on that thread as the candles are raised
            var computed = new ManualResetEventSlim();
            EventHandler<StockDataUpdatedEventArgs> candles = (s, e) => { if (e.Interval == Interval.Intra1 && item.Trades.Any(t => t.Date == trade.Date)) computed.Set(); };
            item.Stocks.DataUpdated += candles;
            // then the summary card, from the daily candle of today that the trades built (keyed by its closing time)
            var summaries = new Events<DataUpdatedEventArgs<SummaryItem>>(h => store.SummaryUpdated += h, h => store.SummaryUpdated -= h, fixture);
            // The handlers are removed in finally, because the singletons outlive this fact and a
            // failed wait would otherwise leave them attached.
            try
            {
                // The predicate picks the flat-list update holding this item's trade at this
                // trade's time.
                var flat = fixture.Wait<DataUpdatedEventArgs<Trade>>(h => store.FlatTradesUpdated += h, h => store.FlatTradesUpdated -= h,
                    () => raise.Invoke(CommunicationManager.Instance, new object[] { new List<TradeRow> { TradeRow.Deserialize(parts) }, new List<TickerStatusUpdate>() }),
                    e => e.ChangeSet.Any(t => t.StockMarketItem == item && t.Date == trade.Date));
                Assert.Equal(trade.Price, flat.ChangeSet.Single(t => t.StockMarketItem == item).Price);
                Assert.True(computed.Wait(TimeSpan.FromSeconds(60)), "no one-minute candle of the trade");

                // The expected card is built from today's one-minute bars: LastPrice is the last
                // bar's close and Volume is their summed volume. Each pass takes the next
                // SummaryUpdated and reads the bars again, since earlier cards can come from
                // candles built before this trade.
                var today = item.Stocks.GetDataCollection(Interval.Intra1).Where(d => d.Date >= DateTime.Today).ToList();
                while (!summaries.Next(60).ChangeSet.Any(s => s.StockMarketItem == item && s.LastPrice == today.Last().Close && s.Volume == today.Sum(d => d.Volume)))
                    today = item.Stocks.GetDataCollection(Interval.Intra1).Where(d => d.Date >= DateTime.Today).ToList();
            }
            finally
            {
                item.Stocks.DataUpdated -= candles;
                summaries.Dispose();
            }
            // Top 10 and Worst 10 rank the items that traded today and moved since the previous close
            Assert.Contains(store.SummaryItems, s => s.Volume != 0M && s.ChangePercent != 0M);

            // The trade must be kept in the item's trades, become its last trade, and fall inside
            // a one-minute bar within a minute either side of its time.
            Assert.Contains(item.Trades, t => t.Date == trade.Date && t.Price == trade.Price);
            Assert.Equal(trade.Date, item.LastTrade.Date);
            Assert.Contains(item.Stocks.GetDataCollection(Interval.Intra1), d => d.Date > trade.Date.AddMinutes(-1) && d.Date <= trade.Date.AddMinutes(1));
        }

        /// <summary>What find picks from the lines of one type ("&lt;code&gt;&lt;type&gt;" header) of every stream so far, in
        /// order, waiting until it picks something.</summary>
        T Streamed<T>(char type, Func<List<string[]>, T> find) where T : class
        {
            // The stream must be connected first, or the captured text never grows.
            StreamConnected();
            T found = null;
            // Each poll re-reads everything captured so far, so lines streamed during earlier
            // facts count too. Only lines whose header's second character is the given type reach
            // find.
            fixture.WaitUntil(() => (found = find(fixture.Streamed.ToString().Split('\n').Select(l => l.Split(';'))
                .Where(p => p[0].Length == 2 && p[0][1] == type).ToList())) != null, 120);
            return found;
        }

        // DataStore.ProcessLines cannot run under Mono (see above): the stream's lines go through the strategies it uses.
        [Fact]
        public void StreamedAsksAndBidsReachTheInstrumentsBookBestFirst()
        {
            // The bid is the first bid line whose fields 1 and 2 equal the ask's. Field 2 is the
            // item id used to look up the item.
            var ask = Streamed('A', l => l.FirstOrDefault(p => OffersRow.Deserialize(p) != null));
            var bid = Streamed('B', l => l.FirstOrDefault(p => p[1] == ask[1] && p[2] == ask[2]));
            var item = store.TryGetStockMarketItem(int.Parse(ask[2]));
            // Each strategy writes its side into the item's book. True means the line was taken.
            Assert.True(new AskProcessingStrategy().Process(ask));
            Assert.True(new BidProcessingStrategy().Process(bid));

            // The best asks must be the deserialized offers, value for value and in order.
            Assert.Equal(OffersRow.Deserialize(ask).Offers.Select(o => (o.Price, o.Amount, o.Offerers, o.AvailableOffers)),
                item.Asks.BestOffers.Select(o => (o.Price, o.Amount, o.Offerers, o.AvailableOffers)));
            var asks = item.Asks.BestOffers.Select(o => o.Price).ToList();
            var bids = item.Bids.BestOffers.Select(o => o.Price).ToList();
            // Asks run from the lowest price up and bids from the highest down, so the first of
            // each is the best. The best bid must stay below the best ask.
            Assert.Equal(asks.OrderBy(p => p), asks);
            Assert.Equal(bids.OrderByDescending(p => p), bids);
            Assert.True(bids[0] < asks[0]);
        }

        [Fact]
        public void AStreamedSuspensionMarksTheInstrumentSuspendedAndALaterStatusClearsIt()
        {
            // Yields null for a line that is not a status update, so the '== true' and '== false'
            // tests below exclude such lines.
            Func<string[], bool?> suspends = p => TickerStatusUpdate.Deserialize(p)?.IsSuspended;
            var on = Streamed('S', l => l.FirstOrDefault(p => suspends(p) == true));
            // The search starts at the suspending line, so the clearing line is a later status for
            // the same item (field 2).
            var off = Streamed('S', l => l.Skip(l.FindIndex(p => p.SequenceEqual(on))).FirstOrDefault(p => p[2] == on[2] && suspends(p) == false));
            var item = (Instrument)store.TryGetStockMarketItem(int.Parse(on[2]));
            var strategy = new TickerStatusProcessingStrategy();

            Assert.True(strategy.Process(on));
            Assert.True(item.IsSuspended);
            Assert.True(strategy.Process(off));
            Assert.False(item.IsSuspended);
            // The item was processed twice but appears once in the change set.
            Assert.Equal(new IStockMarketItem[] { item }, strategy.ChangeSet);
        }

        [Fact]
        public void AStreamedIndicativePriceReachesTheItem()
        {
            var line = Streamed('I', l => l.FirstOrDefault(p => IndicativePriceRow.Deserialize(p) != null));
            var item = store.TryGetStockMarketItem(int.Parse(line[2]));
            int raised = 0;
            // Counts raises, so an update that fires twice or not at all fails.
            EventHandler<EventArgs> count = (s, e) => raised++;
            item.IndicativePriceUpdated += count;
            try
            {
                Assert.True(new IndicativePriceProcessingStrategy().Process(line));
            }
            finally
            {
                item.IndicativePriceUpdated -= count;
            }
            Assert.Equal(1, raised);
            Assert.Equal(IndicativePriceRow.Deserialize(line).IndicativePrice, item.IndicativePriceRow.IndicativePrice);
        }

        [Fact]
        public void ATradeTrendsAgainstTheTickersPreviousTrade()
        {
            var strategy = new TradeProcessingStrategy();
            // Four trades for item 101 at 100, 101, 101 and 99, with the same fields a streamed
            // trade line has. Each trend compares a trade with the one before it.
            foreach (string price in new[] { "100", "101", "101", "99" })
                Assert.True(strategy.Process(new[] { "BT", DateTime.Now.ToString(DateFormat), "101", price, "10" }));

            // The first trade is skipped because it has no earlier trade in this set. 101 after
            // 100 is Increasing, 101 after 101 is Stagnating and 99 after 101 is Decreasing.
            Assert.Equal(new[] { Trend.Increasing, Trend.Stagnating, Trend.Decreasing }, strategy.PendingTrades.Skip(1).Select(t => t.Trend).ToArray());
        }

        [Fact]
        public void TrialAccountSignsInAsTrialAndAPaidOneCountsDaysByTheServersDate()
        {
            try
            {
                // Signing out first lets the trial login raise a fresh authorized status.
                SignOut();
                SignInAndWait("proba", "proba");
                Assert.True(User.Instance.IsTrialAccount);
            }
            finally
            {
                SignOut();
                SignInAndWait(ServerFixture.User, ServerFixture.Password);
            }

            Assert.False(User.Instance.IsTrialAccount);
            // Days are counted from the server's date, so a local clock on another day does not
            // change the count.
            Assert.Equal((ServerFixture.SubscriptionEnd - CommunicationManager.Instance.ServerDate.Value.Date).Days, User.Instance.SubscriptionEndsIn);
        }

        [Fact]
        public void AFailedSignInIsReportedAsAnAccountError()
        {
            try
            {
                SignOut();
                // The predicate waits for the error whose message contains ERR01, so other
                // reported errors do not end the wait.
                var error = fixture.Wait<ErrorEventArgs>(h => ErrorDataProvider.Instance.ErrorReported += h, h => ErrorDataProvider.Instance.ErrorReported -= h,
                    () => SignIn(ServerFixture.User, "rossz"), e => e.Exception.Message.Contains("ERR01"));
                Assert.Equal(ErrorType.AccountRelated, error.Type);
                Assert.False(User.Instance.IsAuthorized);
            }
            finally
            {
                // The failed login leaves the user signed out, so the fixture's account is signed
                // in again for the other facts.
                SignInAndWait(ServerFixture.User, ServerFixture.Password);
            }
        }
    }
}
