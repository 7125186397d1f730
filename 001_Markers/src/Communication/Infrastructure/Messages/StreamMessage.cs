/*
 * Builds the streaming request from a MarketConfiguration. It copies each market's prefix and
 * current position and sends them as query pairs to the streamer server, whose address comes from
 * CommunicationManager instead of the base request URI.
 */
using System.Collections.Generic;

using Markers.Communication.Infrastructure.Resources;

namespace Markers.Communication.Infrastructure.Messages
{
    public class StreamMessage : BaseRequest
    {
        public Dictionary<string, long> Positions { get; protected set; }

        public override string PageUri { get { return LegacyConstants.StreamerOperationName; } }
        public string Serialize()
        {
            return GetSerializedContent();
        }

        protected internal override string ParamsPattern
        {
            get
            {
                // There is no separator after slot 2 because each serialized position pair already
                // ends with '&'.
                return "{2}" + base.ParamsPattern;
            }
        }

        public StreamMessage(MarketConfiguration configuration)
        {
            Positions = new Dictionary<string, long>();
            foreach (MarketConfiguration.MarketDefinition md in configuration.Rows)
            {
                // Dictionary.Add throws ArgumentException if two market definitions share a
                // prefix.
                Positions.Add(md.Prefix, md.Position);
            }
        }

        protected override string GetSerializedContent()
        {
            string poss = string.Empty;

            foreach (KeyValuePair<string, long> item in Positions)
            {
                // Markets "E" at 12 and "F" at 5 give "E=12&F=5&", in the dictionary's enumeration
                // order.
                poss += string.Format("{0}={1}&", item.Key, item.Value);
            }

            return string.Format(
                this.ParamsPattern,
                UserId,
                PROG_NAME,
                poss);
        }

        public override string GetFullUri()
        {
            CommunicationManager CMInstance = CommunicationManager.Instance;

            return string.Format(CMInstance.StreamerServerUri, CMInstance.StreamerPort) + this.PageUri;
        }
    }
}
