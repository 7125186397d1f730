/*
 * Converts between indicator series objects and IndicatorType values in both directions.
 * ToIndicatorType matches the runtime class of a series with a type-pattern switch.
 * ToIndicatorSeries creates a new series of the given type on the panel. The two switches must
 * list the same classes: a class left out of the first maps to Unknown, and ToIndicatorSeries
 * returns null for Unknown, so that series could not be recreated from its type.
 */
using System.Windows.Media;
using Markers.Base;
using Markers.View.Charting.Indicators;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Series;

namespace Markers.View.Charting.Extensions
{
    /// <summary>
    /// Maps indicator series to their IndicatorType and back. The type is what the indicator
    /// adapters save, so ToIndicatorSeries(ToIndicatorType()) rebuilds the same indicator.
    /// </summary>
    public static class IndicatorTypeExtensions
    {
        /// <summary>
        /// The first matching case wins, and C# rejects a case that an earlier case already covers,
        /// so a class derived from a listed one must be placed above it.
        /// </summary>
        public static IndicatorType ToIndicatorType(this IndicatorSeries series)
        {
            switch (series)
            {
                case MVA _: return IndicatorType.MVA;
                case EMA _: return IndicatorType.EMA;
                case WMA _: return IndicatorType.WMA;
                case Bollinger _: return IndicatorType.Bollinger;
                case SAR _: return IndicatorType.SAR;
                case HighestHigh _: return IndicatorType.HighestHigh;
                case Pivot _: return IndicatorType.Pivot;
                case ZigZag _: return IndicatorType.ZigZag;
                case LowestLow _: return IndicatorType.LowestLow;
                case RSI _: return IndicatorType.RSI;
                case Stochastic _: return IndicatorType.Stochastic;
                case MACD _: return IndicatorType.MACD;
                case Volume _: return IndicatorType.Volume;
                case TRIX _: return IndicatorType.TRIX;
                case PPO _: return IndicatorType.PPO;
                case Momentum _: return IndicatorType.Momentum;
                case OBV _: return IndicatorType.OBV;
                case AccumlationDistribution _: return IndicatorType.AccumlationDistribution;
                case CMF _: return IndicatorType.CMF;
                case PVO _: return IndicatorType.PVO;
                case ATR _: return IndicatorType.ATR;
                case CCI _: return IndicatorType.CCI;
                case ADX _: return IndicatorType.ADX;
                case ROC _: return IndicatorType.ROC;
                // Any series class not listed above maps to Unknown.
                default: return IndicatorType.Unknown;
            }
        }

        /// <summary>
        /// Creates the indicator of the given type on the host. The overlays take the colour in
        /// their constructor; the others get it afterwards. A null colour keeps the default one.
        /// Returns null for Unknown.
        /// </summary>
        public static IndicatorSeries ToIndicatorSeries(this IndicatorType type, ChartPanel host, SolidColorBrush color)
        {
            // Assigned only by the cases that break out of the switch; the cases that return never
            // reach the colour step below.
            IndicatorSeries series;
            switch (type)
            {
                // These nine cases pass the colour, null or not, straight to their constructor and
                // return at once.
                case IndicatorType.MVA: return new MVA(host, color);
                case IndicatorType.EMA: return new EMA(host, color);
                case IndicatorType.WMA: return new WMA(host, color);
                case IndicatorType.Bollinger: return new Bollinger(host, color);
                case IndicatorType.SAR: return new SAR(host, color);
                case IndicatorType.HighestHigh: return new HighestHigh(host, color);
                case IndicatorType.Pivot: return new Pivot(host, color);
                case IndicatorType.ZigZag: return new ZigZag(host, color);
                case IndicatorType.LowestLow: return new LowestLow(host, color);
                // The remaining fifteen cases take only the host and fall through to the colour
                // assignment after the switch.
                case IndicatorType.RSI: series = new RSI(host); break;
                case IndicatorType.Stochastic: series = new Stochastic(host); break;
                case IndicatorType.MACD: series = new MACD(host); break;
                case IndicatorType.Volume: series = new Volume(host); break;
                case IndicatorType.TRIX: series = new TRIX(host); break;
                case IndicatorType.PPO: series = new PPO(host); break;
                case IndicatorType.Momentum: series = new Momentum(host); break;
                case IndicatorType.OBV: series = new OBV(host); break;
                case IndicatorType.AccumlationDistribution: series = new AccumlationDistribution(host); break;
                case IndicatorType.CMF: series = new CMF(host); break;
                case IndicatorType.PVO: series = new PVO(host); break;
                case IndicatorType.ATR: series = new ATR(host); break;
                case IndicatorType.CCI: series = new CCI(host); break;
                case IndicatorType.ADX: series = new ADX(host); break;
                case IndicatorType.ROC: series = new ROC(host); break;
                // Unknown and any other value leave here, so no series is created or coloured.
                default: return null;
            }

            if (color != null)
            {
                // Set through the Color property after construction, replacing the colour the
                // constructor gave.
                series.Color = color;
            }

            return series;
        }
    }
}
