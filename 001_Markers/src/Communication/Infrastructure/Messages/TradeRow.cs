using System;

namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// One trade. Columns are a type header, date, item id, price and volume.
    /// </summary>
    public class TradeRow : BaseResponse
    {
        /// <summary>
        /// Price of the trade
        /// </summary>        
        public decimal Price { get; internal set; }
        /// <summary>
        /// Amount of the items traded.
        /// </summary>        
        public ulong Amount { get; internal set; }
        /// <summary>
        /// Time of the trade (HH:mm)
        /// </summary>       
        public DateTime Date { get; internal set; }
        /// <summary>
        /// Internal identifier of the ticker or evenet (DDS...)
        /// </summary>
        public int ItemId { get; protected set; }

        public static TradeRow Deserialize(string[] cols)
        {
            // Needs exactly five columns. Any other count, or a parse failure, returns null
            // instead of throwing.
            if (cols.Length != 5) return null;
            try
            {
                DateTime date = ParseDateTime(cols[1]);
                int itemId = int.Parse(cols[2]);
                decimal price = ParseDecimal(cols[3]);
                uint volume = ParseUInt32(cols[4]);
                return new TradeRow() { RawData = cols, Amount = volume, Date = date, ItemId = itemId, Price = price };
            }
            catch
            {
                return null;
            }
        }
    }
}
