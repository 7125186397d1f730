/*
 * Contract for one tradable instrument: its identity and descriptive data, trade history, bid and
 * ask books, stock figures, indicative price and permissions. IndicativePriceRow is the only
 * member callers can set. Separate events report changes to trades, to each offer side and to the
 * indicative price. UpdateOffers receives a new offer list for the side named by OfferType.
 */
using System;
using System.Collections.Generic;
using Markers.Base;
using Markers.Communication.Infrastructure.Messages;

namespace Markers.Model
{
    public interface IStockMarketItem
    {
        int Id { get; }
        IEnumerable<Trade> Trades { get; }
        Offers Bids { get; }
        Offers Asks { get; }

        Trade LastTrade { get; }
        MarketItemStocks Stocks { get; }

        InstrumentType Type { get; }
        string TickerName { get; }
        string FullName { get; }
        string Currency { get; }
        int Decimals { get; }
        Nullable<System.DateTime> ExpirationDate { get; }

        IndicativePriceRow IndicativePriceRow { get; set; }


        PermissionSet Permissions { get; }


        event EventHandler<DataUpdatedEventArgs<Trade>> TradesUpdated;
        event EventHandler<DataUpdatedEventArgs<Offers.Offer>> BidsUpdated;
        event EventHandler<DataUpdatedEventArgs<Offers.Offer>> AsksUpdated;
        event EventHandler<EventArgs> IndicativePriceUpdated;


        void UpdateOffers(Offers.OfferType type, List<Offers.Offer> offers);
        void ResetTrades();
    }
}
