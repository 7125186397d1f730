/*
 * Holds a set of trading summary statistics (profit and loss totals, trade counts, extremes,
 * averages, drawdown and ratios) as bindable properties. Each setter stores the value and raises
 * PropertyChanged with that property's name, but only when the value differs, so bound views
 * refresh only on real changes. The class computes none of these figures. The code that fills it
 * assigns each one, and no property reads another, so the order of assignment does not matter
 * here.
 */
using System.ComponentModel;
using Markers.View.Charting.Core.Trading.StrategyIndicators;

namespace Markers.View.Charting.Core.Trading
{
    /// <summary>
    /// Works purely as a change-notifying container; there is no constructor, so every figure
    /// starts at zero until assigned.
    /// </summary>
    public class AggregatedResult : INotifyPropertyChanged
    {
        private decimal netProfit;
        public decimal NetProfit
        {
            get { return netProfit; }
            set
            {
                // Decimal equality ignores scale, so setting 1.00m over a stored 1.0m counts as no
                // change. The field keeps 1.0m and no notification is raised, which a view
                // formatting the raw value would show as "1.0".
                if (netProfit != value)
                {
                    netProfit = value;
                    // The string must match the property name exactly; bindings match on it, and a
                    // mismatch leaves the view showing the old value without any error.
                    OnPropertyChanged("NetProfit");
                }
            }
        }

        private decimal grossProfit;
        public decimal GrossProfit
        {
            get { return grossProfit; }
            set
            {
                if (grossProfit != value)
                {
                    grossProfit = value;
                    OnPropertyChanged("GrossProfit");
                }
            }
        }

        private int tradeCount;
        /// <summary>
        /// Set independently of ProfitableTradeCount and LossTradeCount; nothing here checks that
        /// the counts add up.
        /// </summary>
        public int TradeCount
        {
            get { return tradeCount; }
            set
            {
                if (tradeCount != value)
                {
                    tradeCount = value;
                    OnPropertyChanged("TradeCount");
                }
            }
        }

        private int profitableTradeCount;
        public int ProfitableTradeCount
        {
            get { return profitableTradeCount; }
            set
            {
                if (profitableTradeCount != value)
                {
                    profitableTradeCount = value;
                    OnPropertyChanged("ProfitableTradeCount");
                }
            }
        }

        /// <summary>
        /// Kept as a plain value; the class neither compares it with other trades nor derives it
        /// from them.
        /// </summary>
        private decimal largestProfitableTrading;
        public decimal LargestProfitableTrading
        {
            get { return largestProfitableTrading; }
            set
            {
                if (largestProfitableTrading != value)
                {
                    largestProfitableTrading = value;
                    OnPropertyChanged("LargestProfitableTrading");
                }
            }
        }

        private decimal averageProfitTrading;
        public decimal AverageProfitTrading
        {
            get { return averageProfitTrading; }
            set
            {
                if (averageProfitTrading != value)
                {
                    averageProfitTrading = value;
                    OnPropertyChanged("AverageProfitTrading");
                }
            }
        }

        private decimal closingBalance;
        public decimal ClosingBalance
        {
            get { return closingBalance; }
            set
            {
                if (closingBalance != value)
                {
                    closingBalance = value;
                    OnPropertyChanged("ClosingBalance");
                }
            }
        }

        private decimal percentageOfIncome;
        public decimal PercentageOfIncome
        {
            get { return percentageOfIncome; }
            set
            {
                if (percentageOfIncome != value)
                {
                    percentageOfIncome = value;
                    OnPropertyChanged("PercentageOfIncome");
                }
            }
        }

        private decimal grossLoss;
        public decimal GrossLoss
        {
            get { return grossLoss; }
            set
            {
                if (grossLoss != value)
                {
                    grossLoss = value;
                    OnPropertyChanged("GrossLoss");
                }
            }
        }

        private decimal profitLossRatio;
        public decimal ProfitLossRatio
        {
            get { return profitLossRatio; }
            set
            {
                if (profitLossRatio != value)
                {
                    profitLossRatio = value;
                    OnPropertyChanged("ProfitLossRatio");
                }
            }
        }

        /// <summary>
        /// Like TradeCount, this is only stored, with no check against the other two counters.
        /// </summary>
        private int lossTradeCount;
        public int LossTradeCount
        {
            get { return lossTradeCount; }
            set
            {
                if (lossTradeCount != value)
                {
                    lossTradeCount = value;
                    OnPropertyChanged("LossTradeCount");
                }
            }
        }

        private decimal largestTradingLoss;
        public decimal LargestTradingLoss
        {
            get { return largestTradingLoss; }
            set
            {
                if (largestTradingLoss != value)
                {
                    largestTradingLoss = value;
                    OnPropertyChanged("LargestTradingLoss");
                }
            }
        }

        private decimal averageLossTrading;
        public decimal AverageLossTrading
        {
            get { return averageLossTrading; }
            set
            {
                if (averageLossTrading != value)
                {
                    averageLossTrading = value;
                    OnPropertyChanged("AverageLossTrading");
                }
            }
        }

        private decimal maximumDrawdown;
        public decimal MaximumDrawdown
        {
            get { return maximumDrawdown; }
            set
            {
                if (maximumDrawdown != value)
                {
                    maximumDrawdown = value;
                    OnPropertyChanged("MaximumDrawdown");
                }
            }
        }

        /// <summary>
        /// Stored as given; nothing here relates it to MaximumDrawdown or fixes whether it is a
        /// fraction or a percentage.
        /// </summary>
        private decimal drawDownMaxPercent;
        public decimal DrawDownMaxPercent
        {
            get { return drawDownMaxPercent; }
            set
            {
                if (drawDownMaxPercent != value)
                {
                    drawDownMaxPercent = value;
                    OnPropertyChanged("DrawDownMaxPercent");
                }
            }
        }

        /// <summary>
        /// Any ratio, including one whose denominator would be zero, must be worked out before
        /// assignment; this setter accepts any decimal.
        /// </summary>
        private decimal profitFactor;
        public decimal ProfitFactor
        {
            get { return profitFactor; }
            set
            {
                if (profitFactor != value)
                {
                    profitFactor = value;
                    OnPropertyChanged("ProfitFactor");
                }
            }
        }

        private decimal recoveryFactor;
        public decimal RecoveryFactor
        {
            get { return recoveryFactor; }
            set
            {
                if (recoveryFactor != value)
                {
                    recoveryFactor = value;
                    OnPropertyChanged("RecoveryFactor");
                }
            }
        }

        private decimal payoffRatio;
        public decimal PayoffRatio
        {
            get { return payoffRatio; }
            set
            {
                if (payoffRatio != value)
                {
                    payoffRatio = value;
                    OnPropertyChanged("PayoffRatio");
                }
            }
        }


        #region INotifyProperty

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shared by all setters above. It raises the event only when at least one handler is
        /// attached, with this object as sender.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
