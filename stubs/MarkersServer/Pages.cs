// Stands in for the market-data server: every page the client calls, each reply computed from the
// request, the session and the data files; and the stream.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace MarkersServer
{
    public class Pages
    {
        public const string Err01 = "ERR01: Hibás felhasználónév vagy jelszó!";
        public const string Err02 = "ERR02: Nincs bejelentkezve a felhasználó!";
        public const string Err03 = "ERR03: A felhasználói fiók már használatban van!";
        public const string Err04 = "ERR04: Nincs jogosultsága ehhez az adathoz!";
        const string Err05 = "ERR05: Hibás kérés: ";
        const int MaxQuerySize = 500;
        static readonly string[] BaseFields = { "userid", "prog" };

        readonly MarketData data;
        readonly Sessions sessions;

        public Pages(MarketData data, Sessions sessions)
        {
            this.data = data;
            this.sessions = sessions;
        }

        static string D(DateTime d) => MarketData.Date(d);
        static string N(decimal d) => MarketData.Num(d);

        public string Handle(Request req, out string contentType)
        {
            contentType = "text/plain";
            if (req.Method != "POST")
            {
                switch (req.Page)
                {
                    case "verzio5.php": return data.Setting("version", "1.0.0.0");
                    case "sendmarkermail.php": return MailByGet(req);
                    case "rss": case "rss.xml": contentType = "application/rss+xml"; return Rss(req);
                    default: return "OK";
                }
            }
            if (req.Page == "login.php")
            {
                contentType = "text/xml";
                return Login(req);
            }
            var s = sessions.Get(req.SessionId);
            if (s == null)
                return Err02;
            switch (req.Page)
            {
                case "logout.php": sessions.Logout(s); return "LOGGEDOUT";
                case "heartbeat.php": return "LOGGEDIN;" + D(data.Now) + ";" + data.Setting("rates", "5;5;30");
                case "tickerlist.php": return TickerList();
                case "bettable.php": return Summary();
                case "getdata_dotnet.php": return GetData(req, false);
                case "getportfoliodata.php": return GetData(req, true);
                case "getintraday.php": return Intraday();
                case "sendreport.php":
                    sessions.Record("reports.txt", s.Account.User, req["type"], req["data"]);
                    return "REPORT_SENT";
                case "sendmarkermail.php":
                    if (!(req["address"] ?? "").Contains("@"))
                        return Err05 + "e-mail cím";
                    sessions.Record("mails.txt", s.Account.User, req["address"], req["subject"], req["body"]);
                    return "MAIL_SENT";
                case "cloudsave.php": return CloudXml(sessions.CloudSave(s.Account.User, CloudItems(req.Body)), null);
                case "cloudload.php":
                    var items = sessions.CloudLoad(s.Account.User, req["token"]);
                    return CloudXml(items.Select(i => new KeyValuePair<string, string>(i.Key, "Loaded")), items.ToDictionary(i => i.Key, i => i.Value));
                default: return Err05 + req.Page;
            }
        }

        string Login(Request req)
        {
            var s = sessions.Login(req["user"], req["password"], req["userid"], req.SessionId, out string error);
            if (s == null)
                return new XElement("error", error).ToString(SaveOptions.DisableFormatting);
            req.SetCookie = s.Id;
            var now = data.Now;
            return new XElement("login", new XAttribute("demo", s.Account.Demo ? "yes" : "no"), new XAttribute("servertime", D(now)),
                new XElement("period", new XAttribute("start", D(now.Date)), new XAttribute("end", D(s.Account.End))),
                new XElement("markets", data.Markets.Select(m => new XElement("market", new XAttribute("code", m.Code),
                    new XAttribute("bestlevel", m.BestLevel), new XAttribute("currency", m.Currency), new XAttribute("name", m.Name),
                    new XAttribute("prefix", m.Prefix), new XAttribute("marketstatus", m.Status))))).ToString(SaveOptions.DisableFormatting);
        }

        string TickerList()
        {
            return Lines(data.Instruments.Select(i =>
            {
                var f = (string[])i.Fields.Clone();
                if (f[9] != "NULL")
                    f[9] = D(DateTime.Parse(f[9], MarketData.Inv));
                return string.Join(";", f);
            }));
        }

        /// <summary>bettable.php: market code, id, previous close (the last close before the played day) and P/E of every
        /// priced instrument of a market.</summary>
        string Summary()
        {
            var before = data.Day.AddTicks(-1);
            return Lines(data.Instruments.Where(i => !i.IsGroup && i.Market != null).Select(i => new { i, p = data.LastPrice(i.Id, before) })
                .Where(x => x.p != null).Select(x => string.Join(";", x.i.Market.Code, x.i.Id, N(x.p.Value),
                    x.i.Eps > 0 ? (x.p.Value / x.i.Eps.Value).ToString("0.00", MarketData.Inv) : "0")));
        }

        /// <summary>getdata_dotnet.php (from/to range) and getportfoliodata.php (start = skip, limit = take,
        /// counted back from the newest bar); rows oldest first: date;open;close;low;high;volume.</summary>
        string GetData(Request req, bool byAmount)
        {
            var ins = int.TryParse(req["id"], out int id) ? data.Find(id) : null;
            if (ins == null || ins.IsGroup)
                return Err05 + "ismeretlen instrumentum " + req["id"];
            if (!int.TryParse(req["type"], out int type) || type < 0 || type > 13)
                return Err05 + "ismeretlen időköz " + req["type"];
            if (!ins.Permits(type))
                return Err04;
            IEnumerable<Bar> rows = data.Series(id, type, data.Now);
            if (byAmount)
            {
                if (!int.TryParse(req["start"], out int start) || !int.TryParse(req["limit"], out int limit))
                    return Err05 + "start/limit";
                rows = rows.Reverse().Skip(Math.Max(0, start)).Take(Math.Min(limit, MaxQuerySize)).Reverse();
            }
            else
            {
                if (!TryDate(req["from"], out DateTime from) || !TryDate(req["to"], out DateTime to))
                    return Err05 + "from/to";
                rows = rows.Where(b => b.Date >= from && b.Date <= to);
            }
            return Lines(rows.Select(b => string.Join(";", D(b.Date), N(b.Open), N(b.Close), N(b.Low), N(b.High), b.Volume)));
        }

        static bool TryDate(string s, out DateTime d) =>
            DateTime.TryParseExact(s, new[] { MarketData.DateFormat, "yyyy-MM-dd" }, MarketData.Inv, DateTimeStyles.None, out d);

        /// <summary>getintraday.php: the day's one-minute bars up to now, one line per market and minute:
        /// "&lt;code&gt;T;&lt;date&gt;|id;open;high;low;close;volume~...|&lt;position&gt;", position = the market's trades so far.</summary>
        string Intraday()
        {
            var now = data.Now;
            var lines = new List<string>();
            foreach (var m in data.Markets)
            {
                int pos = 0;
                foreach (var g in data.TradesUntil(m, now).GroupBy(b => b.Date))
                {
                    pos += g.Count();
                    lines.Add(m.Code + "T;" + D(g.Key) + "|" + string.Join("~", g.Select(b =>
                        string.Join(";", b.Id, N(b.Open), N(b.High), N(b.Low), N(b.Close), b.Volume))) + "|" + pos);
                }
            }
            return Lines(lines);
        }

        /// <summary>The cloudsave.php body: "key=value&amp;" per item, values raw ('+' read as a space), then the
        /// base fields; a piece that does not start with "name=" belongs to the value before it.</summary>
        static List<KeyValuePair<string, string>> CloudItems(string body)
        {
            var items = new List<KeyValuePair<string, string>>();
            foreach (string piece in body.Split('&'))
            {
                var m = Regex.Match(piece, @"^([A-Za-z0-9_.\-]+)=(.*)$", RegexOptions.Singleline);
                if (m.Success)
                    items.Add(new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value));
                else if (items.Count > 0)
                    items[items.Count - 1] = new KeyValuePair<string, string>(items[items.Count - 1].Key, items[items.Count - 1].Value + "&" + piece);
            }
            return items.Where(i => !BaseFields.Contains(i.Key, StringComparer.OrdinalIgnoreCase))
                .Select(i => new KeyValuePair<string, string>(i.Key, i.Value.Replace('+', ' '))).ToList();
        }

        static string CloudXml(IEnumerable<KeyValuePair<string, string>> status, Dictionary<string, string> values)
        {
            return new XElement("cloud", status.Select(s => new XElement("item", new XAttribute("key", s.Key), new XAttribute("status", s.Value),
                values != null ? values[s.Key] : null))).ToString(SaveOptions.DisableFormatting);
        }

        string MailByGet(Request req)
        {
            if (!(req["address"] ?? "").Contains("@"))
                return "NO";
            sessions.Record("mails.txt", "", req["address"], req["subject"], req["body"]);
            return "OK";
        }

        /// <summary>RSS 2.0 of the news items dated up to the server's clock, newest first.</summary>
        string Rss(Request req)
        {
            var now = data.Now;
            var items = data.Lines("rss.txt").Select((f, n) => new { n, date = data.Date(f[0]), f })
                .Where(x => x.date <= now).OrderByDescending(x => x.date);
            return new XDocument(new XElement("rss", new XAttribute("version", "2.0"), new XElement("channel",
                new XElement("title", "Markers hírek"), new XElement("link", "http://" + req.Host + "/"), new XElement("description", "Piaci hírek"),
                items.Select(x => new XElement("item", new XElement("title", x.f[1]), new XElement("link", "http://" + req.Host + "/news/" + x.n),
                    new XElement("description", x.f[2]), new XElement("pubDate", D(x.date)))))))
                .ToString(SaveOptions.DisableFormatting);
        }

        static string Lines(IEnumerable<string> lines) => string.Join("\n", lines);

        /// <summary>One side of the instrument's book ("A" asks above its last price, "B" bids below it), best first: as many
        /// levels as its market's bestlevel, one price step (its last decimal) apart, with less of the day's volume further off.</summary>
        string Book(Instrument i, string side, Bar day, DateTime now)
        {
            decimal step = (side == "A" ? 1 : -1) * (decimal)Math.Pow(10, -int.Parse(i.Fields[8]));
            return i.Market.Code + side + ";" + D(now) + ";" + i.Id + string.Concat(Enumerable.Range(1, int.Parse(i.Market.BestLevel))
                .Select(k => ";" + N(day.Close + k * step) + ";" + Math.Max(1, day.Volume / 100 / k) + ";" + k + ";" + k)) + "\n";
        }

        /// <summary>stream.php: kept open; writes each market's trades after the position the client sent for its
        /// prefix ("&lt;code&gt;T;date;id;price;volume") and the day's status and indicative price lines (all of them up to
        /// now at first) as the clock passes them, each tradable instrument's book whenever its last price moves (at
        /// first too), and "XH;date" every few seconds.
        /// Without a session, or when the session ends, it writes "XC;date;ERR02: ..." and closes. A newer stream of
        /// the same session ends this one.</summary>
        public void Stream(Request req, HttpListenerResponse resp)
        {
            resp.StatusCode = 200;
            resp.ContentType = "text/plain; charset=utf-8";
            resp.SendChunked = true;
            var output = resp.OutputStream;
            Action<string> write = text =>
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                output.Write(bytes, 0, bytes.Length);
                output.Flush();
            };
            var s = sessions.Get(req.SessionId);
            try
            {
                if (s == null)
                {
                    write("XC;" + D(data.Now) + ";" + Err02 + "\n");
                    return;
                }
                int generation = Interlocked.Increment(ref s.StreamGeneration);
                var pos = data.Markets.ToDictionary(m => m, m => long.TryParse(req[m.Prefix], out long p) ? p : 0);
                double beat = double.Parse(data.Setting("heartbeat", "3"), MarketData.Inv);
                DateTime lastBeat = DateTime.MinValue, played = DateTime.MinValue;
                var booked = new Dictionary<int, decimal>();
                while (s.StreamGeneration == generation)
                {
                    var now = data.Now;
                    if (sessions.Get(s.Id) != s)
                    {
                        write("XC;" + D(now) + ";" + Err02 + "\n");
                        return;
                    }
                    var sb = new StringBuilder();
                    foreach (var m in data.Markets)
                    {
                        var trades = data.TradesUntil(m, now);
                        for (long k = pos[m]; k < trades.Count; k++)
                            sb.Append(m.Code + "T;" + D(trades[(int)k].Date) + ";" + trades[(int)k].Id + ";" + N(trades[(int)k].Close) + ";" + trades[(int)k].Volume + "\n");
                        pos[m] = Math.Max(pos[m], trades.Count);
                    }
                    foreach (var e in data.Events.Where(e => e.Key > played && e.Key <= now))
                        sb.Append(e.Value + "\n");
                    played = now;
                    foreach (var i in data.Instruments.Where(i => !i.IsGroup && i.Type != "index" && i.Market != null))
                    {
                        var day = data.Series(i.Id, 11, now).LastOrDefault();
                        if (day == null || booked.TryGetValue(i.Id, out decimal last) && last == day.Close)
                            continue;
                        booked[i.Id] = day.Close;
                        sb.Append(Book(i, "A", day, now) + Book(i, "B", day, now));
                    }
                    if ((DateTime.UtcNow - lastBeat).TotalSeconds >= beat)
                    {
                        sb.Append("XH;" + D(now) + "\n");
                        lastBeat = DateTime.UtcNow;
                    }
                    if (sb.Length > 0)
                        write(sb.ToString());
                    Thread.Sleep(200);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("stream ended: " + ex.Message);
            }
            finally
            {
                try { output.Close(); } catch { }
            }
        }
    }
}
