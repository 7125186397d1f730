/*
 * Turns the lines of a portfolio-data reply into StockDataRow objects, one for each line that
 * parses. Each line is split on the first character of LegacyConstants.Delimiter. Six-column lines
 * supply open, close, low and high separately, while three-column lines carry a single price that
 * fills every field. A line that fails is logged and skipped, so the result may hold fewer rows
 * than the reply had lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Markers.Communication.Infrastructure.Resources;

namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// Class that implements the destination of the BACK message. It can tell something about the server answer... Did the call succeeded?
    /// </summary>
    public class GetDataByAmountResponse : BaseResponse
    {
        public List<StockDataRow> StockData = new List<StockDataRow>();

        public static GetDataByAmountResponse Deserialize(string[] rawData)
        {
            // An empty reply gives null instead of an exception, unlike
            // GetDataResponse.Deserialize.
            if (rawData.Length != 0)
            {
                GetDataByAmountResponse response = new GetDataByAmountResponse() { RawData = rawData }; ;

                var provider = CultureInfo.InvariantCulture;

                foreach (string line in rawData)
                {
                    // The try sits inside the loop, so one bad line does not stop the rest. For
                    // example, a four-column line makes cols[5] throw and is only logged.
                    try
                    {
                        string[] cols = line.Split(new char[] { LegacyConstants.Delimiter[0] });
                        DateTime date = ParseDateTime(cols[0]);

                        decimal open = ParseDecimal(cols[1]);
                        // A three-column line has its last column at index 2 instead of index 5,
                        // so it reaches the three-column branch below.
                        StockDataRow row = new StockDataRow(
                            date,
                            ParseDecimal(cols[cols.Length != 3 ? 5 : 2]),
                            open,
                            0,
                            0,
                            0);

                        if (cols.Length != 3)
                        {
                            row.Low = ParseDecimal(cols[3]);
                            row.High = ParseDecimal(cols[4]);
                            row.Close = ParseDecimal(cols[2]);
                        }
                        else
                        {
                            // Only cols[1] is read as a price on this path, so High, Low and Close
                            // all copy Open.
                            row.High = row.Low = row.Close = row.Open;
                        }
                        response.StockData.Add(row);
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.Log(string.Format(LegacyErrors.DeserializationError, e.Message));                        
                    }
                }
                return response;
            }
            return null;
        }
    }
}
