/*
 * Parses a date-range data reply into StockDataRow objects, one per line, using the same column
 * layout as GetDataByAmountResponse: six columns give separate open, close, low and high, and
 * three columns give one price copied to every field. Unlike that parser it is all-or-nothing. The
 * first bad line logs a warning and the raw line, then ends the call with InvalidCastException,
 * and an empty reply throws instead of returning null.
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
    public class GetDataResponse : BaseResponse
    {
        public List<StockDataRow> StockData = new List<StockDataRow>();

        /// <exception cref="InvalidCastException">When the response cannot be deserialized.</exception>
        public static GetDataResponse Deserialize(string[] rawData)
        {
            if (rawData.Length != 0)
            {
                GetDataResponse response = new GetDataResponse() { RawData = rawData }; ;

                var provider = CultureInfo.InvariantCulture;
                // Declared outside the try so the catch can log the line that was being parsed
                // when the failure happened.
                var line = string.Empty;
                try
                {
                    foreach (string ln in rawData)
                    {
                        line = ln;
                        string[] cols = line.Split(new char[] { LegacyConstants.Delimiter[0] });

                        DateTime date = ParseDateTime(cols[0]);
                        decimal open = ParseDecimal(cols[1]);
                        // A three-column line has its last column at index 2 instead of index 5.
                        StockDataRow row = new StockDataRow(
                            date,
                            ParseDecimal(cols[cols.Length != 3 ? 5 : 2]),
                            open,
                            0,
                            0,
                            0);

                        // Any count other than three is read as the six-column layout. A line with
                        // four or five columns therefore fails on cols[5] and aborts the whole
                        // parse.
                        if (cols.Length != 3)
                        {
                            row.Low = ParseDecimal(cols[3]);
                            row.High = ParseDecimal(cols[4]);
                            row.Close = ParseDecimal(cols[2]);
                        }
                        else
                        {
                            // Reached only when there are exactly three columns.
                            row.High = row.Low = row.Close = row.Open;
                        }

                        response.StockData.Add(row);
                    }
                    return response;
                }
                catch (Exception e)
                {
                    Logger.Instance.Log(Model.Infrastructure.ModelResources.Logger_Group_HistoData + " Hibás historikus adat.", Logger.LogType.Warning);
                    Logger.Instance.LogTechnicalDetails(Model.Infrastructure.ModelResources.Logger_Group_HistoData + " Sor deszerializálása sikertelen: " + line);

                    // The original exception is kept as the InnerException.
                    throw new InvalidCastException(string.Format(LegacyErrors.DeserializationError, e.Message), e);
                }
            }
            else
            {
                // An empty array throws here, while a null array already throws at rawData.Length.
                throw new NullReferenceException(LegacyErrors.NullResponse);
            }
        }
    }
}
