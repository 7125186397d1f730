/*
 * Parses the ticker list reply into one TickerRow per line from ten delimited columns: a numeric
 * id, menu id and market id, two names, a currency, a type, a flag string, a decimal count and an
 * optional expiration date. Rows of type "menu" get an empty ticker name. Any bad line aborts the
 * parse with InvalidCastException, and an empty reply also throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Markers.Communication.Infrastructure.Resources;

namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// Class that implements the destination of the TickerList message. It can tell something about the server answer...
    /// </summary>
    public class TickerListResponse : BaseResponse
    {
        /// <summary>
        /// Filled in the order the lines arrive.
        /// </summary>
        public List<TickerRow> Tickers = new List<TickerRow>();
        
        /// <summary>
        /// Parses TickerList message from server...  
        /// </summary>
        /// <exception cref="InvalidCastException">When the response cannot be deserialized.</exception>
        public static TickerListResponse Deserialize(string[] rawData)
        {
            if (rawData.Length != 0)
            {
                var response = new TickerListResponse { RawData = rawData };

                try
                {
                    foreach (string line in rawData)
                    {
                        var elements = line.Split(
                            new char[] {LegacyConstants.Delimiter[0]});
                        // Column 7 is skipped here and turned into Flags after the row is built.
                        // Fewer than ten columns throws at elements[9].
                        var row = new TickerRow
                                      {
                                          Id = Int32.Parse(elements[0]),
                                          MenuId = Int32.Parse(elements[1]),
                                          MarketId = Int32.Parse(elements[2]),
                                          TickerName = elements[3],
                                          FullName = elements[4],
                                          Currency = elements[5],
                                          Type = elements[6],
                                          Decimals = Int32.Parse(elements[8]),
                                          ExpirationDate = (elements[9] == LegacyConstants.EmptyValue)
                                                               ? null
                                                               : (DateTime?)ParseDateTime(elements[9]),
                                      };
                        // Applied after construction, so a menu row's name from column 3 is
                        // discarded.
                        if (row.Type == "menu") row.TickerName = "";
                        // Each character becomes one flag, true unless it is '0'. For example,
                        // "101" gives [true, false, true], and an empty column gives an empty
                        // array.
                        var length = elements[7].Length;
                        var flags = new bool[length];
                        var flagsString = elements[7];
                        for (int i = 0; i < length; i++)
                            flags[i] = !flagsString[i].Equals('0');
                        row.Flags = flags;

                        response.Tickers.Add(row);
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
                throw new NullReferenceException(LegacyErrors.NullResponse);
            }
        }
    }
}
