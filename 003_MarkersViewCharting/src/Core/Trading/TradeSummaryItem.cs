/*
 * Holds one trade's figures as a bindable row and raises PropertyChanged only when a value
 * actually changes. Several setters derive other values when they run. ExitPrice derives Margin
 * from Trend and EntryPrice, and Margin in turn derives MarginPercent and Total from EntryPrice
 * and Volume. OpenDate derives OpenTime, CloseDate derives CloseDateString, and CloseId derives
 * Length from OpenId. Derived values are computed only at set time, so Trend, EntryPrice, Volume
 * and OpenId must already hold their values before ExitPrice and CloseId are set. Changing any of
 * those inputs later leaves the derived values as they were.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Markers.Base;
using Markers.Base.Enums;

namespace Markers.View.Charting.Core.Trading
{
    /// <summary>
    /// Each setter skips both the assignment and the notification when the new value equals the
    /// stored one, so writing the same value again is silent.
    /// </summary>
    public class TradeSummaryItem : INotifyPropertyChanged
    {
        #region Public Properties

        private int id;
        public int Id
        {
            get { return id; }
            set
            {
                if (id != value)
                {
                    id = value;
                    OnPropertyChanged("Id");
                }
            }
        }

        private MarkerType trend;
        public MarkerType Trend
        {
            get { return trend; }
            set
            {
                if (trend != value)
                {
                    trend = value;
                    OnPropertyChanged("Trend");
                }
            }
        }

        private decimal entryPrice;
        public decimal EntryPrice
        {
            get { return entryPrice; }
            set
            {
                if (entryPrice != value)
                {
                    entryPrice = value;
                    OnPropertyChanged("EntryPrice");
                }
            }
        }

        private decimal exitPrice;
        public decimal ExitPrice
        {
            get { return exitPrice; }
            set
            {
                if (exitPrice != value)
                {
                    exitPrice = value;
                    OnPropertyChanged("ExitPrice");

                    // Margin is a price gain per unit that is positive when the trade went the
                    // trader's way. For example, Long with entry 100 and exit 105 gives 5, and
                    // Short with entry 100 and exit 95 also gives 5. For any other Trend value,
                    // Margin is left unchanged.
                    if (Trend == MarkerType.Long)
                        Margin = value - EntryPrice;
                    else if (Trend == MarkerType.Short)
                        Margin = EntryPrice - value;
                }
            }
        }

        private decimal margin;
        public decimal Margin
        {
            get { return margin; }
            set
            {
                if (margin != value)
                {
                    margin = value;
                    OnPropertyChanged("Margin");

                    // MarginPercent is a fraction, not a percentage. For example, margin 5 on
                    // entry 100 gives 0.05, and with Volume 10, Total becomes 50. An EntryPrice of
                    // zero makes the decimal division throw DivideByZeroException.
                    MarginPercent = (double)(value / EntryPrice);
                    Total = value * Volume;
                }
            }
        }

        private double marginPercent;
        public double MarginPercent
        {
            get { return marginPercent; }
            set
            {
                if (marginPercent != value)
                {
                    marginPercent = value;
                    OnPropertyChanged("MarginPercent");
                }
            }
        }

        /// <summary>
        /// Changing Volume does not recompute Total. Total follows the new Volume only when Margin
        /// next changes to a different value.
        /// </summary>
        private int volume;
        public int Volume
        {
            get { return volume; }
            set
            {
                if (volume != value)
                {
                    volume = value;
                    OnPropertyChanged("Volume");
                }
            }
        }
        private decimal total;
        public decimal Total
        {
            get { return total; }
            set
            {
                if (total != value)
                {
                    total = value;
                    OnPropertyChanged("Total");
                }
            }
        }

        /// <summary>
        /// Nothing in this class computes the running total. It is stored and announced exactly as
        /// assigned.
        /// </summary>
        private decimal cumulativeTotal;
        public decimal CumulativeTotal
        {
            get { return cumulativeTotal; }
            set
            {
                if (cumulativeTotal != value)
                {
                    cumulativeTotal = value;
                    OnPropertyChanged("CumulativeTotal");
                }
            }
        }

        /// <summary>
        /// Normally set through CloseId as the difference between closing and opening ids, although
        /// it can also be assigned directly.
        /// </summary>
        private int length;
        public int Length
        {
            get { return length; }
            set
            {
                if (length != value)
                {
                    length = value;
                    OnPropertyChanged("Length");
                }
            }
        }

        private DateTime openDate;
        public DateTime OpenDate
        {
            get { return openDate; }
            set
            {
                if (openDate != value)
                {
                    openDate = value;
                    OnPropertyChanged("OpenDate");

                    // Builds a DateTime from ticks, so the date part is the minimum date and
                    // seconds are dropped. For example, an open at 14:37:52 yields an OpenTime of
                    // 14:37 on that base date. The result is useful only for its time of day.
                    OpenTime = new DateTime(new TimeSpan(value.Hour, value.Minute, 0).Ticks);
                }
            }
        }
        private DateTime openTime;
        public DateTime OpenTime
        {
            get { return openTime; }
            set
            {
                if (openTime != value)
                {
                    openTime = value;
                    OnPropertyChanged("OpenTime");
                }
            }
        }

        private DateTime closeDate;
        public DateTime CloseDate
        {
            get { return closeDate; }
            set
            {
                if (closeDate != value)
                {
                    closeDate = value;
                    // No notification is raised for CloseDate itself. Listeners see the change
                    // only through CloseDateString, whose format depends on the interval given at
                    // construction.
                    CloseDateString = GetFormatDate(value);
                }
            }
        }

        private string closeDateString;
        public string CloseDateString
        {
            get { return closeDateString; }
            set
            {
                if (closeDateString != value)
                {
                    closeDateString = value;
                    OnPropertyChanged("CloseDateString");
                }
            }
        }

        /// <summary>
        /// Null means no stop level was set. It takes part in both EqualsOpenPos and
        /// EqualsClosePos.
        /// </summary>
        private decimal? stopLevel;
        public decimal? StopLevel
        {
            get { return stopLevel; }
            set
            {
                if (stopLevel != value)
                {
                    stopLevel = value;
                    OnPropertyChanged("StopLevel");
                }
            }
        }

        /// <summary>
        /// Plain auto-property with no notification. It must be set before CloseId, because CloseId
        /// reads it once when computing Length.
        /// </summary>
        public int OpenId { get; set; }
        /// <summary>
        /// Starts at -1 and so differs from every real id. This lets the first assignment of any
        /// other value run the Length computation.
        /// </summary>
        private int closeId = -1;
        public int CloseId
        {
            get { return closeId; }
            set
            {
                if (closeId != value)
                {
                    closeId = value;
                    // For example, OpenId 40 and CloseId 52 give a Length of 12. The notification
                    // comes from Length's own setter, not from CloseId.
                    Length = value - OpenId;
                }
            }
        }

        private decimal? drawdown;
        public decimal? Drawdown
        {
            get { return drawdown; }
            set
            {
                if (drawdown != value)
                {
                    drawdown = value;
                    OnPropertyChanged("Drawdown");
                }
            }
        }
        private decimal? drawdownPercent;
        public decimal? DrawdownPercent
        {
            get { return drawdownPercent; }
            set
            {
                if (drawdownPercent != value)
                {
                    drawdownPercent = value;
                    OnPropertyChanged("DrawdownPercent");
                }
            }
        }

        private decimal commission;
        public decimal Commission
        {
            get { return commission; }
            set
            {
                if (commission != value)
                {
                    commission = value;
                    OnPropertyChanged("Commission");
                }
            }
        }

        private decimal? stopSpace;
        public decimal? StopSpace
        {
            get { return stopSpace; }
            set
            {
                if (stopSpace != value)
                {
                    stopSpace = value;
                    OnPropertyChanged("StopSpace");
                }
            }
        }

        private decimal? adx14;
        public decimal? ADX14
        {
            get { return adx14; }
            set
            {
                if (adx14 != value)
                {
                    adx14 = value;
                    OnPropertyChanged("ADX14");
                }
            }
        }
        private decimal? atr14;
        public decimal? ATR14
        {
            get { return atr14; }
            set
            {
                if (atr14 != value)
                {
                    atr14 = value;
                    OnPropertyChanged("ATR14");
                }
            }
        }
        private decimal? rsi14;
        public decimal? RSI14
        {
            get { return rsi14; }
            set
            {
                if (rsi14 != value)
                {
                    rsi14 = value;
                    OnPropertyChanged("RSI14");
                }
            }
        }

        private decimal? adx5;
        public decimal? ADX5
        {
            get { return adx5; }
            set
            {
                if (adx5 != value)
                {
                    adx5 = value;
                    OnPropertyChanged("ADX5");
                }
            }
        }
        private decimal? atr5;
        public decimal? ATR5
        {
            get { return atr5; }
            set
            {
                if (atr5 != value)
                {
                    atr5 = value;
                    OnPropertyChanged("ATR5");
                }
            }
        }
        private decimal? rsi5;
        public decimal? RSI5
        {
            get { return rsi5; }
            set
            {
                if (rsi5 != value)
                {
                    rsi5 = value;
                    OnPropertyChanged("RSI5");
                }
            }
        }

        public bool IsStopped { get; set; }
        public Guid Guid { get; set; }

        #endregion

        #region Private Fields

        /// <summary>
        /// Fixed at construction and read only by GetFormatDate. Copy passes it on so that a clone
        /// formats close dates the same way.
        /// </summary>
        private readonly Interval hostCurrentInterval;

        #endregion

        #region Constructor

        /// <summary>
        /// Each instance, including each one made by Copy, gets its own new Guid. The two equality
        /// helpers ignore it.
        /// </summary>
        public TradeSummaryItem(Interval interval)
        {
            hostCurrentInterval = interval;
            Guid = Guid.NewGuid();
        }

        private string GetFormatDate(DateTime date)
        {
            // Relies on the Interval order, where every value at or above Daily is a daily or
            // longer bar. These show only the short date in hu-HU form.
            if (hostCurrentInterval >= Interval.Daily)
                return date.ToString("d", new CultureInfo("hu-HU"));

            // Intraday intervals keep the time down to the minute, because several trades can
            // close on the same day.
            return date.ToString("yyyy.MM.dd HH:mm");
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Matches two trades by their opening side: open date, entry price and stop level. A null
        /// argument gives false, and two null stop levels count as equal.
        /// </summary>
        public bool EqualsOpenPos(TradeSummaryItem tsi)
        {
            if (tsi != null && tsi.OpenDate == OpenDate &&
                tsi.EntryPrice == EntryPrice && tsi.StopLevel == StopLevel)
                return true;

            return false;
        }
        /// <summary>
        /// The closing-side counterpart of EqualsOpenPos. It compares close date, exit price and
        /// stop level, with the same handling of null.
        /// </summary>
        public bool EqualsClosePos(TradeSummaryItem tsi)
        {
            if (tsi != null && tsi.CloseDate == CloseDate &&
                tsi.ExitPrice == ExitPrice && tsi.StopLevel == StopLevel)
                return true;

            return false;
        }

        /// <summary>
        /// The initializer runs its setters in the order written, so EntryPrice is set before
        /// ExitPrice and Margin can use it. Trend, Id, OpenId, CloseId, commission, drawdown and
        /// indicator values are not copied. As a result, ExitPrice derives a Margin only if the new
        /// item's default Trend is Long or Short. A null source throws NullReferenceException when
        /// its interval is read.
        /// </summary>
        public static TradeSummaryItem Copy(TradeSummaryItem source)
        {
            return new TradeSummaryItem(source.hostCurrentInterval)
            { OpenDate = source.OpenDate, EntryPrice = source.EntryPrice, Volume = source.Volume, StopLevel = source.StopLevel, CloseDate = source.CloseDate, ExitPrice = source.ExitPrice };
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when there are no subscribers. Derived setters call it once for each
        /// changed property, so a single ExitPrice change can raise up to four events.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
}
