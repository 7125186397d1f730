/*
 * Holds one indicative price for an item at a point in time, built from a four-column row whose
 * column 0 is not read. Deserialize returns null for any other column count or for a column that
 * fails to parse, and the callers shown skip such rows instead of catching.
 */
using System;

namespace Markers.Communication.Infrastructure.Messages
{
    public class IndicativePriceRow:BaseResponse
    {        
        public decimal IndicativePrice { get; protected set; }        
        public DateTime Date { get; protected set; }        
        public int ItemId { get; protected set; }        
        public static IndicativePriceRow Deserialize(string[] cols)
        {            
            if (cols.Length != 4) return null;
            try
            {
                DateTime date = ParseDateTime(cols[1]);
                int itemId = int.Parse(cols[2]);
                decimal iv = ParseDecimal(cols[3]);                
                return new IndicativePriceRow() { RawData = cols, Date = date, ItemId = itemId, IndicativePrice = iv };
            }
            catch
            {
                return null;
            }
        }        
    }
}
