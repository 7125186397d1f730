using System;
using System.Globalization;
using System.Windows.Data;
using Markers.Base.Enums;

namespace Markers.View.Charting.UserControls.Converters
{
    /// <summary>
    /// Converts a single indicator kind to its short label, with mostly English abbreviations and
    /// Hungarian words for the average and band variants.
    /// </summary>
    public class StrategyIndicatorTypesToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string valueType = string.Empty;
            // A type test instead of a cast: null or a value of another type produces an empty
            // string rather than an exception.
            if (value is StrategyIndicatorType)
            {
                StrategyIndicatorType type = (StrategyIndicatorType)value;

                // Kinds without a case here also produce an empty string, so a newly added
                // indicator shows blank until it gets its own label.
                switch (type)
                {
                    case StrategyIndicatorType.AverageDirectionalIndex:
                        valueType = "ADX";
                        break;
                    case StrategyIndicatorType.DirectionalIndicatorPlus:
                        valueType = "DMI+";
                        break;
                    case StrategyIndicatorType.DirectionalIndicatorMinus:
                        valueType = "DMI-";
                        break;
                    case StrategyIndicatorType.AverageTrueRange:
                        valueType = "ATR";
                        break;
                    // BollingerBands and its Top and Bottom bands are separate kinds, each needing
                    // its own label.
                    case StrategyIndicatorType.BollingerBands:
                        valueType = "Bollinger";
                        break;
                    case StrategyIndicatorType.BollingerBand_Top:
                        valueType = "Bollinger felső";
                        break;
                    case StrategyIndicatorType.BollingerBand_Bottom:
                        valueType = "Bollinger alsó";
                        break;
                    case StrategyIndicatorType.CCI:
                        valueType = "CCI";
                        break;
                    case StrategyIndicatorType.EMA:
                        valueType = "EMA";
                        break;
                    case StrategyIndicatorType.HighestHigh:
                        valueType = "Highest High";
                        break;
                    case StrategyIndicatorType.LowestLow:
                        valueType = "Lowest Low";
                        break;
                    case StrategyIndicatorType.MACD:
                        valueType = "MACD";
                        break;
                    // The "átlag" labels name the averaged line of an indicator; keep them next to
                    // the base indicator's case when adding kinds.
                    case StrategyIndicatorType.MACDAvg:
                        valueType = "MACD átlag";
                        break;
                    case StrategyIndicatorType.MACD_Histogram:
                        valueType = "MACD Histogram";
                        break;
                    case StrategyIndicatorType.SMA:
                        valueType = "SMA";
                        break;
                    case StrategyIndicatorType.PPO:
                        valueType = "PPO";
                        break;
                    case StrategyIndicatorType.PPOAvg:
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
                    case StrategyIndicatorType.StochasticAvg:
                        valueType = "Stochastic átlag";
                        break;
                    case StrategyIndicatorType.TRIX:
                        valueType = "TRIX";
                        break;
                    case StrategyIndicatorType.TRIXAvg:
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
