/*
 * Builds the query string for a date-range data request. The instrument, interval and From/To
 * dates go into slots 2 to 5 of ParamsPattern, after UserId and PROG_NAME in slots 0 and 1.
 */
using Markers.Communication.Infrastructure.Resources;
using System;
using Markers.Model.Infrastructure;

using Markers.Communication.Infrastructure.Messages;
namespace Markers.Communication.Infrastructure.Messages
{
    class GetDataMessage : PerItemBusinessRequest
    {
        public override string PageUri { get { return "getdata_dotnet.php"; } }

        protected internal override string ParamsPattern
        {
            get
            {
                return "id={2}&type={3}&from={4}&to={5}&" + base.ParamsPattern;
            }
        }

        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public string Interval { get; set; }

        protected override string GetSerializedContent()
        {
            var format = LegacyConstants.DateFormatGetData;

            // Both dates use the same LegacyConstants.DateFormatGetData layout, so From and To
            // appear in the query in one format.
            return string.Format(
                ParamsPattern,
                UserId,
                PROG_NAME,
                InstrumentId,
                this.Interval,
                this.From.ToString(format),
                this.To.ToString(format));
        }
    }
}
