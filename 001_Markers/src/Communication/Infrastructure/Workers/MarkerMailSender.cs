using System;
using System.Linq;
using System.Net;

namespace Markers.Communication.Infrastructure.Workers
{
    /// <summary>
    /// for sending direct inquiries to the support team
    /// </summary>
    public class MarkerMailSender
    {
        public const string DEFAULT_PATH = "http://www.tradingvendor.example/program/SendMarkerMail.php";

        public Uri TargetUri { get; set; }


        public event EventHandler<MailSendCompletedEventArgs> MailSendCompleted;

        /// <summary>
        /// when some communication/connectivity problem occurs, this frame can be used for informational purposes, to communicate more
        /// effectively with the support team
        /// </summary>
        /// <param name="address">the address, from which the inquiry system sends the message</param>
        /// <param name="subject">what is the current message about</param>
        /// <param name="body">exact information gathered (or not) by the monitoring system, to help solve the communication issues</param>
        public void SendMarkerMail(string address, string subject, string body)
        {

            // Every value is escaped and null becomes empty, so the query string stays well
            // formed; it is sent as a GET, so the length of body is limited by URL limits.
            string markerMailParameters = "?address=" + Uri.EscapeDataString(address ?? String.Empty) + "&subject=" + Uri.EscapeDataString(subject ?? String.Empty) + "&body=" + Uri.EscapeDataString(body ?? String.Empty);
            // TargetUri is overwritten on every send, so it holds only the latest request.
            TargetUri = new Uri((System.Configuration.ConfigurationManager.AppSettings["MarkerMailSender.DEFAULT_PATH"] ?? DEFAULT_PATH) + markerMailParameters, UriKind.Absolute);

            WebClient client = new WebClient();
            client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
            client.DownloadStringAsync(this.TargetUri);
        }

        private void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Errors are swallowed, so MailSendCompleted firing is the only sign of success.
            if (e.Error == null)
            {
                if (MailSendCompleted != null) 
                {
                    this.MailSendCompleted(this, new MailSendCompletedEventArgs(e.Result));
                }
            }
        }

    }
}
