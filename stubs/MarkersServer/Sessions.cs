// Stands in for the market-data server: accounts, login sessions, the per-user cloud store and the
// records of reports and mails.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MarkersServer
{
    public class Account { public string User, Password; public bool Demo; public DateTime End; }

    public class Session
    {
        public string Id, UserGuid;
        public Account Account;
        public DateTime LastSeen = DateTime.UtcNow;
        public int StreamGeneration;
    }

    public class Sessions
    {
        readonly MarketData data;
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        readonly Dictionary<string, Dictionary<string, string>> cloud = new Dictionary<string, Dictionary<string, string>>();
        readonly object sync = new object();
        readonly double timeout;

        public Sessions(MarketData data)
        {
            this.data = data;
            timeout = double.Parse(data.Setting("session", "180"), CultureInfo.InvariantCulture);
        }

        /// <summary>The accounts file is read at each login, so a test may rewrite it while the server runs.</summary>
        Account FindAccount(string user) => data.Lines("accounts.txt")
            .Select(f => new Account { User = f[0], Password = f[1], Demo = f[2] == "yes", End = DateTime.ParseExact(f[3], "yyyy-MM-dd", CultureInfo.InvariantCulture) })
            .FirstOrDefault(a => a.User == user);

        /// <summary>Logs in; returns the new session or sets error to the error reply's text.</summary>
        public Session Login(string user, string password, string userGuid, string cookie, out string error)
        {
            error = null;
            var acc = user == null ? null : FindAccount(user);
            if (acc == null || acc.Password != password)
            {
                error = Pages.Err01;
                return null;
            }
            if (acc.End < data.Now.Date)
            {
                error = "ERR01: Az előfizetés lejárt!";
                return null;
            }
            lock (sync)
            {
                Expire();
                var held = sessions.Values.Where(s => s.Account.User == acc.User).ToList();
                // a live session of another client holds a paid account; the shared trial account is never held
                if (!acc.Demo && held.Any(s => s.Id != cookie && s.UserGuid != userGuid))
                {
                    error = Pages.Err03;
                    return null;
                }
                foreach (var s in held.Where(s => s.Id == cookie || s.UserGuid == userGuid))
                    sessions.Remove(s.Id);
                var session = new Session { Id = Guid.NewGuid().ToString("N"), UserGuid = userGuid, Account = acc };
                sessions[session.Id] = session;
                return session;
            }
        }

        /// <summary>The live session of the cookie, touched; null when missing or expired.</summary>
        public Session Get(string cookie)
        {
            lock (sync)
            {
                Expire();
                if (cookie == null || !sessions.TryGetValue(cookie, out var s))
                    return null;
                s.LastSeen = DateTime.UtcNow;
                return s;
            }
        }

        public bool IsLive(Session s)
        {
            lock (sync)
                return sessions.TryGetValue(s.Id, out var x) && x == s;
        }

        public void Logout(Session s)
        {
            lock (sync)
                sessions.Remove(s.Id);
        }

        void Expire()
        {
            foreach (var s in sessions.Values.Where(s => (DateTime.UtcNow - s.LastSeen).TotalSeconds > timeout).ToList())
                sessions.Remove(s.Id);
        }

        /// <summary>Stores each item; the status says whether the key is new (Inserted) or was there (Updated).</summary>
        public List<KeyValuePair<string, string>> CloudSave(string user, IEnumerable<KeyValuePair<string, string>> items)
        {
            lock (sync)
            {
                if (!cloud.TryGetValue(user, out var store))
                    cloud[user] = store = new Dictionary<string, string>();
                var result = new List<KeyValuePair<string, string>>();
                foreach (var kv in items)
                {
                    result.Add(new KeyValuePair<string, string>(kv.Key, store.ContainsKey(kv.Key) ? "Updated" : "Inserted"));
                    store[kv.Key] = kv.Value;
                }
                return result;
            }
        }

        /// <summary>Every stored item of the user for an empty token, else the one item named by it (if stored).</summary>
        public List<KeyValuePair<string, string>> CloudLoad(string user, string token)
        {
            lock (sync)
            {
                if (!cloud.TryGetValue(user, out var store))
                    return new List<KeyValuePair<string, string>>();
                return store.Where(kv => string.IsNullOrEmpty(token) || kv.Key == token).ToList();
            }
        }

        /// <summary>Appends one line to records/&lt;file&gt; in the data folder.</summary>
        public void Record(string file, params string[] fields)
        {
            string dir = Path.Combine(data.Folder, "records");
            lock (sync)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, file), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + ";"
                    + string.Join(";", fields.Select(f => (f ?? "").Replace("\r", "").Replace("\n", "\\n"))) + Environment.NewLine);
            }
        }
    }
}
