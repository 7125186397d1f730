using System.Collections.Generic;
using System.Linq;
using Markers.Base;
using Markers.Communication.Infrastructure.Messages;
using static Markers.Model.Offers;

namespace Markers.Model
{
    /// <summary>
    /// Applies one kind of stream line (split on the delimiter, header first) to the store.
    /// Process returns false for a line it cannot read.
    /// </summary>
    public abstract class ProcessingStrategy
    {
        public abstract bool Process(string[] parts);
    }

    /// <summary>
    /// Suspension lines: sets the trading status of the instrument; ChangeSet holds the items touched.
    /// </summary>
    public class TickerStatusProcessingStrategy : ProcessingStrategy
    {
        public TickerStatusProcessingStrategy()
        {
            ChangeSet = new List<IStockMarketItem>();
        }

        public List<IStockMarketItem> ChangeSet { get; private set; }

        public override bool Process(string[] parts)
        {
            TickerStatusUpdate row = TickerStatusUpdate.Deserialize(parts);
            if (row == null)
                return false;

            Process(row);
            return true;
        }

        public void Process(TickerStatusUpdate row)
        {
            IStockMarketItem item = DataStore.Instance.TryGetStockMarketItem(row.Id);
            if (item == null)
                return;

            if (item is Instrument)
                (item as Instrument).IsSuspended = row.IsSuspended;

            if (!ChangeSet.Contains(item))
                ChangeSet.Add(item);
        }
    }

    /// <summary>
    /// Trade lines: PendingTrades holds the trades of known items, in the order read, each with its trend.
    /// </summary>
    public class TradeProcessingStrategy : ProcessingStrategy
    {
        public TradeProcessingStrategy()
        {
            PendingTrades = new List<Trade>();
        }

        public List<Trade> PendingTrades { get; private set; }

        public override bool Process(string[] parts)
        {
            TradeRow row = TradeRow.Deserialize(parts);
            if (row == null)
                return false;

            Process(row);
            return true;
        }

        public void Process(TradeRow row)
        {
            IStockMarketItem item = DataStore.Instance.TryGetStockMarketItem(row.ItemId);
            if (item == null)
                return;

            // the ticker's previous trade: an earlier one of these lines, else the last one the item holds
            Trade previous = PendingTrades.LastOrDefault(t => t.StockMarketItem == item) ?? item.LastTrade;
            PendingTrades.Add(new Trade(item, row.Date, row.Price, row.Amount)
            {
                Trend = previous == null || previous.Price == row.Price ? Trend.Stagnating : (row.Price > previous.Price ? Trend.Increasing : Trend.Decreasing)
            });
        }
    }

    /// <summary>
    /// Order book lines of one side: replace that side of the item's book.
    /// </summary>
    public abstract class OffersProcessingStrategy : ProcessingStrategy
    {
        private readonly OfferType type;
        private readonly List<IStockMarketItem> pendingSummarySources = new List<IStockMarketItem>();

        protected OffersProcessingStrategy(OfferType type)
        {
            this.type = type;
        }

        public bool HasPendingChanges
        {
            get { return pendingSummarySources.Count > 0; }
        }

        /// <summary>
        /// The items whose book changed, each once.
        /// </summary>
        public IEnumerable<IStockMarketItem> PendingSummarySources
        {
            get { return pendingSummarySources; }
        }

        public override bool Process(string[] parts)
        {
            OffersRow row = OffersRow.Deserialize(parts);
            if (row == null)
                return false;

            IStockMarketItem item = DataStore.Instance.TryGetStockMarketItem(row.ItemId);
            if (item != null)
            {
                item.UpdateOffers(type, row.Offers.Select(o => new Offer(o.Price, o.Amount, o.Offerers, o.AvailableOffers)).ToList());
                if (!pendingSummarySources.Contains(item))
                    pendingSummarySources.Add(item);
            }
            return true;
        }
    }

    public class AskProcessingStrategy : OffersProcessingStrategy
    {
        public AskProcessingStrategy() : base(OfferType.Ask)
        {
        }
    }

    public class BidProcessingStrategy : OffersProcessingStrategy
    {
        public BidProcessingStrategy() : base(OfferType.Bid)
        {
        }
    }

    /// <summary>
    /// Indicative price lines: set the item's indicative price.
    /// </summary>
    public class IndicativePriceProcessingStrategy : ProcessingStrategy
    {
        public override bool Process(string[] parts)
        {
            IndicativePriceRow row = IndicativePriceRow.Deserialize(parts);
            if (row == null)
                return false;

            Process(row);
            return true;
        }

        public void Process(IndicativePriceRow row)
        {
            IStockMarketItem item = DataStore.Instance.TryGetStockMarketItem(row.ItemId);
            if (item != null)
                item.IndicativePriceRow = row;
        }
    }

    /// <summary>
    /// The server's close line; DataStore tells the user the reason.
    /// </summary>
    public class CloseSignProcessingStrategy : ProcessingStrategy
    {
        public override bool Process(string[] parts)
        {
            return parts.Length >= 2;
        }
    }

    /// <summary>
    /// The server's heartbeat line, which only keeps the stream alive.
    /// </summary>
    public class HeartBeatSignProcessingStrategy : ProcessingStrategy
    {
        public override bool Process(string[] parts)
        {
            return true;
        }
    }
}
