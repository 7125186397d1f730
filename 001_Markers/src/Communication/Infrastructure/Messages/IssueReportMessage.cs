using Markers.Communication.Infrastructure.Resources;
using Markers.Communication.Infrastructure.Messages;

namespace Markers.Communication.Infrastructure.Messages
{
    public class IssueReportMessage : ServiceRequest
    {
        public override string PageUri { get { return "sendreport.php"; } }
        
        /// <summary>
        /// User's thoughts
        /// </summary>
        public string Data { get; set; }
        /// <summary>
        /// Subject of the issue
        /// </summary>
        public ReportSubject Subject { get; set; }
        
        protected internal override string ParamsPattern
        {
            get
            {
                // Data goes into slot {2} escaped, so '&' or '=' in the user's text keeps the
                // query whole.
                return "data={2}&type={3}&" + base.ParamsPattern;
            }
        }
        
        protected override string GetSerializedContent()
        {
            // The subject is sent as the enum's integer value, so reordering ReportSubject changes
            // what the server receives.
            return string.Format(ParamsPattern, this.UserId, PROG_NAME, System.Uri.EscapeDataString(this.Data ?? string.Empty), (int)this.Subject);
        }
    }
}
