/*
 * Parses a one-minute streaming reply in which each line holds groups separated by
 * LegacyConstants.DelimiterGroup: a header group with a two-character type code and the packet
 * date, a payload group, and a stream position. The second header character picks the payload
 * kind: a suspension update, an indicative price or a list of one-minute bars. Each payload goes
 * to the matching row parser and is filed under the market prefix, which is the first header
 * character. The third group is then stored as that market's latest position. Failures within a
 * line are logged and the line is skipped, and only setup failures escape as InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Markers.Communication.Infrastructure.Resources;

namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// Class that implements the destination of the Intra1Min message. It can tell something about the server answer...
    /// Contains 1 minute data of 
    /// 1. Extra trades for previous intraday data
    /// 2. The trades of a ticker for 1 minutes interval from the selected date
    /// </summary>
    public class Intraday1MinResponse : BaseResponse
    {
        /// <summary>
        /// Contains all markets 1 minute data of current day identified by market code (EQT, F)
        /// </summary>
        public Dictionary<string, List<Min1Data>> Datas { get; protected set; }
        /// <summary>
        /// Contains all current positions identified by market code (EQT, F)
        /// </summary>
        public Dictionary<string, long> Positions { get; protected set; }

        /// <summary>
        /// Contains all suspension status updates, identified by market code (EQT, F)
        /// </summary>
        public Dictionary<string, List<TickerStatusUpdate>> TickerStatusUpdates { get; protected set; }

        /// <summary>
        /// Contains all indicative prices, identified by market code (EQT, F)
        /// </summary>
        public Dictionary<string, List<IndicativePriceRow>> IndicativePriceRows { get; protected set; }

        /// <summary>
        /// All four dictionaries start empty, so callers can read them even when no line of that
        /// kind arrived.
        /// </summary>
        public Intraday1MinResponse()
        {
            Datas = new Dictionary<string, List<Min1Data>>();
            TickerStatusUpdates = new Dictionary<string, List<TickerStatusUpdate>>();
            IndicativePriceRows = new Dictionary<string, List<IndicativePriceRow>>();
            Positions = new Dictionary<string, long>();
        }

        public static Intraday1MinResponse Deserialize(string[] rawData)
        {
            if (rawData.Length != 0)
            {
                var response = new Intraday1MinResponse() { RawData = rawData };

                try
                {
                    // With no streaming configuration the whole reply is rejected before any line
                    // is read, and the outer catch rewraps the ArgumentException.
                    if (CommunicationManager.Instance.Configuration.Count == 0) throw new ArgumentException(LegacyErrors.StreamingConfigEmptyError);

                    foreach (string line in rawData)
                    {
                        // A malformed line is logged and skipped, but anything it added to the
                        // dictionaries before failing stays in the result.
                        try
                        {
                            string[] cols = line.Split(new char[] { LegacyConstants.DelimiterGroup[0] });
                            string[] headers = cols[0].Split(new char[] { LegacyConstants.Delimiter[0] });

                            // Substring throws for a header shorter than two characters. For a
                            // header "AB" the prefix is "A" and the type code is "B".
                            string marketPrefix = headers[0].Substring(0, 1);
                            string dataType = headers[0].Substring(1, 1);
                            string dateStr = headers[1]; //current packet's date: YYYYMMDD
                            
                            if (dataType == LegacyConstants.StreamData_SuspensionInfo)
                            {
                                // Rebuilds the four-column shape that
                                // TickerStatusUpdate.Deserialize expects: the header and date come
                                // from the header group, then the ticker id and status come from
                                // the first two fields of the payload group.
                                string[] suspensionCols = new string[4] { headers[0], headers[1], null, null };

                                headers = cols[1].Split(new char[] { LegacyConstants.Delimiter[0] });
                                suspensionCols[2] = headers[0];
                                suspensionCols[3] = headers[1];

                                TickerStatusUpdate suspensionInfo = TickerStatusUpdate.Deserialize(suspensionCols);

                                // The continue also skips the position update below, so a line
                                // whose payload cannot be parsed leaves that market's position
                                // unchanged.
                                if (suspensionInfo == null) continue;

                                if (response.TickerStatusUpdates.ContainsKey(marketPrefix))
                                {
                                    response.TickerStatusUpdates[marketPrefix].Add(suspensionInfo);
                                }
                                else
                                {
                                    List<TickerStatusUpdate> ss = new List<TickerStatusUpdate>();
                                    ss.Add(suspensionInfo);
                                    response.TickerStatusUpdates.Add(marketPrefix, ss);
                                }
                            }
                            else if (dataType == LegacyConstants.StreamData_IndicativePrice)
                            {
                                // The same four-column rebuild as for suspensions, giving
                                // IndicativePriceRow the date in column 1 and the item id and
                                // price in columns 2 and 3.
                                string[] indicativePriceCols = new string[4] { headers[0], headers[1], null, null };

                                headers = cols[1].Split(new char[] { LegacyConstants.Delimiter[0] });
                                indicativePriceCols[2] = headers[0];
                                indicativePriceCols[3] = headers[1];

                                IndicativePriceRow indicativePrice = IndicativePriceRow.Deserialize(indicativePriceCols);
                                if (indicativePrice == null) continue;

                                if (response.IndicativePriceRows.ContainsKey(marketPrefix))
                                {
                                    response.IndicativePriceRows[marketPrefix].Add(indicativePrice);
                                }
                                else
                                {
                                    var ss = new List<IndicativePriceRow>();
                                    ss.Add(indicativePrice);
                                    response.IndicativePriceRows.Add(marketPrefix, ss);
                                }
                            }
                            else if (dataType == LegacyConstants.StreamData_Trade)
                            {                                
                                // The payload holds many bars separated by
                                // LegacyConstants.DelimiterData, and each bar gets the packet
                                // date. Min1Data returns null for a bar without exactly six
                                // fields, and such a bar is dropped without logging.
                                foreach (string data in cols[1].Split(new char[] { LegacyConstants.DelimiterData[0] }))
                                {
                                    headers = data.Split(new char[] { LegacyConstants.Delimiter[0] });

                                    Min1Data min1Data = Min1Data.Deserialize(dateStr, headers);
                                    if (min1Data != null)
                                    {
                                        if (response.Datas.ContainsKey(marketPrefix))
                                        {
                                            response.Datas[marketPrefix].Add(min1Data);
                                        }
                                        else
                                        {
                                            var ss = new List<Min1Data>();
                                            ss.Add(min1Data);
                                            response.Datas.Add(marketPrefix, ss);
                                        }
                                    }
                                }
                            }

                            // The position is read even when the type code matches none of the
                            // branches above. A missing or non-numeric third group throws into the
                            // per-line catch.
                            long position = long.Parse(cols[2]);
                            // Later lines overwrite earlier ones, so each market keeps the
                            // position from the last line that reached this point.
                            if (response.Positions.ContainsKey(marketPrefix))
                            {
                                response.Positions[marketPrefix] = position;
                            }
                            else
                            {
                                response.Positions.Add(marketPrefix, position);
                            }
                        }
                        catch (Exception e)
                        {
                           Logger.Instance.Log("Hiba az 1 perces adatokban: " + e.Message, Logger.LogType.Error);
                        }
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
