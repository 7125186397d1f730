/*
 * Builds the query string for a portfolio-data request that selects rows by start offset and row
 * count rather than by date range. UserId and PROG_NAME go into slots 0 and 1, and the instrument,
 * interval, start and limit go into slots 2 to 5 of ParamsPattern.
 */
using Markers.Communication.Infrastructure.Messages;
using Markers.Communication.Infrastructure.Resources;
using Markers.Model.Infrastructure;

namespace Markers.Communication.Infrastructure.Messages
{
    class GetDataByAmountMessage : PerItemBusinessRequest
    {
        public override string PageUri { get { return "getportfoliodata.php"; } }
        
        protected internal override string ParamsPattern
        {
            get
            {
                // Only slots 2 to 5 appear in this prefix. Slots 0 and 1 are left to the appended
                // base pattern.
                return "id={2}&type={3}&start={4}&limit={5}&" + base.ParamsPattern;
            }
        }

        public int Start { get; set; }
        public int Limit { get; set; }
        public string Interval { get; set; }

        protected override string GetSerializedContent()
        {
            var format = LegacyConstants.DateFormatGetData;

            // The order of the arguments must match the slot numbers in ParamsPattern.
            return string.Format(
                ParamsPattern,
                UserId,
                PROG_NAME,
                InstrumentId,
                this.Interval,
                this.Start,
                this.Limit);
        }
    }
}
