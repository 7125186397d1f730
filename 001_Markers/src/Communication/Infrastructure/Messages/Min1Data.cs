using System;

namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// Class that holds one trade of a ticker for a given interval.
    /// </summary>
    public class Min1Data:BaseResponse
    {
        /// <summary>
        /// Ticker identifier (related to par 1. line)
        /// </summary>
        public int TickerId { get; internal set; }
        /// <summary>
        /// Date of the trade (HH:mm)
        /// </summary>        
        public DateTime Date { get; internal set; }
        /// <summary>
        /// Opening price of the trade
        /// </summary>
        public decimal Open { get; internal set; }
        /// <summary>
        /// Highest price of the trade
        /// </summary>        
        public decimal High { get; internal set; }
        /// <summary>
        /// Lowest price of the trade
        /// </summary>        
        public decimal Low { get; internal set; }
        /// <summary>
        /// Closing price of the trade
        /// </summary>        
        public decimal Close { get; internal set; }
        /// <summary>
        /// Amount of trades within this 1 minute
        /// </summary>        
        public ulong Amount { get; internal set; }

        /// <summary>
        /// The date comes from the packet header, not from cols, so every record in one packet gets
        /// the same date.
        /// </summary>
        public static Min1Data Deserialize(string date, string[] cols)
        {
            // Needs exactly six fields: ticker id, open, high, low, close and amount. Anything
            // else, or a parse failure, gives null.
            if (cols.Length != 6) return null;
            try
            {
                DateTime dt = ParseDateTime(date);
                int id = int.Parse(cols[0]);
                decimal open = ParseDecimal(cols[1]);
                decimal high = ParseDecimal(cols[2]);
                decimal low = ParseDecimal(cols[3]);
                decimal close = ParseDecimal(cols[4]);
                // The amount is parsed as uint and widened to ulong, so values above uint.MaxValue
                // fail the parse and the record is dropped.
                uint dlt = ParseUInt32(cols[5]);
                return new Min1Data() { Date = dt, TickerId = id, Open = open, High = high, Low = low, Close = close, Amount = dlt };       
            }
            catch (Exception)
            {
                return null;
            }            
        }
    }
}
