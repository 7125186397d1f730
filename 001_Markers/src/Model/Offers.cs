/*
 * Holds one side of a price list, ask or bid, for a stock market item at a given date, as a list
 * of Offer entries. The list is guarded by a private lock: Update swaps in a new list under that
 * lock, and BestOffers returns a copy made under the same lock. Readers therefore never enumerate
 * a list that an update is replacing.
 */
using System;
using System.Collections.Generic;

namespace Markers.Model
{
    public class Offers
    {
        public class Offer
        {
            public decimal Price { get; set; }
            public int Amount { get; set; }
            public int Offerers { get; set; }
            public int AvailableOffers { get; set; }

            public Offer(decimal price, int amount, int offerers, int availableOffers)
            {
                Offerers = offerers;
                AvailableOffers = availableOffers;
                Price = price;
                Amount = amount;
            }
        }

        public enum OfferType
        {
            Ask,
            Bid
        }

        public OfferType Type { get; protected set; }
        public DateTime Date { get; protected set; }

        /// <summary>
        /// Guards every read and swap of the offers field.
        /// </summary>
        object locker = new object();
        protected List<Offer> offers = new List<Offer>();
        public IEnumerable<Offer> BestOffers
        {
            get
            {
                lock (locker)
                {
                    // Returns a copy, so enumeration outside the lock does not overlap with
                    // Update.
                    return new List<Offer>(offers);
                }
            }
        }
        public IStockMarketItem StockMarketItem { get; protected set; }
        
        public Offers(OfferType type, IStockMarketItem smi, DateTime date, List<Offer> offers = null)
        {
            this.Type = type;
            this.StockMarketItem = smi;
            this.Date = date;
            if (offers != null)
            {
                // The caller's list is kept by reference and becomes the live list, so a later
                // Update empties it through Clear.
                this.offers = offers;
            }
        }
        internal void Update(List<Offer> offers)
        {
            lock (locker)
            {
                // Empties the list being replaced before the reference moves to the new one;
                // copies already returned by BestOffers are not affected.
                this.offers.Clear();
                this.offers = offers;
            }
        }
    }
}
