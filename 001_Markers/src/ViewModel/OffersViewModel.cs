/*
 * Mirrors the order book of one market item into two observable collections, Bids and Asks. It
 * also keeps a Title that shows either the last trade or an indicative price. UpdateMarketItem
 * moves four event subscriptions to the new item and seeds both sides from its best offers, and
 * each later bids or asks change set replaces that side wholesale. Every offer, trade or
 * indicative-price event ends in UpdateTitle, which also decides IsVisibleIndicativePrice. Display
 * settings start from DefaultSettings and are saved and restored through the adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Markers.Base;
using Markers.Compatibility.Charting;
using Markers.Model;
using static Markers.Model.Offers;
using Markers.View.Charting.Extensions;
using Markers.Extensions;
using Markers.View.Charting.UserControls;
using Markers.View.Charting.Resources;
using Offer = Markers.Model.Offers.Offer;

namespace Markers.ViewModel
{
    /// <summary>
    /// Class used to manage and model Offers data for a given <see cref="Markers.Model.IStockMarketItem"/>
    /// </summary>
    public class OffersViewModel : PerItemViewModel
    {
        protected const string TITLEMASK = " {0}@{1}";
        protected const string INDICATIVE_TITLEMASK = "[{0}]";

        protected QuickObservableCollection<Compatibility.Charting.Offer> bids = new QuickObservableCollection<Compatibility.Charting.Offer>();
        protected QuickObservableCollection<Compatibility.Charting.Offer> asks = new QuickObservableCollection<Compatibility.Charting.Offer>();
        protected string title;

        private SolidColorBrush bidsBackgroundColor;
        private SolidColorBrush asksBackgroundColor;
        private FontFamily fontFamily;
        private Int32 fontSize;
 
        private Boolean isVisibleIndicativePrice;

        /// <summary>
        /// Grid, colour and font settings start from application defaults, and RestoreFromAdapter
        /// may overwrite them later.
        /// </summary>
        public OffersViewModel()
        {
            IsVisibleGridLine = DefaultSettings.Instance.OffersIsVisibleGrid;
            BidsBackgroundColor = DefaultSettings.Instance.OffersBidsBackgroundColor;
            AsksBackgroundColor = DefaultSettings.Instance.OffersAsksBackgroundColor;
            FontFamily = DefaultSettings.Instance.SummaryFontFamily;
            FontSize = DefaultSettings.Instance.SummaryFontSize;
        }

        public QuickObservableCollection<Compatibility.Charting.Offer> Bids
        {
            get { return bids; }
            set
            {
                if (bids != value)
                {
                    bids = value;
                    OnPropertyChanged("Bids");
                }
            }
        }

        public QuickObservableCollection<Compatibility.Charting.Offer> Asks
        {
            get { return asks; }
            set
            {
                if (asks != value)
                {
                    asks = value;
                    OnPropertyChanged("Asks");
                }
            }
        }

        public IBroadcastingViewModel Broadcaster { get; internal set; }

        protected override void UpdateMarketItem(IStockMarketItem newValue)
        {
            // All four handlers come off the old item first, so its updates stop reaching these
            // collections and the title.
            if (marketItem != null)
            {
                marketItem.AsksUpdated -= AsksUpdated;
                marketItem.BidsUpdated -= BidsUpdated;
                marketItem.TradesUpdated -= TradesUpdated;
                marketItem.IndicativePriceUpdated -= IndicativePriceUpdated;
            }

            marketItem = newValue;
            if (marketItem != null)
            {
                marketItem.AsksUpdated += AsksUpdated;
                marketItem.BidsUpdated += BidsUpdated;
                marketItem.TradesUpdated += TradesUpdated;
                marketItem.IndicativePriceUpdated += IndicativePriceUpdated;
                // Seeding from BestOffers fills both sides at once, without waiting for the first
                // change set, and each call also rebuilds the title.
                UpdateOffers(OfferType.Bid, marketItem.Bids.BestOffers);
                UpdateOffers(OfferType.Ask, marketItem.Asks.BestOffers);
            }
        }

        private void IndicativePriceUpdated(object sender, EventArgs e)
        {
            UpdateTitle();
        }

        private void TradesUpdated(object sender, DataUpdatedEventArgs<Trade> e)
        {
            UpdateTitle();
        }

        private void BidsUpdated(object sender, DataUpdatedEventArgs<Offer> e)
        {
            UpdateOffers(OfferType.Bid, e.ChangeSet);
        }

        private void AsksUpdated(object sender, DataUpdatedEventArgs<Offer> e)
        {
            UpdateOffers(OfferType.Ask, e.ChangeSet);
        }

        /// <summary>
        /// Converts every offer first, then clears and refills the chosen side. Each change set is
        /// therefore treated as the complete new list for that side and is not merged with the old
        /// rows. A type other than Bid or Ask changes no collection but still rebuilds the title.
        /// </summary>
        protected void UpdateOffers(OfferType type, IEnumerable<Offer> offers)
        {
            var tmp = new List<Compatibility.Charting.Offer>();
            foreach (var item in offers)
            {
                tmp.Add(item.ToViewModelItem());
            }
            switch (type)
            {
                case OfferType.Ask:
                    Asks.Clear();
                    Asks.AddRange(tmp);
                    break;
                case OfferType.Bid:
                    Bids.Clear();
                    Bids.AddRange(tmp);
                    break;
            }
            UpdateTitle();
        }

        private void UpdateTitle()
        {
            var lastTrade = marketItem.Trades.LastOrDefault();
            // Starts from the current visibility, but the flag is cleared when no indicative row
            // exists.
            var needVisibleIndicativePrice = IsVisibleIndicativePrice && marketItem.IndicativePriceRow != null;
            // Later checks override earlier ones. A nonzero indicative price turns the flag on,
            // the newest one-minute bar's date then decides it, and the last trade's date has the
            // final say. For example, an indicative row at 10:00 and a last bar at 09:59 give
            // true, but a last trade at 10:01 then gives false.
            if (marketItem.IndicativePriceRow != null)
            {
                if (marketItem.IndicativePriceRow.IndicativePrice != decimal.Zero)
                {
                    needVisibleIndicativePrice = true;
                }
                var lastData = marketItem.Stocks.GetDataCollection(Interval.Intra1).LastOrDefault();
                if (lastData != null)
                {
                    needVisibleIndicativePrice = lastData.Date <= marketItem.IndicativePriceRow.Date;
                }
                if (lastTrade != null)
                {
                    needVisibleIndicativePrice = lastTrade.Date <= marketItem.IndicativePriceRow.Date;
                }
            }
            IsVisibleIndicativePrice = needVisibleIndicativePrice;

            // With the indicative price hidden, the title shows the last trade, or the
            // unknown-value text when there is no trade. When the price is shown, a zero
            // indicative price also yields the unknown-value text.
            if (!IsVisibleIndicativePrice)
            {
                Title = lastTrade == null ? UILabelFormats.UnknownValueToString : string.Format(TITLEMASK, lastTrade.Amount, lastTrade.Price);
            }
            else
            {
                Title = marketItem.IndicativePriceRow.IndicativePrice == decimal.Zero ? UILabelFormats.UnknownValueToString : string.Format(INDICATIVE_TITLEMASK, marketItem.IndicativePriceRow.IndicativePrice);
            }
        }

        /// <summary>
        /// Get or set the title of offers UI. It contains attributes 'amount' and 'price'
        /// of the last trade, or the attribute 'indicative price' when that is visible
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                if (title != value)
                {
                    title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        public SolidColorBrush BidsBackgroundColor
        {
            get
            {
                return bidsBackgroundColor;
            }
            set
            {
                if (bidsBackgroundColor != value)
                {
                    bidsBackgroundColor = value;
                    OnPropertyChanged("BidsBackgroundColor");
                }
            }
        }

        public SolidColorBrush AsksBackgroundColor
        {
            get
            {
                return asksBackgroundColor;
            }
            set
            {
                if (asksBackgroundColor != value)
                {
                    asksBackgroundColor = value;
                    OnPropertyChanged("AsksBackgroundColor");
                }
            }
        }

        public FontFamily FontFamily
        {
            get
            {
                return fontFamily;
            }
            set
            {
                if (fontFamily != value)
                {
                    fontFamily = value;
                    OnPropertyChanged("FontFamily");
                }
            }
        }

        public Int32 FontSize
        {
            get
            {
                return fontSize;
            }
            set
            {
                if (fontSize != value)
                {
                    fontSize = value;
                    OnPropertyChanged("FontSize");
                }
            }
        }

        public Boolean IsVisibleIndicativePrice
        {
            get
            {
                return isVisibleIndicativePrice;
            }
            set
            {
                if (isVisibleIndicativePrice != value)
                {
                    isVisibleIndicativePrice = value;
                    OnPropertyChanged("IsVisibleIndicativePrice");
                }
            }
        }

        public Boolean IsVisibleGridLine { get; set; }


        /// <summary>
        /// Brush colours are stored through ToSerializableString and the font family as its string
        /// form; RestoreFromAdapter parses them back.
        /// </summary>
        public override void UpdateAdapter()
        {
            Adapter.MarketItem = MarketItem;
            Adapter.PersistencyId = PersistencyId.ToString();
            Adapter.IsVisibleGridLine = IsVisibleGridLine;
            Adapter.BidsBackgroundColorString = BidsBackgroundColor.Color.ToSerializableString();
            Adapter.AsksBackgroundColorString = AsksBackgroundColor.Color.ToSerializableString();
            Adapter.FontFamily = fontFamily.ToString();
            Adapter.FontSize = FontSize;
        }

        public override void RestoreFromAdapter()
        {
            PersistencyId = new Guid(Adapter.PersistencyId);

            MarketItem = Adapter.MarketItem;
            IsVisibleGridLine = Adapter.IsVisibleGridLine;
            // Both colours are restored only when the bids colour was saved; otherwise the
            // constructor's defaults stay.
            if (Adapter.BidsBackgroundColorString != null)
            {
                BidsBackgroundColor = new SolidColorBrush(Adapter.BidsBackgroundColorString.ToColor());
                AsksBackgroundColor = new SolidColorBrush(Adapter.AsksBackgroundColorString.ToColor());
            }

            if (Adapter.FontFamily != null)
            {
                FontFamily = new FontFamily(Adapter.FontFamily);
            }

            // A saved font size of 0 is treated as not saved, so the default size stays.
            if (Adapter.FontSize != 0)
            {
                FontSize = Adapter.FontSize;
            }

            // A fresh adapter replaces the one just read.
            Adapter = new PersistencyAdapter();
            
        }
    }
}
