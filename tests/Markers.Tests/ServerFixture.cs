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
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Markers.Communication;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Markers.Tests.CollectionNameOrderer", "Markers.Tests")]

namespace Markers.Tests
{
    /// <summary>
    /// Starts the server stand-in on a free loopback port with its own accounts and settings, points the
    /// client's appSettings at it, and runs a Dispatcher thread on which every CommunicationManager call
    /// is made (Mono's Dispatcher installs no SynchronizationContext, so one that posts to it is set).
    /// One per process, as the CommunicationManager is; the server ends with the process.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string User = "teszt", Password = "titok1", OtherUser = "masik", OtherPassword = "titok2", Version = "9.8.7.6";
        public static readonly DateTime SubscriptionEnd = new DateTime(2099, 12, 31);
        static readonly Lazy<ServerFixture> instance = new Lazy<ServerFixture>(() => new ServerFixture());
        public static ServerFixture Instance => instance.Value;
        public readonly string Uri, DataFolder;
        public readonly ConcurrentQueue<Exception> Errors = new ConcurrentQueue<Exception>();
        /// <summary>Every stream chunk, taken before the store's handler (which cannot run under Mono) sees it.</summary>
        public readonly BlockingCollection<string> Chunks = new BlockingCollection<string>();
        /// <summary>Every stream chunk so far, joined (added and read on the dispatcher thread).</summary>
        public readonly System.Text.StringBuilder Streamed = new System.Text.StringBuilder();
        readonly AutoResetEvent handled = new AutoResetEvent(false);
        readonly Process server;
        Dispatcher dispatcher;

        ServerFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Uri = "http://127.0.0.1:" + port + "/";
            DataFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "markers-tests-" + Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(DataFolder, "accounts.txt"), $"{User};{Password};no;{SubscriptionEnd:yyyy-MM-dd}\n{OtherUser};{OtherPassword};no;2099-12-31\nproba;proba;yes;2099-12-31\n");
            File.WriteAllText(Path.Combine(DataFolder, "server.txt"), $"clock=12:00:00\nspeed=60\nrates=2;3;4\nversion={Version}\nheartbeat=2\nsession=600\n");

            string exe = typeof(ServerFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "MarkersServer").Value;
            var listening = new ManualResetEventSlim();
            // The stand-in stops when this process's pipe to it closes, however the test run ends.
            server = new Process { StartInfo = new ProcessStartInfo("sh", $"-c \"mono '{exe}' {port} '{DataFolder}' & read _; kill $!\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true } };
            server.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening")) listening.Set(); };
            server.Start();
            server.BeginOutputReadLine();
            try
            {
                if (!listening.Wait(60000))
                    throw new TimeoutException("MarkersServer did not start");
                PointClientAtServer();
                AppDomain.CurrentDomain.ProcessExit += (s, e) => Dispose();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>The addresses in appSettings, the dispatcher thread, and the first CommunicationManager.Instance.</summary>
        void PointClientAtServer()
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var settings = new Dictionary<string, string>
            {
                ["DefaultServerUri"] = Uri, ["DefaultStreamServerHttpUri"] = Uri + "s{0}/", ["ConnectivityChecker.DEFAULT_TEST_PATH"] = Uri,
                ["VersionChecker.DEFAULT_TEST_PATH"] = Uri + "program/verzio5.php", ["MarkerMailSender.DEFAULT_PATH"] = Uri + "program/SendMarkerMail.php",
                ["RSS_URL"] = Uri + "rss.xml"
            };
            foreach (var kv in settings)
            {
                config.AppSettings.Settings.Remove(kv.Key);
                config.AppSettings.Settings.Add(kv.Key, kv.Value);
            }
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
            // Mono's RefreshSection does nothing: its cached configuration is dropped so the next read loads the saved file.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            system?.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(system, null);

            var started = new ManualResetEventSlim();
            new Thread(() =>
            {
                dispatcher = Dispatcher.CurrentDispatcher;
                SynchronizationContext.SetSynchronizationContext(new DispatcherContext(this));
                started.Set();
                Dispatcher.Run();
            }) { IsBackground = true }.Start();
            started.Wait();

            // The client raises the connection limit only after its connectivity check has opened the check address; here that
            // address is the server itself, which would keep the default of 2 connections (one held by the stream).
            ServicePointManager.DefaultConnectionLimit = 8;

            Run(() => CommunicationManager.Instance.StreamedResponseChunkReceived += (s, e) => { Chunks.Add(e.Chunk); Streamed.Append(e.Chunk); });
            // The first Instance is made on the dispatcher thread; nothing is sent before its connectivity check succeeds.
            using (var network = new Events<EventArgs>(h => CommunicationManager.Instance.NetworkStatusChanged += h, h => CommunicationManager.Instance.NetworkStatusChanged -= h, this))
                while (CommunicationManager.Instance.NetworkStatus != ConnectivityStatus.Connected)
                    network.Next();
        }

        /// <summary>Runs the action on the dispatcher thread and waits for it.</summary>
        public void Run(Action action)
        {
            var done = new TaskCompletionSource<bool>();
            dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                try { action(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            }));
            Wait(done.Task);
        }

        public T Get<T>(Func<T> read)
        {
            T value = default(T);
            Run(() => value = read());
            return value;
        }

        /// <summary>Waits until the condition holds, checking it after each reply handled on the dispatcher.</summary>
        public void WaitUntil(Func<bool> condition, int seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Get(condition))
                Assert.True(handled.WaitOne(TimeSpan.FromTicks(Math.Max(0, (end - DateTime.UtcNow).Ticks))), "condition not met within " + seconds + " s");
        }

        public T Wait<T>(Task<T> task, int seconds = 30)
        {
            Wait((Task)task, seconds);
            return task.Result;
        }

        public void Wait(Task task, int seconds = 30)
        {
            Assert.True(task.Wait(seconds * 1000), "no reply within " + seconds + " s");
        }

        /// <summary>Subscribes, runs start on the dispatcher and waits for a raising that matches, then unsubscribes.</summary>
        public T Wait<T>(Action<EventHandler<T>> add, Action<EventHandler<T>> remove, Action start, Func<T, bool> match = null, int seconds = 60) where T : EventArgs
        {
            using (var raised = new Events<T>(add, remove, this))
            {
                Run(start);
                for (;;)
                {
                    T e = raised.Next(seconds);
                    if (match == null || match(e))
                        return e;
                }
            }
        }

        /// <summary>The server's own reply to a page, asked with the signed-in session.</summary>
        public string[] Ask(string page, string body)
        {
            using (var client = new WebClient { Encoding = System.Text.Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.Cookie] = CommunicationManager.Instance.Credentials.Cookies.GetCookieHeader(new System.Uri(Uri));
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return client.UploadString(Uri + page, body).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>Ends the session of the cookie as if it expired on the server.</summary>
        public void EndSession(CookieContainer cookies)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.Cookie] = cookies.GetCookieHeader(new System.Uri(Uri));
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                Assert.Equal("LOGGEDOUT", client.UploadString(Uri + "logout.php", ""));
            }
        }

        public void Dispose()
        {
            server.StandardInput.Close();
            server.WaitForExit(10000);
            if (Directory.Exists(DataFolder))
                Directory.Delete(DataFolder, true);
        }

        sealed class DispatcherContext : SynchronizationContext
        {
            readonly ServerFixture fixture;
            public DispatcherContext(ServerFixture fixture) { this.fixture = fixture; }
            public override SynchronizationContext CreateCopy() => this;
            public override void Send(SendOrPostCallback d, object state) => fixture.Run(() => d(state));
            public override void Post(SendOrPostCallback d, object state) =>
                fixture.dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    try { d(state); }
                    catch (Exception e) { fixture.Errors.Enqueue(e); }
                    finally { fixture.handled.Set(); }
                }));
        }
    }

    /// <summary>Collects the raisings of one event while subscribed.</summary>
    public sealed class Events<T> : IDisposable where T : EventArgs
    {
        readonly BlockingCollection<T> raised = new BlockingCollection<T>();
        readonly Action<EventHandler<T>> remove;
        readonly ServerFixture fixture;
        readonly EventHandler<T> handler;

        public Events(Action<EventHandler<T>> add, Action<EventHandler<T>> remove, ServerFixture fixture)
        {
            handler = (s, e) => raised.Add(e);
            this.remove = remove;
            this.fixture = fixture;
            fixture.Run(() => add(handler));
        }

        public T Next(int seconds = 30)
        {
            Assert.True(raised.TryTake(out T e, seconds * 1000), typeof(T).Name + " not raised within " + seconds + " s" + string.Concat(fixture.Errors.Select(x => "; " + x)));
            return e;
        }

        public void Dispose() => remove(handler);
    }

    /// <summary>Runs the collections by name, one after another (assembly attributes below): the communication tests before the model's.</summary>
    public class CollectionNameOrderer : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) => collections.OrderBy(c => c.DisplayName);
    }

    /// <summary>Runs the tests of a class in the order they are written (the collection's state carries over).</summary>
    public class DeclarationOrderer : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase =>
            testCases.OrderBy(t => (t.TestMethod.Method as IReflectionMethodInfo)?.MethodInfo.MetadataToken ?? 0);
    }
}
