using System;
using System.Collections.Generic;

namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// One order-book snapshot. Columns are a type header, date, item id, then four-column groups
    /// of price, volume, offerers and available.
    /// </summary>
    public class OffersRow:BaseResponse
    {
        public class Offer
        {
            //eladás esetén az eladó adja meg a minimális árat,
            //vétel esetén ha a vevő a kínálat első elemével szemben ajánlatot küld akkor az ő maximális árát kapja
            public decimal Price { get; set; }
            //ebből van eladó vagy vevő
            public int Amount { get; set; }
            //ajánlatokból, ebben árban ennyi különböző ajánlat van
            public int Offerers { get; set; }// ajánlatból mennyi szabad
            public int AvailableOffers { get; set; }
            public Offer(decimal price, int amount, int offerers, int availableOffers)
            {
                Offerers = offerers;
                AvailableOffers = availableOffers;
                Price = price;
                Amount = amount;
            }
        }

        public DateTime Date { get; internal set; }
        public int ItemId { get; protected set; }
        public List<Offer> Offers { get; protected set; }

        public OffersRow()
        {
            Offers = new List<Offer>();
        }

        /// <summary>
        /// RawData is set before validation, but an invalid row returns null, so the object is
        /// discarded.
        /// </summary>
        public static OffersRow Deserialize(string[] cols)
        {
            int colsCount = cols.Length;
            OffersRow o = new OffersRow();
            o.RawData = cols;

            // the count should be adjusted: if the number of cols are inconvenient to the count of offers, the row is invalid
            if (colsCount < 7 || (colsCount - 3) % 4 != 0) return null;//skip it
            try
            {
                o.Date = ParseDateTime(cols[1]);
                o.ItemId = int.Parse(cols[2]);

                // For 11 columns, i takes the values 3 and 7, which gives two offers. The length
                // check above guarantees that i+3 stays inside the array.
                for (int i = 3; i < colsCount; i+=4)
                {
                    decimal price = ParseDecimal(cols[i]);
                    int volume = int.Parse(cols[i + 1]);
                    // The third and fourth values of each group go to offerers and available
                    // offers in constructor order.
                    int dlt = int.Parse(cols[i + 2]);
                    int cnt = int.Parse(cols[i + 3]);                    
                    o.Offers.Add(new Offer(price, volume, dlt, cnt));
                }
                return o;
            }
            catch
            {
                return null;
            }
        }
    }
}
