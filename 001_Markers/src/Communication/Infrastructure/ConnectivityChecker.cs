/*
 * Reports whether a test address can be reached over HTTP. The constructor and every network
 * address change start an asynchronous read of TestUri, and its completion sets IsConnected and
 * raises ConnectivityChanged. IsConnected stays false until the first check completes.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Markers.Communication.Infrastructure
{
    /// <summary>
    /// a connectivity checker that separatedly checks network adapters or connections
    /// </summary>
    public class ConnectivityChecker
    {

        public bool IsConnected { get; private set; }

        public const string DEFAULT_TEST_PATH = "http://www.tradingvendor.example";

        public Uri TestUri { get; set; }

        public event EventHandler ConnectivityChanged;

        public ConnectivityChecker()
        {
            NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
            // An app setting with this key overrides the built-in address; the constructor then
            // starts a check against it straight away.
            TestUri = new Uri(System.Configuration.ConfigurationManager.AppSettings["ConnectivityChecker.DEFAULT_TEST_PATH"] ?? DEFAULT_TEST_PATH, UriKind.Absolute);
            CheckConnectivity();
        }

        public ConnectivityChecker(Uri testUri)
            : this()
        {
            // The chained constructor has already started a check against the configured address,
            // so this address is used only from the next check on.
            this.TestUri = testUri;
        }

        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            CheckConnectivity();
        }

        private void CheckConnectivity()
        {
            WebClient client = new WebClient();
            client.OpenReadCompleted += new OpenReadCompletedEventHandler(delegate(object sender, OpenReadCompletedEventArgs e) {
                // Any error on the read, such as a name lookup or HTTP failure, counts as
                // disconnected.
                IsConnected = e.Error == null;
                if (e.Error == null && !e.Cancelled)
                {
                    e.Result.Close();
                }
                client.Dispose();
                if (ConnectivityChanged != null)
                {
                    // Raised after every completed check, even when IsConnected did not change,
                    // with null event args.
                    ConnectivityChanged(this, null);
                }
            });
            client.OpenReadAsync(this.TestUri);
        }

    }
}
