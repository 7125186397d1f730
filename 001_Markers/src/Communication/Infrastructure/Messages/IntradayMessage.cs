/*
 * Builds the intraday request for getintraday.php. Cds goes into slot 2, after UserId and
 * PROG_NAME in slots 0 and 1.
 */
using Markers.Communication.Infrastructure.Messages;
using Markers.Communication.Infrastructure.Resources;
using Markers.Model.Infrastructure;

namespace Markers.Communication.Infrastructure.Messages
{
    public class IntradayMessage : BaseRequest
    {

        public string Cds { get; set; }

        public override string PageUri
        {
            get { return "getintraday.php"; }
        }

        protected internal override string ParamsPattern
        {
            get
            {

                return "cds={2}&" + base.ParamsPattern;
            }
        }

        protected override string GetSerializedContent()
        {

            // Only three arguments are passed, so string.Format throws FormatException if the
            // combined pattern refers to a slot above 2.
            return string.Format(
                this.ParamsPattern,
                this.UserId,
                PROG_NAME,
                this.Cds);
        }
    }
}
