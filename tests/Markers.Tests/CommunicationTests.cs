/*
 * Drives the CommunicationManager singleton against a local server fixture. It first covers login,
 * ticker and summary lists, chart data, intraday data and streaming, issue reports, mail, cloud
 * storage, the version check, the feed and the heartbeat. It then covers the error paths: ended
 * sessions, missing permission, a wrong password, an account in use elsewhere, an unreachable
 * server and form characters in a password. Calls into the manager go through the fixture's Run
 * and Get, and replies come back through event collectors or TaskCompletionSources that the
 * fixture waits on. The manager keeps its login state from one test to the next, so most tests
 * call EnsureLoggedIn first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Markers.Base;
using Markers.Communication;
using Markers.Communication.Infrastructure;
using Markers.Communication.Infrastructure.Messages;
using Markers.Communication.Infrastructure.Resources;
using Markers.Compatibility.Charting;
using Markers.ViewModel;
using Xunit;

namespace Markers.Tests
{
    /// <summary>
    /// Every job of the client through CommunicationManager against the server stand-in, in the order
    /// written (the manager is a singleton): the jobs first, then the error paths the code branches on.
    /// </summary>
    [Collection("Communication")]
    [TestCaseOrderer("Markers.Tests.DeclarationOrderer", "Markers.Tests")]
    public class CommunicationTests : IDisposable
    {
        /// <summary>
        /// Tests compare server dates against this day: the startup server date, the 15-minute bars
        /// counted from 9:00, and the newest daily bar.
        /// </summary>
        static readonly DateTime Day = DateTime.Today; // the day the stand-in plays
        readonly ServerFixture f = ServerFixture.Instance;

        /// <summary>
        /// Each use reads the shared singleton, so credentials, status and server address set in
        /// one test carry into the next.
        /// </summary>
        static CommunicationManager CM => CommunicationManager.Instance;

        /// <summary>No reply handler of the test may have thrown on the dispatcher.</summary>
        public void Dispose() => Assert.Empty(f.Errors);

        /// <summary>
        /// The collector is given both the attach and the detach lambda, so the using blocks around
        /// it limit the subscription to one step of one test.
        /// </summary>
        Events<AuthorizationStatusChangeEventArgs> StatusChanges() =>
            new Events<AuthorizationStatusChangeEventArgs>(h => CM.AuthorizationStatusChanged += h, h => CM.AuthorizationStatusChanged -= h, f);

        Events<CommunicationErrorEventArgs> CommunicationErrors() =>
            new Events<CommunicationErrorEventArgs>(h => CM.CommunicationError += h, h => CM.CommunicationError -= h, f);

        /// <summary>What User.Login does: credentials on the manager, then InitializeCommunication.</summary>
        void LogIn(string user, string password) => f.Run(() =>
        {
            CM.Credentials = new Credentials(user, password, 0);
            CM.InitializeCommunication();
        });

        /// <summary>
        /// Returns null when the manager is already authorized, so only a test that finds it logged
        /// out gets the login event back. LogInThenOut runs first and needs that event, because it
        /// reads its Response.
        /// </summary>
        AuthorizationStatusChangeEventArgs EnsureLoggedIn()
        {
            // The status is read through the fixture, the same way the manager's own calls are
            // made.
            if (f.Get(() => CM.Status) == AuthorizationStatus.Authorized)
                return null;
            // The collector subscribes before LogIn, so the Authorized event can't be raised
            // before anyone listens.
            using (var status = StatusChanges())
            {
                LogIn(ServerFixture.User, ServerFixture.Password);
                var e = status.Next();
                Assert.Equal(AuthorizationStatus.Authorized, e.NewStatus);
                return e;
            }
        }

        /// <summary>
        /// Returns the raw reply lines, which each caller passes to the matching
        /// Response.Deserialize.
        /// </summary>
        string[] Request(BaseRequest message)
        {
            EnsureLoggedIn();
            // TrySetResult is used because a second call of the reply callback would make
            // SetResult throw.
            var reply = new TaskCompletionSource<string[]>();
            f.Run(() => CM.RequestData(message, e => reply.TrySetResult(e.Response)));
            return f.Wait(reply.Task);
        }

        /// <summary>
        /// Looks up the server's code for an interval from the resource key "Interval_" plus the
        /// enum name. For example, Interval.Intra15 reads the key "Interval_Intra15".
        /// </summary>
        static string IntervalCode(Interval interval) => LegacyConstants.ResourceManager.GetString("Interval_" + interval);

        string Record(string file) => File.ReadAllText(Path.Combine(f.DataFolder, "records", file));

        [Fact]
        public void LogInThenOut()
        {
            // Being the first test, the manager is not yet authorized here, so EnsureLoggedIn
            // returns the login event rather than null.
            var login = EnsureLoggedIn();
            var response = Assert.IsType<LoginResponse>(login.Response);
            Assert.False(response.IsDemo);
            Assert.Equal(Day, CM.StartupServerDate.Value.Date);
            Assert.Equal(new[] { "BET", "FX" }, CM.Configuration.Rows.Select(m => m.Prefix));

            using (var status = StatusChanges())
            {
                f.Run(() => CM.TerminateCommunication());
                var logout = status.Next();
                Assert.Equal(AuthorizationStatus.NotAuthorized, logout.NewStatus);
                Assert.IsType<LogoutResponse>(logout.Response);
            }
            // After the logout event the credentials are gone and the logout counts as
            // user-requested. The next test that needs a session logs in again through
            // EnsureLoggedIn.
            Assert.Null(CM.Credentials);
            Assert.True(CM.IsUserRequestedLogout);
        }

        [Fact]
        public void TickerListThenSummary()
        {
            // Each market appears in the ticker list as a logical-group entry whose FullName is
            // the market prefix and whose ticker name is empty.
            var tickers = TickerListResponse.Deserialize(Request(new TickerListMessage())).Tickers;
            var bet = CM.Configuration.Rows.Single(m => m.Prefix == "BET");
            Assert.Contains(tickers, t => t.Type == LegacyConstants.InstrumentType_LogicalGroup && t.FullName == bet.Prefix && t.TickerName == "");
            var epszilon = tickers.Single(t => t.TickerName == "EPSZILON");
            // Flags are indexed by the Interval value, so this ticker has true for Daily and false
            // for Intra1.
            Assert.True(epszilon.Flags[(int)Interval.Daily]);
            Assert.False(epszilon.Flags[(int)Interval.Intra1]);

            var summary = SummaryResponse.Deserialize(Request(new SummaryMessage())).SummaryHelperLines;
            // Summary lines are tied back to the lists through the first character of MarketId,
            // which matches the market code, and through the ticker id.
            Assert.Contains(summary, l => l.MarketId[0].ToString() == bet.Code && l.TickerId == tickers.Single(t => t.TickerName == "BUX").Id);
        }

        [Fact]
        public void ChartDataByRange()
        {
            var rows = GetDataResponse.Deserialize(Request(new GetDataMessage
            {
                InstrumentId = 101, From = Day.AddHours(9), To = Day.AddHours(10), Interval = IntervalCode(Interval.Intra15)
            })).StockData;
            // Nine to ten o'clock at 15 minutes gives five bars (9:00, 9:15, 9:30, 9:45, 10:00),
            // so both ends of the range are included.
            Assert.Equal(Enumerable.Range(0, 5).Select(i => Day.AddHours(9).AddMinutes(15 * i)), rows.Select(r => r.Date));
            Assert.All(rows, r => Assert.InRange(r.Close, r.Low, r.High));
        }

        [Fact]
        public void ChartDataByAmount()
        {
            // Start counts back from the newest bar: page(0, 10) is the newest ten, ending today,
            // and page(10, 10) is the ten before them. Each page is ascending by date.
            Func<int, int, List<StockDataRow>> page = (start, limit) => GetDataByAmountResponse.Deserialize(Request(new GetDataByAmountMessage
            {
                InstrumentId = 101, Start = start, Limit = limit, Interval = IntervalCode(Interval.Daily)
            })).StockData;
            var newest = page(0, 10);
            var older = page(10, 10);
            Assert.Equal(10, newest.Count);
            Assert.Equal(Day, newest.Last().Date);
            Assert.True(older.Last().Date < newest.First().Date);
            // Even when 1000 bars are asked for, the reply holds at least one bar and fewer than
            // MaxQuerySize.
            Assert.InRange(page(0, 1000).Count, 1, int.Parse(LegacyConstants.MaxQuerySize) - 1);
        }

        [Fact]
        public void IntradayDataThenStreamedTrades()
        {
            EnsureLoggedIn();
            using (var min1 = new Events<Min1ResponseEventArgs>(h => CM.Min1ResponseReceived += h, h => CM.Min1ResponseReceived -= h, f))
            using (var chunks = new Events<StreamResponseChunkEventArgs>(h => CM.StreamedResponseChunkReceived += h, h => CM.StreamedResponseChunkReceived -= h, f))
            {
                // The minute data arrives through Min1ResponseReceived. Once it has, every market
                // has a positive Position, and streamed text arrives in chunks.
                f.Run(() => CM.GetIntradayData());
                var intraday = min1.Next().Datas;
                Assert.NotEmpty(intraday);
                var last = intraday.Max(d => d.Date);
                Assert.True(CM.Configuration.Rows.All(m => m.Position > 0));

                TradeRow trade = null;
                // A line can be split across chunks, so the text keeps growing until a line
                // beginning "BT;" can be parsed from its ';' fields.
                for (string text = ""; trade == null; )
                {
                    text += chunks.Next().Chunk;
                    trade = text.Split('\n').Where(l => l.StartsWith("BT;")).Select(l => TradeRow.Deserialize(l.Split(';'))).FirstOrDefault();
                }
                // The first streamed trade is later than the newest minute bar, so the stream
                // carries on after the intraday data.
                Assert.True(trade.Date > last);
                Assert.Equal(CommunicationManager.StreamingState.Connected, f.Get(() => CM.StreamingStatus));
                f.Run(() => CM.StopStreaming());
                // Read right after Run returns: the stopped state is already set by then.
                Assert.Equal(CommunicationManager.StreamingState.NotConnected, CM.StreamingStatus);
            }
        }

        [Fact]
        public void IssueReport()
        {
            EnsureLoggedIn();
            using (var reported = new Events<EventArgs>(h => CM.IssueReported += h, h => CM.IssueReported -= h, f))
            {
                // The report text has two lines, and the record shows the user, the numeric
                // subject and the first line, joined with ';'.
                f.Run(() => CM.ReportIssue("Időtúllépés" + Environment.NewLine + "Kapcsolat megszakadt", ReportSubject.Test));
                reported.Next();
            }
            Assert.Contains(ServerFixture.User + ";" + (int)ReportSubject.Test + ";Időtúllépés", Record("reports.txt"));
        }

        [Fact]
        public void MarkerMail()
        {
            EnsureLoggedIn();
            using (var sent = new Events<EventArgs>(h => CM.MarkerMailSended += h, h => CM.MarkerMailSended -= h, f))
            {
                f.Run(() => CM.MarkerMailSend("kereskedo@example.hu", "ALFA(Daily) Vétel", "Vétel  2024.03.15 12:00<br>Árfolyam: 1200"));
                sent.Next();
            }
            Assert.Contains("kereskedo@example.hu;ALFA(Daily) Vétel;Vétel  2024.03.15 12:00<br>Árfolyam: 1200", Record("mails.txt"));
        }

        [Fact]
        public void CloudSaveThenLoad()
        {
            EnsureLoggedIn();
            // Both items are saved under their CloudTokens keys, and on this first save each key
            // is reported as Inserted.
            var items = new Dictionary<string, string> { [CloudTokens.VersionToken] = "<Version>1.0.0.0</Version>", [CloudTokens.ViewModelToken] = "H4sIAAAA+/8=" };
            using (var saved = new Events<CloudDataUpdateEventArgs>(h => CM.Saved += h, h => CM.Saved -= h, f))
            {
                f.Run(() => CM.UpdateCloudData(items));
                var e = saved.Next();
                Assert.All(items.Keys, k => Assert.Equal(CloudDataStatus.Inserted, e.DataUpdateStatus[k]));
            }
            using (var loaded = new Events<CloudDataRetrieveEventArgs>(h => CM.Loaded += h, h => CM.Loaded -= h, f))
            {
                f.Run(() => CM.RequestCloudData());
                var e = loaded.Next();
                Assert.All(items.Keys, k => Assert.Equal(CloudDataStatus.Loaded, e.DataUpdateStatus[k]));
                Assert.Equal(items[CloudTokens.VersionToken], e.RawData[CloudTokens.VersionToken]);
                // compressed values come back with '+' read as a space; CloudDataStorage turns it back
                Assert.Equal(items[CloudTokens.ViewModelToken], e.RawData[CloudTokens.ViewModelToken].Replace(" ", "+"));
            }
        }

        [Fact]
        public void VersionCheck()
        {
            var version = new TaskCompletionSource<string>();
            f.Run(() =>
            {
                var checker = new VersionChecker();
                checker.VersionDownloadCompleted += (s, e) => version.TrySetResult(e.Version);
                checker.CheckVersion();
            });
            string served = f.Wait(version.Task);
            Assert.Equal(ServerFixture.Version, served);
            Assert.True(typeof(CommunicationManager).Assembly.GetName().Version < new Version(served));
        }

        [Fact]
        public void RssFeed()
        {
            var items = new TaskCompletionSource<QuickObservableCollection<RssEntry>>();
            f.Run(() =>
            {
                // Nothing here asks for the feed, so the view model reads it on its own. Its first
                // PropertyChanged completes the task with its Items.
                var vm = new RssReaderViewModel();
                vm.PropertyChanged += (s, e) => items.TrySetResult(vm.Items);
            });
            var feed = f.Wait(items.Task);
            Assert.Equal(4, feed.Count);
            Assert.Equal("Béta Olaj: termelési adatok", feed[0].Header);
            Assert.Equal(Day.AddHours(11).AddMinutes(40), feed[0].Published);
            Assert.All(feed, i => Assert.StartsWith(f.Uri, i.Url));
        }

        [Fact]
        public void Heartbeat()
        {
            EnsureLoggedIn();
            // The server date is taken at login, so a later value shows a heartbeat has updated
            // it.
            var loginTime = CM.ServerDate;
            // the server's rates (intraday;best5;summary = 2;3;4) arrive with the first heartbeat, 60 s after login
            f.WaitUntil(() => CM.SuggestedRefreshRates == new TimedRefreshRates(3, 2, 4), 90);
            Assert.True(CM.ServerDate > loginTime);
        }

        [Fact]
        public void AuthorizationErrorOnHeartbeatLogsInAgain()
        {
            EnsureLoggedIn();
            using (var status = StatusChanges())
            {
                // The server's session for these cookies is ended. The next heartbeat gets an
                // authorization error, which drops the status to NotAuthorized (waiting up to 90
                // s), and the manager then logs in again on its own.
                f.EndSession(CM.Credentials.Cookies);
                Assert.Equal(AuthorizationStatus.NotAuthorized, status.Next(90).NewStatus);
                Assert.Equal(AuthorizationStatus.Authorized, status.Next().NewStatus);
            }
        }

        [Fact]
        public void InsufficientPermissionOnChartData()
        {
            // Instrument 105 at the 1-minute interval is not permitted for this account. The reply
            // comes back as lines that IsErrorInsufficientPermissionMessage recognizes, not as an
            // exception.
            var reply = Request(new GetDataMessage { InstrumentId = 105, From = Day.AddHours(9), To = Day.AddHours(12), Interval = IntervalCode(Interval.Intra1) });
            Assert.True(BaseResponse.IsErrorInsufficientPermissionMessage(reply));
        }

        [Fact]
        public void AuthorizationErrorOnLogoutStillLogsOut()
        {
            EnsureLoggedIn();
            using (var status = StatusChanges())
            {
                // in one dispatcher turn, so no heartbeat finds the ended session first
                f.Run(() =>
                {
                    f.EndSession(CM.Credentials.Cookies);
                    CM.TerminateCommunication();
                });
                var e = status.Next();
                Assert.Equal(AuthorizationStatus.NotAuthorized, e.NewStatus);
                // With the session already gone, the logout still reports NotAuthorized, but
                // without a LogoutResponse.
                Assert.Null(e.Response);
            }
            // read on the dispatcher: the logout clears the credentials right after the event
            Assert.Null(f.Get(() => CM.Credentials));
        }

        [Fact]
        public void WrongPassword()
        {
            // The previous test logged out, so this login starts from NotAuthorized and must stay
            // there.
            using (var errors = CommunicationErrors())
            {
                LogIn(ServerFixture.User, "rossz");
                Assert.Contains("ERR01", errors.Next().ExceptionInfo.Message);
            }
            Assert.Equal(AuthorizationStatus.NotAuthorized, CM.Status);
        }

        [Fact]
        public void AccountAlreadyInUse()
        {
            // Another client logs in first with this account under a fresh userid. The manager's
            // own login with the same account then fails with AccountAlreadyInUse.
            using (var other = new WebClient())
            {
                other.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                string reply = other.UploadString(f.Uri + "login.php", $"user={ServerFixture.OtherUser}&password={ServerFixture.OtherPassword}&userid={Guid.NewGuid()}&prog=Markers&type=xml");
                Assert.StartsWith("<login", reply);
            }
            using (var errors = CommunicationErrors())
            {
                LogIn(ServerFixture.OtherUser, ServerFixture.OtherPassword);
                Assert.Contains(LegacyErrors.AccountAlreadyInUse, errors.Next().ExceptionInfo.Message);
            }
            Assert.Equal(AuthorizationStatus.NotAuthorized, CM.Status);
        }

        [Fact]
        public void ASignInNoServerAnswersIsReportedAndLeavesTheClientSignedOut()
        {
            // Binding to port 0 picks a free port, and stopping the listener right away leaves
            // nothing listening there.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            f.Run(() => CM.HttpServerUri = "http://127.0.0.1:" + port + "/");
            try
            {
                using (var errors = CommunicationErrors())
                {
                    LogIn(ServerFixture.User, ServerFixture.Password);
                    errors.Next();
                }
                Assert.Equal(AuthorizationStatus.NotAuthorized, f.Get(() => CM.Status));
            }
            finally
            {
                f.Run(() => CM.HttpServerUri = f.Uri);
            }
        }

        [Fact]
        public void APasswordWithFormCharactersSignsIn()
        {
            // Adds an account whose password holds &, =, + and %, characters with meaning in
            // form-encoded bodies. It signs in only if the manager sends them intact.
            File.AppendAllText(Path.Combine(f.DataFolder, "accounts.txt"), "jelek;a&b=c+d%;no;2099-12-31\n");
            using (var status = StatusChanges())
            {
                LogIn("jelek", "a&b=c+d%");
                Assert.Equal(AuthorizationStatus.Authorized, status.Next().NewStatus);
                f.Run(() => CM.TerminateCommunication());
                Assert.Equal(AuthorizationStatus.NotAuthorized, status.Next().NewStatus);
            }
        }
    }
}
