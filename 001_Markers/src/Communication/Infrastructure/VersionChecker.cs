using System;
using System.Net;

namespace Markers.Communication.Infrastructure
{
    /// <summary>
    /// to use the remote services checking a given software version 
    /// </summary>
    public class VersionChecker
    {
        /// <summary>
        /// single point resource url for checking the software version
        /// </summary>
        public const string DEFAULT_TEST_PATH = "http://www.tradingvendor.example/program/verzio5.php";

        /// <summary>
        /// .. url string representation
        /// </summary>
        public Uri TestUri { get; set; }

        public event EventHandler<VersionDownloadCompletedEventArgs> VersionDownloadCompleted;

        public VersionChecker()
        {
            TestUri = new Uri(System.Configuration.ConfigurationManager.AppSettings["VersionChecker.DEFAULT_TEST_PATH"] ?? DEFAULT_TEST_PATH, UriKind.Absolute);
        }

        /// <summary>
        /// retrieves the remote software version to compare it with the one in-use
        /// </summary>
        public void CheckVersion()
        {
            // A new WebClient per call; the result event fires only on success, so failures are
            // silent.
            WebClient client = new WebClient();
            client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
            client.DownloadStringAsync(this.TestUri);
        }

        private void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                if (VersionDownloadCompleted != null)
                {
                    VersionDownloadCompletedEventArgs versionDownloadCompletedEventArgs = new VersionDownloadCompletedEventArgs();
                    // The raw response body is passed on as is, without trimming or parsing.
                    versionDownloadCompletedEventArgs.Version = e.Result.ToString();
                    this.VersionDownloadCompleted(this, versionDownloadCompletedEventArgs);
                }
            }
        }

    }
}
