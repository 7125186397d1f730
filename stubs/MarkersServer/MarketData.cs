// Stands in for the market-data server: its data files (markets, instruments, bars, settings), its clock
// and the bars of any interval computed from the daily and one-minute bars.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MarkersServer
{
    public class Market { public string Code, Prefix, Name, Currency, BestLevel, Status; }

    public class Instrument
    {
        public string[] Fields;
        public int Id, MenuId;
        public string Type, Flags;
        public decimal? Eps;
        public Market Market;
        public bool IsGroup => Type == "menu";
        public bool Permits(int interval) => interval < Flags.Length && Flags[interval] != '0';
    }

    public class Bar { public int Id; public DateTime Date; public decimal Open, High, Low, Close; public long Volume; }

    public class MarketData
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        // minutes of Interval 0 (Intraday) .. 10 (Intra8H); 11 Daily, 12 Weekly, 13 Monthly
        static readonly int[] Minutes = { 1, 1, 5, 10, 15, 30, 60, 120, 240, 360, 480 };

        public readonly string Folder, DefaultFolder;
        public readonly List<Market> Markets = new List<Market>();
        public readonly List<Instrument> Instruments = new List<Instrument>();
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
        /// <summary>The day's trading status (suspensions.txt) and indicative price (indicative.txt) lines of the stream, by time.</summary>
        public readonly List<KeyValuePair<DateTime, string>> Events;
        readonly Dictionary<int, List<Bar>> daily = new Dictionary<int, List<Bar>>(), min1 = new Dictionary<int, List<Bar>>();
        readonly Dictionary<string, List<Bar>> trades = new Dictionary<string, List<Bar>>();
        readonly DateTime startReal = DateTime.UtcNow, startClock;
        readonly double speed;
        public readonly DateTime Day;
        public readonly int Shift;

        public MarketData(string folder, string defaultFolder)
        {
            Folder = folder;
            DefaultFolder = defaultFolder;
            foreach (string l in Lines("server.txt").Select(f => string.Join(";", f)).Where(l => l.Contains("=")))
                Settings[l.Substring(0, l.IndexOf('=')).Trim()] = l.Substring(l.IndexOf('=') + 1).Trim();
            foreach (var f in Lines("markets.txt"))
                Markets.Add(new Market { Code = f[0], Prefix = f[1], Name = f[2], Currency = f[3], BestLevel = f[4], Status = f[5] });
            foreach (var f in Lines("instruments.txt"))
                Instruments.Add(new Instrument
                {
                    Fields = f.Take(10).ToArray(), Id = int.Parse(f[0]), MenuId = int.Parse(f[1]), Type = f[6], Flags = f[7],
                    Eps = f.Length > 10 && f[10] != "" ? decimal.Parse(f[10], Inv) : (decimal?)null
                });
            foreach (var i in Instruments)
                i.Market = MarketOf(i, 0);
            ReadBars("daily.txt", daily);
            ReadBars("min1.txt", min1);
            // The day of the one-minute bars is played as today (the client compares with its own date): every date
            // of the data files moves by the same number of days.
            Shift = (DateTime.Today - min1.Values.SelectMany(b => b).Select(b => b.Date.Date).DefaultIfEmpty(
                daily.Values.SelectMany(b => b).Select(b => b.Date).DefaultIfEmpty(DateTime.Today.AddDays(-1)).Max().AddDays(1)).Min()).Days;
            foreach (var b in daily.Values.Concat(min1.Values).SelectMany(l => l))
                b.Date = b.Date.AddDays(Shift);
            foreach (var i in Instruments.Where(i => i.Fields[9] != "NULL"))
                i.Fields[9] = Date(i.Fields[9]).ToString("yyyy-MM-dd", Inv);
            Events = ReadEvents("suspensions.txt", "S").Concat(ReadEvents("indicative.txt", "I")).OrderBy(e => e.Key).ToList();
            Day = DateTime.Today;
            startClock = Day + TimeSpan.Parse(Setting("clock", "12:00:00"), Inv);
            speed = double.Parse(Setting("speed", "1"), Inv);
            foreach (var m in Markets)
                trades[m.Code] = min1.Values.SelectMany(b => b).Where(b => Find(b.Id)?.Market == m)
                    .OrderBy(b => b.Date).ThenBy(b => b.Id).ToList();
        }

        /// <summary>A date of the data files, moved to the played day.</summary>
        public DateTime Date(string text) => DateTime.Parse(text, Inv).AddDays(Shift);

        public string Setting(string key, string dflt) => Settings.TryGetValue(key, out string v) ? v : dflt;

        /// <summary>The server's clock: the day of the one-minute bars, from the configured time on, at the
        /// configured speed; it stops at the end of that day.</summary>
        public DateTime Now
        {
            get
            {
                var t = startClock.AddSeconds((DateTime.UtcNow - startReal).TotalSeconds * speed);
                t = t.AddTicks(-(t.Ticks % TimeSpan.TicksPerSecond));
                return t < Day.AddDays(1) ? t : Day.AddDays(1).AddSeconds(-1);
            }
        }

        /// <summary>A data file from the given folder, else the one shipped beside the exe.</summary>
        public string FilePath(string name)
        {
            string p = Path.Combine(Folder, name);
            return File.Exists(p) ? p : Path.Combine(DefaultFolder, name);
        }

        public IEnumerable<string[]> Lines(string name)
        {
            string p = FilePath(name);
            if (!File.Exists(p))
                return Enumerable.Empty<string[]>();
            return File.ReadAllLines(p).Where(l => l.Trim() != "" && !l.StartsWith("#")).Select(l => l.Split(';')).ToList();
        }

        void ReadBars(string name, Dictionary<int, List<Bar>> into)
        {
            foreach (var f in Lines(name))
            {
                var b = new Bar
                {
                    Id = int.Parse(f[0]), Date = DateTime.Parse(f[1], Inv), Open = decimal.Parse(f[2], Inv),
                    High = decimal.Parse(f[3], Inv), Low = decimal.Parse(f[4], Inv), Close = decimal.Parse(f[5], Inv), Volume = long.Parse(f[6])
                };
                if (!into.ContainsKey(b.Id))
                    into[b.Id] = new List<Bar>();
                into[b.Id].Add(b);
            }
            foreach (var l in into.Values)
                l.Sort((a, b) => a.Date.CompareTo(b.Date));
        }

        /// <summary>A file of id;time;value lines, each the stream line "&lt;code&gt;&lt;type&gt;;date;id;value" at its time.</summary>
        IEnumerable<KeyValuePair<DateTime, string>> ReadEvents(string name, string type) =>
            Lines(name).Where(f => Find(int.Parse(f[0]))?.Market != null).Select(f => new KeyValuePair<DateTime, string>(Date(f[1]),
                Find(int.Parse(f[0])).Market.Code + type + ";" + Date(Date(f[1])) + ";" + f[0] + ";" + f[2]));

        public Instrument Find(int id) => Instruments.FirstOrDefault(i => i.Id == id);

        /// <summary>The market whose prefix is the full name of the root group above the instrument; for an index or
        /// future outside such a group, the market of its index, or of its constituents.</summary>
        Market MarketOf(Instrument i, int depth)
        {
            var root = Root(i);
            var market = Markets.FirstOrDefault(m => root.IsGroup && m.Prefix == root.Fields[4]);
            int index = int.Parse(i.Fields[2]);
            if (market != null || depth > 2)
                return market;
            if (index != 0 && index != i.Id)
                return MarketOf(Find(index), depth + 1);
            return Instruments.Where(c => c.Fields[2] == i.Fields[0] && c != i).Select(c => MarketOf(c, depth + 1)).FirstOrDefault(m => m != null);
        }

        Instrument Root(Instrument i)
        {
            for (int guard = 0; i.MenuId != 0 && Find(i.MenuId) != null && guard < 50; guard++)
                i = Find(i.MenuId);
            return i;
        }

        /// <summary>The market's trades of the day up to now, in order (one per one-minute bar, at its close);
        /// a position is a count of these.</summary>
        public List<Bar> TradesUntil(Market m, DateTime now) => trades[m.Code].TakeWhile(b => b.Date <= now).ToList();

        /// <summary>The instrument's bars of an interval (Interval value) up to now, oldest first.</summary>
        public List<Bar> Series(int id, int interval, DateTime now)
        {
            var minutes = (min1.TryGetValue(id, out var m) ? m : new List<Bar>()).Where(b => b.Date <= now).ToList();
            if (interval <= 10)
                return Aggregate(minutes, d => d.Date.AddMinutes((int)d.TimeOfDay.TotalMinutes / Minutes[interval] * Minutes[interval]));
            var days = (daily.TryGetValue(id, out var d0) ? d0 : new List<Bar>()).Where(b => b.Date <= now).ToList();
            days.AddRange(Aggregate(minutes.Where(b => !days.Any(x => x.Date == b.Date.Date)).ToList(), d => d.Date));
            if (interval == 11)
                return days;
            if (interval == 12)
                return Aggregate(days, d => d.Date.AddDays(-(((int)d.DayOfWeek + 6) % 7)));
            return Aggregate(days, d => new DateTime(d.Year, d.Month, 1));
        }

        static List<Bar> Aggregate(List<Bar> bars, Func<DateTime, DateTime> period)
        {
            return bars.GroupBy(b => period(b.Date)).Select(g => new Bar
            {
                Id = g.First().Id, Date = g.Key, Open = g.First().Open, Close = g.Last().Close,
                High = g.Max(b => b.High), Low = g.Min(b => b.Low), Volume = g.Sum(b => b.Volume)
            }).ToList();
        }

        /// <summary>The last price up to now: the newest one-minute close, else the newest daily close.</summary>
        public decimal? LastPrice(int id, DateTime now) => Series(id, 11, now).LastOrDefault()?.Close;

        public static string Date(DateTime d) => d.ToString(DateFormat, Inv);
        public static string Num(decimal d) => d.ToString(Inv);
    }
}
