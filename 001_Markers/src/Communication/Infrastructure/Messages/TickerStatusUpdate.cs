using System;
using System.Linq;
using Markers.Communication.Infrastructure.Resources;

namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// Suspension state change for one ticker. Columns are a type header, date, ticker id and
    /// status code.
    /// </summary>
    public class TickerStatusUpdate : BaseResponse
    {
        /// <summary>
        /// Ticker identifier
        /// </summary>
        public int Id { get; protected set; }

        /// <summary>
        /// Tell whether the ticker is suspended or not.
        /// </summary>
        public bool IsSuspended { get; protected set; }

        /// <summary>
        /// Date of the Market Status Update
        /// </summary>
        public DateTime Date { get; protected set; }

        public TickerStatusUpdate(int id, bool isSuspended, DateTime date, string[] rawData)
        {
            Id = id;
            IsSuspended = isSuspended;
            Date = date;
            RawData = rawData;
        }

        /// <summary>
        /// Creates a TickerStatusUpdate object from a response line.
        /// </summary>
        public static TickerStatusUpdate Deserialize(string[] cols)
        {
            if (cols.Length != 4) return null;
            try
            {
                DateTime date = ParseDateTime(cols[1]);
                int id = int.Parse(cols[2]);
                // Only an exact match with the suspended status code means suspended. Every other
                // code means not suspended.
                var isSuspended = cols[3] == LegacyConstants.StreamData_TickerSuspendedStatusCode;

                return new TickerStatusUpdate(id, isSuspended, date, cols);
            }
            catch
            {
                return null;
            }
        }
    }
}
