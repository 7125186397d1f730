using System;

namespace Markers.Communication.Infrastructure.Workers
{
    /// <summary>
    /// event being utilize when the support inquiry system has successfully consumed the current inquiry 
    /// </summary>
    public class MailSendCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// The raw server reply to the inquiry.
        /// </summary>
        public string Response { get; set; }

        public MailSendCompletedEventArgs(string response)
        {
            this.Response = response;
        }
    }
}
