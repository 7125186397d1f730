/*
 * Parses a summary reply into one SummaryHelperLine per line, reading a market id, ticker id,
 * close and P/E factor from the first four delimited columns. Parsing is all-or-nothing: any bad
 * line ends the call with InvalidCastException, and an empty reply throws as well.
 */
using System;
using System.Collections.Generic;

using Markers.Communication.Infrastructure.Resources;

namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// Class that implements the destination of the Summary message. It can tell something about the server answer...
    /// </summary>
    public class SummaryResponse : BaseResponse
    {
        /// <summary>
        /// The setters are internal, so only this assembly fills the lines.
        /// </summary>
        public class SummaryHelperLine
        {
            public string MarketId { get; internal set; }

            public int TickerId { get; internal set; }

            public double PeFactor { get; internal set; }

            public decimal Close { get; internal set; }
        }

        /// <summary>
        /// Filled in the order the lines arrive.
        /// </summary>
        public List<SummaryHelperLine> SummaryHelperLines = new List<SummaryHelperLine>();

        /// <summary>
        /// Parses Summary message from server...  
        /// </summary>
        /// <exception cref="InvalidCastException">When the response cannot be deserialized.</exception>
        public static SummaryResponse Deserialize(string[] rawData)
        {
            if (rawData.Length != 0)
            {
                var response = new SummaryResponse { RawData = rawData };

                try
                {
                    foreach (string line in rawData)
                    {
                        var elements = line.Split(new char[] { LegacyConstants.Delimiter[0] });
                        // Columns beyond index 3 are ignored. Fewer than four columns, or a
                        // non-numeric ticker id, close or factor, throws and discards every row
                        // parsed so far.
                        var helper = new SummaryHelperLine
                        {
                            MarketId = elements[0],
                            TickerId = Int32.Parse(elements[1]),
                            Close = ParseDecimal(elements[2]),
                            PeFactor =  ParseDouble(elements[3]),
                        };

                        response.SummaryHelperLines.Add(helper);
                    }
                    return response;
                }
                catch (Exception e)
                {
                    throw new InvalidCastException(string.Format(LegacyErrors.DeserializationError, e.Message), e);
                }
            }
            else
            {
                // An empty reply throws instead of returning an empty response.
                throw new NullReferenceException(LegacyErrors.NullResponse);
            }
        }
    }
}
