using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Markers.Communication;
using Markers.Model;
using Xunit;

namespace Markers.Tests
{
    [CollectionDefinition("Model")]
    public class ModelCollection : ICollectionFixture<ServerFixture> { }

    /// <summary>
    /// Starts the server stand-in on a free loopback port with its own accounts, points the client's
    /// appSettings at it, runs a Dispatcher thread (with a SynchronizationContext that posts to it) on
    /// which the communication, the store and the user are made, and signs the test user in.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string User = "modell", Password = "jelszo1";
        public static readonly DateTime SubscriptionEnd = new DateTime(2024, 3, 25);
        public readonly string Uri, DataFolder;
        /// <summary>Every stream chunk, taken before the store sees it.</summary>
        public readonly BlockingCollection<string> Chunks = new BlockingCollection<string>();
        public readonly ConcurrentQueue<Exception> Errors = new ConcurrentQueue<Exception>();
        readonly Process server;
        Dispatcher dispatcher;

        public ServerFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Uri = "http://127.0.0.1:" + port + "/";
            DataFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "markers-model-" + Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(DataFolder, "accounts.txt"), User + ";" + Password + ";no;" + SubscriptionEnd.ToString("yyyy-MM-dd") + "\nproba;proba;yes;2099-12-31\n");

            string exe = typeof(ServerFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "MarkersServer").Value;
            var listening = new ManualResetEventSlim();
            server = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + DataFolder + "\"") { UseShellExecute = false, RedirectStandardOutput = true } };
            server.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening")) listening.Set(); };
            server.Start();
            try
            {
                server.BeginOutputReadLine();
                Assert.True(listening.Wait(60000), "MarkersServer did not start");

                var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settings = new Dictionary<string, string> { ["DefaultServerUri"] = Uri, ["DefaultStreamServerHttpUri"] = Uri + "s{0}/", ["ConnectivityChecker.DEFAULT_TEST_PATH"] = Uri };
                foreach (var kv in settings)
                {
                    config.AppSettings.Settings.Remove(kv.Key);
                    config.AppSettings.Settings.Add(kv.Key, kv.Value);
                }
                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
                if (ConfigurationManager.AppSettings["DefaultServerUri"] != Uri)
                {
                    // Mono's RefreshSection keeps the configuration it read at start (xunit reads it first): set the kept one.
                    object system = typeof(ConfigurationManager).GetProperty("ConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                    var kept = (System.Configuration.Configuration)system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
                    foreach (var kv in settings)
                    {
                        kept.AppSettings.Settings.Remove(kv.Key);
                        kept.AppSettings.Settings.Add(kv.Key, kv.Value);
                    }
                }

                var started = new ManualResetEventSlim();
                new Thread(() =>
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                    SynchronizationContext.SetSynchronizationContext(new DispatcherContext(this));
                    started.Set();
                    Dispatcher.Run();
                }) { IsBackground = true }.Start();
                started.Wait();

                // The client sets 8 connections per host after its connectivity check has opened the check address; here
                // that address is the server itself, which would keep the check's default of 2 (one held by the stream).
                ServicePointManager.DefaultConnectionLimit = 8;
                Run(() => CommunicationManager.Instance.StreamedResponseChunkReceived += (s, e) => Chunks.Add(e.Chunk));
                Wait<EventArgs>(h => CommunicationManager.Instance.NetworkStatusChanged += h, h => CommunicationManager.Instance.NetworkStatusChanged -= h,
                    () => { }, e => CommunicationManager.Instance.NetworkStatus == ConnectivityStatus.Connected,
                    () => CommunicationManager.Instance.NetworkStatus == ConnectivityStatus.Connected);
                var consumed = new ManualResetEventSlim();
                Run(() => DataStore.Instance.TickerListConsumed += (s, e) => consumed.Set());
                SignIn(User, Password);
                Assert.True(consumed.Wait(60000), "the store did not take the ticker list");
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>Signs in through User and waits until it is authorized.</summary>
        public void SignIn(string user, string password)
        {
            Wait<EventArgs>(h => Model.User.Instance.StatusChanged += h, h => Model.User.Instance.StatusChanged -= h, () =>
            {
                Model.User.Instance.UserName = user;
                Model.User.Instance.Password = password;
                Model.User.Instance.Login(0);
            }, e => Model.User.Instance.IsAuthorized);
        }

        public void SignOut()
        {
            Wait<EventArgs>(h => Model.User.Instance.StatusChanged += h, h => Model.User.Instance.StatusChanged -= h,
                () => Model.User.Instance.Logout(), e => !Model.User.Instance.IsAuthorized);
        }

        /// <summary>Runs the action on the dispatcher thread and waits for it.</summary>
        public void Run(Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
                return;
            }
            Exception error = null;
            var done = new ManualResetEventSlim();
            dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            }));
            Assert.True(done.Wait(30000), "the dispatcher did not run the action");
            if (error != null)
                throw error;
        }

        /// <summary>
        /// Subscribes, runs start on the dispatcher and waits for a raising that matches (or for
        /// already to hold), then unsubscribes.
        /// </summary>
        public T Wait<T>(Action<EventHandler<T>> add, Action<EventHandler<T>> remove, Action start, Func<T, bool> match = null, Func<bool> already = null, int seconds = 60) where T : EventArgs
        {
            var raised = new BlockingCollection<T>();
            EventHandler<T> handler = (s, e) => raised.Add(e);
            Run(() => add(handler));
            try
            {
                Run(start);
                var end = DateTime.UtcNow.AddSeconds(seconds);
                while (already == null || !already())
                {
                    T e;
                    Assert.True(raised.TryTake(out e, TimeSpan.FromTicks(Math.Max(0, (end - DateTime.UtcNow).Ticks))), "no " + typeof(T).Name + " within " + seconds + " s" + string.Concat(Errors.Select(x => "; " + x)));
                    if (match == null || match(e))
                        return e;
                }
                return null;
            }
            finally
            {
                Run(() => remove(handler));
            }
        }

        /// <summary>The server's own reply to a page, asked with the signed-in session.</summary>
        public string[] Ask(string page, string body)
        {
            var request = (HttpWebRequest)WebRequest.Create(Uri + page);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.KeepAlive = false;
            request.ConnectionGroupName = "tests";
            request.CookieContainer = CommunicationManager.Instance.Credentials.Cookies;
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            using (var stream = request.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public void Dispose()
        {
            dispatcher?.InvokeShutdown();
            if (!server.HasExited)
                server.Kill();
            server.WaitForExit(10000);
            Directory.Delete(DataFolder, true);
        }

        sealed class DispatcherContext : SynchronizationContext
        {
            readonly ServerFixture fixture;
            public DispatcherContext(ServerFixture fixture) { this.fixture = fixture; }
            public override SynchronizationContext CreateCopy() => this;
            public override void Send(SendOrPostCallback d, object state)
            {
                if (fixture.dispatcher.CheckAccess()) d(state); else fixture.Run(() => d(state));
            }
            public override void Post(SendOrPostCallback d, object state) =>
                fixture.dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    try { d(state); }
                    catch (Exception e) { fixture.Errors.Enqueue(e); }
                }));
        }
    }
}
