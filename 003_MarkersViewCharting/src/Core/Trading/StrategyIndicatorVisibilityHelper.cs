/*
 * Works out, for a strategy indicator type, which period and sub-type inputs a view shows and what
 * range, step, decimal count and input mask each period input uses. GetStrategyIndicatorVisibility
 * first folds the many strategy types into fewer indicator types with GetIndicatorType. It then
 * builds a fresh instance, whose constructor collapses every input and gives each period an
 * integer 1–100 range, and overrides visibility and ranges for that indicator type. Every property
 * setter raises PropertyChanged only when the stored value changes, so a bound view follows
 * replacements.
 */
using System;
using System.Windows;
using Markers.Base;
using Markers.Base.Enums;
using Markers.View.Charting.UserControls.Badges;


namespace Markers.View.Charting.Core.Trading
{
    /// <summary>
    /// Instances only hold state; every decision about what to show lives in the static factory
    /// method.
    /// </summary>
    public class StrategyIndicatorVisibilityHelper : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the visibility properties. A Visibility field defaults to Visible
        /// until the constructor runs.
        /// </summary>
        private Visibility periodVisibility;
        private Visibility period2Visibility;
        private Visibility period3Visibility;
        private Visibility subTypeVisibility;
        /// <summary>
        /// Range descriptors for the three period inputs, held by reference and handed out as the
        /// same objects.
        /// </summary>
        private UpDownMinMax periodUpDownMinMax;
        private UpDownMinMax period2UpDownMinMax;
        private UpDownMinMax period3UpDownMinMax;

        public Visibility PeriodVisibility
        {
            get { return periodVisibility; }
            set
            {
                // Visibility is an enum, so this is a value comparison; setting the current value
                // again raises no event.
                if (periodVisibility != value)
                {
                    periodVisibility = value;
                    OnPropertyChanged("PeriodVisibility");
                }
            }
        }

        public Visibility Period2Visibility
        {
            get { return period2Visibility; }
            set
            {
                if (period2Visibility != value)
                {
                    period2Visibility = value;
                    OnPropertyChanged("Period2Visibility");
                }
            }
        }

        public Visibility Period3Visibility
        {
            get { return period3Visibility; }
            set
            {
                if (period3Visibility != value)
                {
                    period3Visibility = value;
                    OnPropertyChanged("Period3Visibility");
                }
            }
        }

        public Visibility SubTypeVisibility
        {
            get { return subTypeVisibility; }
            set
            {
                if (subTypeVisibility != value)
                {
                    subTypeVisibility = value;
                    OnPropertyChanged("SubTypeVisibility");
                }
            }
        }

        public UpDownMinMax PeriodUpDownMinMax
        {
            get { return periodUpDownMinMax; }
            set
            {
                // Reference comparison: passing a new object with identical numbers still raises
                // the event, while editing Max or Min on the held object raises nothing here.
                if ((object)periodUpDownMinMax != (object)value)
                {
                    periodUpDownMinMax = value;
                    OnPropertyChanged("PeriodUpDownMinMax");
                }
            }
        }

        public UpDownMinMax Period2UpDownMinMax
        {
            get { return period2UpDownMinMax; }
            set
            {
                // Same reference rule as PeriodUpDownMinMax.
                if ((object)period2UpDownMinMax != (object)value)
                {
                    period2UpDownMinMax = value;
                    OnPropertyChanged("Period2UpDownMinMax");
                }
            }
        }

        public UpDownMinMax Period3UpDownMinMax
        {
            get { return period3UpDownMinMax; }
            set
            {
                // Same reference rule as PeriodUpDownMinMax.
                if ((object)period3UpDownMinMax != (object)value)
                {
                    period3UpDownMinMax = value;
                    OnPropertyChanged("Period3UpDownMinMax");
                }
            }
        }

        public StrategyIndicatorVisibilityHelper()
        {
            // Needed because the fields start as Visible. These setters fire PropertyChanged, but
            // no handler can be attached yet.
            PeriodVisibility = Visibility.Collapsed;
            Period2Visibility = Visibility.Collapsed;
            Period3Visibility = Visibility.Collapsed;
            SubTypeVisibility = Visibility.Collapsed;
            // Each period gets its own object, so the factory can edit one range, as for SAR,
            // without touching the others. Default: integers 1 to 100, step 1, no decimals.
            PeriodUpDownMinMax = new UpDownMinMax { Max = 100, Min = 1, Increment = 1, Digits = 0, Mask = UpDown.MaskType.Integer };
            Period2UpDownMinMax = new UpDownMinMax { Max = 100, Min = 1, Increment = 1, Digits = 0, Mask = UpDown.MaskType.Integer };
            Period3UpDownMinMax = new UpDownMinMax { Max = 100, Min = 1, Increment = 1, Digits = 0, Mask = UpDown.MaskType.Integer };
        }

        /// <summary>
        /// Builds the helper for one strategy type. Example: StochasticAverage maps to Stochastic,
        /// which makes all three periods and the sub-type visible; no range branch matches, so all
        /// periods keep 1–100 integers.
        /// </summary>
        public static StrategyIndicatorVisibilityHelper GetStrategyIndicatorVisibility(StrategyIndicatorType strategyIndicatorType)
        {
            var indicatorType = GetIndicatorType(strategyIndicatorType);

            var result = new StrategyIndicatorVisibilityHelper();
            // GetIndicatorType never returns AccumlationDistribution, OBV or Pivot, so the first
            // period is visible for every strategy type.
            result.PeriodVisibility = indicatorType == IndicatorType.AccumlationDistribution ||
                                      indicatorType == IndicatorType.OBV ||
                                      indicatorType == IndicatorType.Pivot ? Visibility.Collapsed : Visibility.Visible;

            // Types with a second input. Example: DMIPlus maps to ADX, which is not listed, so
            // only the first period is visible.
            result.Period2Visibility = indicatorType == IndicatorType.Bollinger ||
                                       indicatorType == IndicatorType.SAR ||
                                       indicatorType == IndicatorType.RSI ||
                                       indicatorType == IndicatorType.Stochastic ||
                                       indicatorType == IndicatorType.MACD ||
                                       indicatorType == IndicatorType.TRIX ||
                                       indicatorType == IndicatorType.PPO ||
                                       indicatorType == IndicatorType.PVO ? Visibility.Visible : Visibility.Collapsed;

            // Only Stochastic, MACD and PPO show all three periods.
            result.Period3Visibility = indicatorType == IndicatorType.Stochastic ||
                                       indicatorType == IndicatorType.MACD ||
                                       indicatorType == IndicatorType.PPO ? Visibility.Visible : Visibility.Collapsed;

            // The indicators with a sub-type list in StrategyIndicatorItem.PopulateSubTypeList:
            // the moving averages (source), MACD, ATR and Stochastic.
            result.SubTypeVisibility = indicatorType == IndicatorType.MVA ||
                                       indicatorType == IndicatorType.MACD ||
                                       indicatorType == IndicatorType.ATR ||
                                       indicatorType == IndicatorType.Stochastic ? Visibility.Visible : Visibility.Collapsed;

            // The branches exclude each other, so at most one range tweak applies. They edit the
            // range objects in place, which raises no event; that is harmless here because the
            // result has not been returned or bound yet.
            if (indicatorType == IndicatorType.SAR)
            {
                // The SAR periods are fractional. Period 1 steps by 0.001 with three
                // decimals, and period 2 steps by 0.01 with two.
                result.PeriodUpDownMinMax.Max = result.Period2UpDownMinMax.Max = 0.2;
                result.PeriodUpDownMinMax.Increment = 0.001;
                result.PeriodUpDownMinMax.Digits = 3;

                result.Period2UpDownMinMax.Increment = 0.01;
                result.Period2UpDownMinMax.Digits = 2;

                // Lowering the minimum to 0 gives both SAR inputs a 0 to 0.2 range, and the
                // decimal mask lets fractional values be typed.
                result.PeriodUpDownMinMax.Min = result.Period2UpDownMinMax.Min = 0;
                result.PeriodUpDownMinMax.Mask =
                    result.Period2UpDownMinMax.Mask = UpDown.MaskType.Decimal;
            }
            else if (indicatorType == IndicatorType.Bollinger)
            {
                // The second Bollinger input runs from 1 to 5 in steps of 0.5 (1, 1.5, …, 5), shown
                // with one decimal.
                result.Period2UpDownMinMax.Max = 5;
                result.Period2UpDownMinMax.Increment = 0.5;
                result.Period2UpDownMinMax.Digits = 1;
                result.Period2UpDownMinMax.Mask = UpDown.MaskType.Decimal;
            }
            else if (indicatorType == IndicatorType.CCI || indicatorType == IndicatorType.LowestLow || indicatorType == IndicatorType.HighestHigh)
            {
                // Only the first and third period maxima change, to 999; minimums stay at 1 and
                // the second period keeps 100.
                result.PeriodUpDownMinMax.Max = result.Period3UpDownMinMax.Max = result.Period3UpDownMinMax.Max = 999;
            }
            else if (indicatorType == IndicatorType.MVA)
            {
                // Moving averages keep the 100 maximum but start at 2 instead of 1.
                result.PeriodUpDownMinMax.Min = 2;
            }

            return result;
        }

        /// <summary>
        /// Maps each strategy type to the indicator type whose inputs it shares. Example: BollUp
        /// and BollDown both become Bollinger, and DMIPlus and DMIMinus both become ADX.
        /// </summary>
        private static IndicatorType GetIndicatorType(StrategyIndicatorType strategyIndicatorType)
        {
            // Any strategy type with no case below falls back to CCI. It then gets a visible
            // period and a maximum of 999.
            IndicatorType indicatorType = IndicatorType.CCI;
            switch (strategyIndicatorType)
            {
                case StrategyIndicatorType.SMA:
                case StrategyIndicatorType.EMA:
                case StrategyIndicatorType.WMA:
                    indicatorType = IndicatorType.MVA;
                    break;
                case StrategyIndicatorType.ATR:
                    indicatorType = IndicatorType.ATR;
                    break;
                case StrategyIndicatorType.Bollinger:
                case StrategyIndicatorType.BollUp:
                case StrategyIndicatorType.BollDown:
                    indicatorType = IndicatorType.Bollinger;
                    break;
                case StrategyIndicatorType.ADX:
                    indicatorType = IndicatorType.ADX;
                    break;
                case StrategyIndicatorType.HH:
                    indicatorType = IndicatorType.HighestHigh;
                    break;
                case StrategyIndicatorType.DMIPlus:
                    indicatorType = IndicatorType.ADX;
                    break;
                case StrategyIndicatorType.DMIMinus:
                    indicatorType = IndicatorType.ADX;
                    break;
                case StrategyIndicatorType.MACD:
                case StrategyIndicatorType.MACDAverage:
                case StrategyIndicatorType.MACDHistogram:
                    indicatorType = IndicatorType.MACD;
                    break;
                case StrategyIndicatorType.CCI:
                    indicatorType = IndicatorType.CCI;
                    break;
                case StrategyIndicatorType.PPO:
                case StrategyIndicatorType.PPOAverage:
                    indicatorType = IndicatorType.PPO;
                    break;
                case StrategyIndicatorType.RSI:
                case StrategyIndicatorType.RSIAverage:
                    indicatorType = IndicatorType.RSI;
                    break;
                case StrategyIndicatorType.SAR:
                    indicatorType = IndicatorType.SAR;
                    break;
                case StrategyIndicatorType.Stochastic:
                case StrategyIndicatorType.StochasticAverage:
                    indicatorType = IndicatorType.Stochastic;
                    break;
                case StrategyIndicatorType.TRIX:
                case StrategyIndicatorType.TRIXAverage:
                    indicatorType = IndicatorType.TRIX;
                    break;
                case StrategyIndicatorType.LL:
                    indicatorType = IndicatorType.LowestLow;
                    break;
            }
            return indicatorType;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name; with no subscribers nothing happens.
        /// Virtual, so a subclass can override it.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
