
/*
 * Request for sendmarkermail.php that adds an address, subject and body in front of the base
 * request's parameters.
 */
namespace Markers.Communication.Infrastructure.Messages
{
    public class MarkerMailMessage : ServiceRequest
    {
        public override string PageUri
        {
            get { return "sendmarkermail.php"; }
        }

        protected internal override string ParamsPattern
        {
            get 
            { 
                // The mail fields use slots {2} to {4} because GetSerializedContent passes UserId
                // and PROG_NAME as the first two format arguments.
                return "address={2}&subject={3}&body={4}&" + base.ParamsPattern; 
            }
        }


        public string Address { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        protected override string GetSerializedContent()
        {
            // Each field is percent-escaped and null becomes empty, so an "&" inside the body is
            // sent as "%26" and does not start a new parameter.
            return string.Format(ParamsPattern, UserId, PROG_NAME,
                System.Uri.EscapeDataString(Address ?? string.Empty),
                System.Uri.EscapeDataString(Subject ?? string.Empty),
                System.Uri.EscapeDataString(Body ?? string.Empty));
        }
    }
}
