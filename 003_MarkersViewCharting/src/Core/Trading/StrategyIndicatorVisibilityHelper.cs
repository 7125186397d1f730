using System;
using System.Windows;
using Markers.Base;
using Markers.Base.Enums;
using Markers.View.Charting.UserControls.Badges;


namespace Markers.View.Charting.Core.Trading
{
    public class StrategyIndicatorVisibilityHelper : System.ComponentModel.INotifyPropertyChanged
    {
        private Visibility periodVisibility;
        private Visibility period2Visibility;
        private Visibility period3Visibility;
        private Visibility subTypeVisibility;
        private UpDownMinMax periodUpDownMinMax;
        private UpDownMinMax period2UpDownMinMax;
        private UpDownMinMax period3UpDownMinMax;

        public Visibility PeriodVisibility
        {
            get { return periodVisibility; }
            set
            {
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
                // The casts force a reference comparison. Assigning the same instance raises no
                // notification, and neither does changing Min, Max or the other members on the
                // current instance.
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
                if ((object)period3UpDownMinMax != (object)value)
                {
                    period3UpDownMinMax = value;
                    OnPropertyChanged("Period3UpDownMinMax");
                }
            }
        }

        public StrategyIndicatorVisibilityHelper()
        {
            // The backing fields start as Visibility.Visible, the enum's zero value. Each
            // assignment here is therefore a real change to Collapsed.
            PeriodVisibility = Visibility.Collapsed;
            Period2Visibility = Visibility.Collapsed;
            Period3Visibility = Visibility.Collapsed;
            SubTypeVisibility = Visibility.Collapsed;
            // Each period gets its own instance, so later per-type edits to one range leave the
            // others unchanged. The default is whole numbers 1 to 100.
            PeriodUpDownMinMax = new UpDownMinMax { Max = 100, Min = 1, Increment = 1, Digits = 0, Mask = global::UpDown.MaskType.Integer };
            Period2UpDownMinMax = new UpDownMinMax { Max = 100, Min = 1, Increment = 1, Digits = 0, Mask = global::UpDown.MaskType.Integer };
            Period3UpDownMinMax = new UpDownMinMax { Max = 100, Min = 1, Increment = 1, Digits = 0, Mask = global::UpDown.MaskType.Integer };
        }

        /// <summary>
        /// Builds a new helper for a strategy type. It sets which inputs are shown, then adjusts
        /// the period ranges for the few types that differ from the integer 1–100 default.
        /// </summary>
        public static StrategyIndicatorVisibilityHelper GetStrategyIndicatorVisibility(StrategyIndicatorType strategyIndicatorType)
        {
            var indicatorType = GetIndicatorType(strategyIndicatorType);

            // A new instance has no subscribers yet, so the setter notifications below reach
            // nobody.
            var result = new StrategyIndicatorVisibilityHelper();
            // GetIndicatorType never returns DI, VOLUME or PARABOLIC, so the first period is
            // visible for every strategy type.
            result.PeriodVisibility = indicatorType == IndicatorType.DI ||
                                      indicatorType == IndicatorType.VOLUME ||
                                      indicatorType == IndicatorType.PARABOLIC ? Visibility.Collapsed : Visibility.Visible;

            result.Period2Visibility = indicatorType == IndicatorType.MA ||
                                       indicatorType == IndicatorType.ENVELOPE ||
                                       indicatorType == IndicatorType.STOCHAST ||
                                       indicatorType == IndicatorType.MACD ||
                                       indicatorType == IndicatorType.ADX ||
                                       indicatorType == IndicatorType.ROC ||
                                       indicatorType == IndicatorType.CHAIKIN_OSCILLATOR ||
                                       indicatorType == IndicatorType.PPOSCILLATOR ? Visibility.Visible : Visibility.Collapsed;

            // Only MACD, ADX and the Chaikin oscillator show all three periods.
            result.Period3Visibility = indicatorType == IndicatorType.MACD ||
                                       indicatorType == IndicatorType.ADX ||
                                       indicatorType == IndicatorType.CHAIKIN_OSCILLATOR ? Visibility.Visible : Visibility.Collapsed;

            result.SubTypeVisibility = indicatorType == IndicatorType.MMT ||
                                       indicatorType == IndicatorType.REGRESSION_SLOPE ||
                                       indicatorType == IndicatorType.BOLLINGER ||
                                       indicatorType == IndicatorType.ADX ||
                                       indicatorType == IndicatorType.MSIMPLESWING ||
                                       indicatorType == IndicatorType.MACD ? Visibility.Visible : Visibility.Collapsed;

            if (indicatorType == IndicatorType.ENVELOPE)
            {
                // The envelope periods are fractional. Period 1 steps by 0.001 with three
                // decimals, and period 2 steps by 0.01 with two.
                result.PeriodUpDownMinMax.Max = result.Period2UpDownMinMax.Max = 0.2;
                result.PeriodUpDownMinMax.Increment = 0.001;
                result.PeriodUpDownMinMax.Digits = 3;

                result.Period2UpDownMinMax.Increment = 0.01;
                result.Period2UpDownMinMax.Digits = 2;

                // The default Min of 1 would sit above the new Max of 0.2, so Min drops to 0. The
                // ranges become 0 to 0.2, giving 201 steps for period 1 and 21 for period 2.
                result.PeriodUpDownMinMax.Min = result.Period2UpDownMinMax.Min = 0;
                result.PeriodUpDownMinMax.Mask =
                    result.Period2UpDownMinMax.Mask = global::UpDown.MaskType.Decimal;
            }
            else if (indicatorType == IndicatorType.MA)
            {
                // The second MA input runs from 1 to 5 in steps of 0.5 (1, 1.5, …, 5), shown with
                // one decimal.
                result.Period2UpDownMinMax.Max = 5;
                result.Period2UpDownMinMax.Increment = 0.5;
                result.Period2UpDownMinMax.Digits = 1;
                result.Period2UpDownMinMax.Mask = global::UpDown.MaskType.Decimal;
            }
            else if (indicatorType == IndicatorType.MMT || indicatorType == IndicatorType.REGRESSION_SLOPE || indicatorType == IndicatorType.BOLLINGER)
            {
                // Raises the upper bound of these types to 999. The minimum and step keep their
                // integer defaults of 1.
                result.PeriodUpDownMinMax.Max = result.Period3UpDownMinMax.Max = result.Period3UpDownMinMax.Max = 999;
            }
            else if (indicatorType == IndicatorType.MMA)
            {
                // SMA, EMA and WMA all map here, and their period must be at least 2.
                result.PeriodUpDownMinMax.Min = 2;
            }

            return result;
        }

        /// <summary>
        /// Several strategy types share one indicator type, so they end up with the same inputs.
        /// </summary>
        private static IndicatorType GetIndicatorType(StrategyIndicatorType strategyIndicatorType)
        {
            // Any strategy type with no case below falls back to MMT. It then gets a visible
            // period, a visible subtype and a maximum of 999.
            IndicatorType indicatorType = IndicatorType.MMT;
            switch (strategyIndicatorType)
            {
                case StrategyIndicatorType.SMA:
                case StrategyIndicatorType.EMA:
                case StrategyIndicatorType.WMA:
                    indicatorType = IndicatorType.MMA;
                    break;
                case StrategyIndicatorType.HIGHLOW_TREND:
                    indicatorType = IndicatorType.MSIMPLESWING;
                    break;
                case StrategyIndicatorType.EVENT_MA_CROSSOVER:
                case StrategyIndicatorType.DUAL_MA_CROSSOVER:
                case StrategyIndicatorType.MA_BOUNDS_CHANGE:
                    indicatorType = IndicatorType.MA;
                    break;
                case StrategyIndicatorType.RSI_TREND:
                    indicatorType = IndicatorType.MRSI;
                    break;
                case StrategyIndicatorType.BOLLINGER_BANDS:
                    indicatorType = IndicatorType.BOLLINGER;
                    break;
                case StrategyIndicatorType.HISTORICAL_VOLATILITY:
                    indicatorType = IndicatorType.HISTORICAL_VOLATILITY;
                    break;
                case StrategyIndicatorType.RSI_OVER_UNDER_BOUGHT:
                    indicatorType = IndicatorType.RSI_M;
                    break;
                case StrategyIndicatorType.ADX_DI_BREAKOUT:
                case StrategyIndicatorType.ADX_TREND:
                case StrategyIndicatorType.ADX_STRONG_WEAK_TREND:
                    indicatorType = IndicatorType.ADX;
                    break;
                case StrategyIndicatorType.MMT:
                    indicatorType = IndicatorType.MMT;
                    break;
                case StrategyIndicatorType.CHAIKIN_OSCILLATOR_BULL_BEAR:
                case StrategyIndicatorType.CHAIKIN_OSCILLATOR_OVER_UNDER_BOUGHT:
                    indicatorType = IndicatorType.CHAIKIN_OSCILLATOR;
                    break;
                case StrategyIndicatorType.STOCHASTIC_OVER_UNDER_BOUGHT:
                case StrategyIndicatorType.STOCHASTIC_TREND_REVERSAL:
                    indicatorType = IndicatorType.STOCHAST;
                    break;
                case StrategyIndicatorType.ENVELOPE_PRICE_OVER_UNDER:
                    indicatorType = IndicatorType.ENVELOPE;
                    break;
                case StrategyIndicatorType.MACD_TURNING_POINT:
                case StrategyIndicatorType.MACD_OVER_UNDER_BOUGHT:
                    indicatorType = IndicatorType.MACD;
                    break;
                case StrategyIndicatorType.ROC_TURNING_POINT:
                case StrategyIndicatorType.ROC_OVER_UNDER_BOUGHT:
                    indicatorType = IndicatorType.ROC;
                    break;
                case StrategyIndicatorType.REGRESSION_SLOPE_TREND:
                    indicatorType = IndicatorType.REGRESSION_SLOPE;
                    break;
            }
            return indicatorType;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is checked before raising the event, because it is null until a view
        /// subscribes.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
