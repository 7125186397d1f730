/*
 * Parses an intraday reply in which each line is one record split on LegacyConstants.Delimiter,
 * with a two-character code in its first column. The first character is the market prefix, and the
 * second chooses between a suspension update, an indicative price and a trade. Each parsed record
 * is filed in a per-market list, while records whose parser returns null, and lines of any other
 * type, are dropped. After all lines are read, the last trade of each market's list is removed.
 * Any exception aborts the whole reply with InvalidCastException.
 */
using System;
using System.Collections.Generic;

using Markers.Communication.Infrastructure.Resources;

namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// Class that implements the destination of the Intra message. It can tell something about the server answer...
    /// Contains
    /// 1. The latest trades of a ticker
    /// 2. Suspension infos
    /// 3. Indicative prices
    /// </summary>
    public class IntradayResponse : BaseResponse
    {
        public Dictionary<string, List<TradeRow>> Trades { get; protected set; }
        public Dictionary<string, List<TickerStatusUpdate>> TickerStatusUpdates { get; protected set; }
        /// <summary>
        /// Named IndicatorPriceRows here, while Intraday1MinResponse calls the same kind of data
        /// IndicativePriceRows.
        /// </summary>
        public Dictionary<string, List<IndicativePriceRow>> IndicatorPriceRows { get; protected set; }

        /// <summary>
        /// The dictionaries start empty, so a market appears as a key only after a record for it
        /// parses.
        /// </summary>
        public IntradayResponse()
        {
            Trades = new Dictionary<string, List<TradeRow>>();
            TickerStatusUpdates = new Dictionary<string, List<TickerStatusUpdate>>();
            IndicatorPriceRows = new Dictionary<string, List<IndicativePriceRow>>();
        }

        public static IntradayResponse Deserialize(string[] rawData)
        {
            if (rawData.Length != 0)
            {
                var response = new IntradayResponse() { RawData = rawData }; ;

                try
                {
                    // An empty streaming configuration rejects the reply before any line is read.
                    if (CommunicationManager.Instance.Configuration.Count == 0) throw new ArgumentException(LegacyErrors.StreamingConfigEmptyError);

                    string[] cols;

                    foreach (string line in rawData)
                    {                        
                        cols = line.Split(new char[] { LegacyConstants.Delimiter[0] });
                        // Unlike Intraday1MinResponse, there is no per-line catch. A first column
                        // shorter than two characters makes Substring throw and fails the whole
                        // reply.
                        string marketPrefix = cols[0].Substring(0, 1);
                        string eventType = cols[0].Substring(1,1);
                        if (eventType == LegacyConstants.StreamData_SuspensionInfo)
                        {
                            // The whole split line is passed unchanged. TickerStatusUpdate and
                            // IndicativePriceRow need exactly four columns and TradeRow needs
                            // five; otherwise they return null and the line is skipped.
                            TickerStatusUpdate ss = TickerStatusUpdate.Deserialize(cols);
                            if (ss != null)
                            {
                                if (response.TickerStatusUpdates.ContainsKey(marketPrefix))
                                {
                                    response.TickerStatusUpdates[marketPrefix].Add(ss);
                                }
                                else
                                {
                                    List<TickerStatusUpdate> suspensions = new List<TickerStatusUpdate>();
                                    suspensions.Add(ss);
                                    response.TickerStatusUpdates.Add(marketPrefix, suspensions);
                                }
                            }
                        }
                        else if (eventType == LegacyConstants.StreamData_IndicativePrice)
                        {
                            IndicativePriceRow indicativePrice = IndicativePriceRow.Deserialize(cols);
                            if (indicativePrice != null)
                            {
                                if (response.IndicatorPriceRows.ContainsKey(marketPrefix))
                                {
                                    response.IndicatorPriceRows[marketPrefix].Add(indicativePrice);
                                }
                                else
                                {
                                    var indicativePrices = new List<IndicativePriceRow>();
                                    indicativePrices.Add(indicativePrice);
                                    response.IndicatorPriceRows.Add(marketPrefix, indicativePrices);
                                }
                            }
                        }
                        else if (eventType == LegacyConstants.StreamData_Trade)
                        {
                            TradeRow tr = TradeRow.Deserialize(cols);
                            if (tr != null)
                            {
                                if (response.Trades.ContainsKey(marketPrefix))
                                {
                                    response.Trades[marketPrefix].Add(tr);
                                }
                                else
                                {
                                    var trades = new List<TradeRow>();
                                    trades.Add(tr);
                                    response.Trades.Add(marketPrefix, trades);
                                }
                            }
                        }                        
                    }
                    // Each list was created with one element, so Count - 1 is never negative. With
                    // trades [t1, t2, t3] the list keeps [t1, t2], and a market with only one
                    // trade keeps its key with an empty list.
                    foreach (var tl in response.Trades.Values)
                    {
                        tl.RemoveAt(tl.Count - 1);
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
