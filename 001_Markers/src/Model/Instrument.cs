/*
 * A tradable instrument is held here as a market item, fed the same way as an index: trades
 * through AddTrades, order book sides through UpdateOffers, and the indicative price through its
 * setter. Each of these updates the state before raising its event. IsSuspended is set by
 * TickerStatusProcessingStrategy and read by MarketItemStocks, which reports it to callers as the
 * suspended flag of each bar request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Markers.Communication.Infrastructure.Messages;
using static Markers.Model.Offers;

namespace Markers.Model
{
    /// <summary>
    /// A tradable instrument of the ticker list (share, currency, future, ...): its trades, order
    /// book, bars, indicative price, trading status and data permissions.
    /// </summary>
    public class Instrument : Ticker, IStockMarketItem
    {
        /// <summary>
        /// The order of addition is kept; LastTrade, and so the next trade's trend, depends on it.
        /// </summary>
        private readonly List<Trade> trades = new List<Trade>();
        private IndicativePriceRow indicativePriceRow;

        public Instrument()
        {
            Bids = new Offers(OfferType.Bid, this, DateTime.Now);
            Asks = new Offers(OfferType.Ask, this, DateTime.Now);
            Stocks = new MarketItemStocks(this);
            // IsPermission starts true; interval flags stay unset, and HasPermission gives null,
            // until they are added.
            Permissions = new PermissionSet();
        }

        public string Currency { get; set; }

        public int Decimals { get; set; }

        public DateTime? ExpirationDate { get; set; }

        public PermissionSet Permissions { get; set; }

        /// <summary>
        /// Whether trading is suspended, as the last status line told.
        /// </summary>
        public bool IsSuspended { get; set; }

        public IEnumerable<Trade> Trades
        {
            // The underlying list is exposed as IEnumerable, so it reflects later AddTrades and
            // ResetTrades calls.
            get { return trades; }
        }

        public Trade LastTrade
        {
            // Null when empty, which makes TradeProcessingStrategy mark the next trade Stagnating.
            get { return trades.LastOrDefault(); }
        }

        public Offers Bids { get; private set; }

        public Offers Asks { get; private set; }

        public MarketItemStocks Stocks { get; private set; }

        public IndicativePriceRow IndicativePriceRow
        {
            get { return indicativePriceRow; }
            set
            {
                indicativePriceRow = value;
                if (IndicativePriceUpdated != null)
                    IndicativePriceUpdated(this, EventArgs.Empty);
            }
        }

        public event EventHandler<DataUpdatedEventArgs<Trade>> TradesUpdated;
        public event EventHandler<DataUpdatedEventArgs<Offer>> BidsUpdated;
        public event EventHandler<DataUpdatedEventArgs<Offer>> AsksUpdated;
        public event EventHandler<EventArgs> IndicativePriceUpdated;

        public void AddTrades(List<Trade> newTrades)
        {
            trades.AddRange(newTrades);
            // The event carries just newTrades, the batch added here.
            if (TradesUpdated != null)
                TradesUpdated(this, new DataUpdatedEventArgs<Trade>(newTrades));
        }

        public void ResetTrades()
        {
            // Clears silently, raising no TradesUpdated.
            trades.Clear();
        }

        public void UpdateOffers(OfferType type, List<Offer> offers)
        {
            // Ask and any other value fall through to the ask side.
            if (type == OfferType.Bid)
            {
                Bids.Update(offers);
                if (BidsUpdated != null)
                    BidsUpdated(this, new DataUpdatedEventArgs<Offer>(offers));
            }
            else
            {
                Asks.Update(offers);
                if (AsksUpdated != null)
                    AsksUpdated(this, new DataUpdatedEventArgs<Offer>(offers));
            }
        }
    }
}
