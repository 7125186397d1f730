/*
 * Turns one StrategyIndicatorType value into the label shown for it in WPF bindings. Most
 * indicators keep their abbreviation. Derived series such as averages and the Bollinger bands add
 * a Hungarian word after the base name, and HH and LL are spelled out in full. Null, any
 * non-StrategyIndicatorType value and any value without a case all come back as an empty string,
 * so Convert never returns null and never throws. ConvertBack always throws, so only the display
 * direction works.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Markers.Base.Enums;

namespace Markers.View.Charting.UserControls.Converters
{
    public class StrategyIndicatorTypesToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is the result whenever the type check fails or no case matches; for example, a
            // boxed string or null returns "" here, while StopRiskToString returns null for the
            // same input.
            string valueType = string.Empty;
            // This check guards the unboxing below, so a wrong type skips the switch instead of
            // throwing as it would in StopTypeToString.
            if (value is StrategyIndicatorType)
            {
                StrategyIndicatorType type = (StrategyIndicatorType)value;

                switch (type)
                {
                    case StrategyIndicatorType.ADX:
                        valueType = "ADX";
                        break;
                    case StrategyIndicatorType.DMIPlus:
                        valueType = "DMI+";
                        break;
                    case StrategyIndicatorType.DMIMinus:
                        valueType = "DMI-";
                        break;
                    case StrategyIndicatorType.ATR:
                        valueType = "ATR";
                        break;
                    // Bollinger and its upper and lower bands are separate kinds, each needing
                    // its own label.
                    case StrategyIndicatorType.Bollinger:
                        valueType = "Bollinger";
                        break;
                    case StrategyIndicatorType.BollUp:
                        valueType = "Bollinger felső";
                        break;
                    case StrategyIndicatorType.BollDown:
                        valueType = "Bollinger alsó";
                        break;
                    case StrategyIndicatorType.CCI:
                        valueType = "CCI";
                        break;
                    case StrategyIndicatorType.EMA:
                        valueType = "EMA";
                        break;
                    // Highest High and Lowest Low are written out, unlike the other indicators,
                    // which keep their short codes.
                    case StrategyIndicatorType.HH:
                        valueType = "Highest High";
                        break;
                    case StrategyIndicatorType.LL:
                        valueType = "Lowest Low";
                        break;
                    case StrategyIndicatorType.MACD:
                        valueType = "MACD";
                        break;
                    // Each companion series, such as an average or histogram, has its own case
                    // next to its base indicator; a new companion kind needs its own case here or
                    // it renders as an empty label.
                    case StrategyIndicatorType.MACDAverage:
                        valueType = "MACD átlag";
                        break;
                    case StrategyIndicatorType.MACDHistogram:
                        valueType = "MACD Histogram";
                        break;
                    case StrategyIndicatorType.SMA:
                        valueType = "SMA";
                        break;
                    case StrategyIndicatorType.PPO:
                        valueType = "PPO";
                        break;
                    case StrategyIndicatorType.PPOAverage:
                        valueType = "PPO átlag";
                        break;
                    case StrategyIndicatorType.RSI:
                        valueType = "RSI";
                        break;
                    case StrategyIndicatorType.RSIAverage:
                        valueType = "RSI átlag";
                        break;
                    case StrategyIndicatorType.SAR:
                        valueType = "SAR";
                        break;
                    case StrategyIndicatorType.Stochastic:
                        valueType = "Stochastic";
                        break;
                    case StrategyIndicatorType.StochasticAverage:
                        valueType = "Stochastic átlag";
                        break;
                    case StrategyIndicatorType.TRIX:
                        valueType = "TRIX";
                        break;
                    case StrategyIndicatorType.TRIXAverage:
                        valueType = "TRIX átlag";
                        break;
                    case StrategyIndicatorType.WMA:
                        valueType = "WMA";
                        break;
                }
            }

            return valueType;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
