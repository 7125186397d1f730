/*
 * Holds the defaults for new indicators of one type and moves them to and from a nested adapter
 * for saving. The constructor fills the periods by type and takes the colours from application
 * resources. UpdateAdapter copies every value into Adapter, turning brushes into colour strings.
 * RestoreFromAdapter reads them back after loading, but keeps the current colours and width where
 * nothing was saved. ResourceBrush is also called by ChartDrawingDefaultSettings for its resource
 * colour.
 */
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using Markers.Base;
using Markers.Persistency;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Resources;

namespace Markers.View.Charting.UserControls
{
    /// <summary>
    /// The default settings of one indicator type, saved with DefaultSettings. A new indicator of
    /// the type takes its periods, colours, line width and options from here.
    /// </summary>
    public class IndicatorDefaultSettings
    {
        /// <summary>
        /// Starts from the usual periods of the type and from the colours of the application
        /// resources (SeriesDefaultColor, IndicatorViceLineDefaultColor,
        /// IndicatorHistogramDefaultColor); Period2 and Period3 are the defaults the indicators
        /// register for them.
        /// </summary>
        public IndicatorDefaultSettings(IndicatorType type)
        {
            Type = type;
            // One adapter is created here and kept. UpdateAdapter and RestoreFromAdapter both work
            // on this same instance, so it must hold the loaded values before RestoreFromAdapter
            // is called.
            Adapter = new PersistencyAdapter();
            BaseLineWidth = 1;
            Color = ResourceBrush(UILabelFormats.SeriesDefaultColor, Colors.Red);
            Color2 = ResourceBrush(UILabelFormats.IndicatorViceLineDefaultColor, Colors.Blue);
            Color3 = ResourceBrush(UILabelFormats.IndicatorHistogramDefaultColor, Colors.Gray);
            // These option defaults are set for every type; the switch below changes only periods.
            MVASource = MVASource.Close;
            MACDType = MAType.Normal;
            StochasticType = StochasticType.Fast;
            ATRType = ATRType.Normal;
            IsAverageVisible = true;
            IsHistogramVisible = true;

            // A type without a case here keeps Period at 0, and any period a case does not set
            // stays 0. For example, EMA gets Period 9, with Period2 and Period3 left at 0.
            switch (type)
            {
                case IndicatorType.MVA: Period = 21; break;
                case IndicatorType.EMA: Period = 9; break;
                case IndicatorType.WMA: Period = 5; break;
                case IndicatorType.Bollinger: Period = 20; Period2 = 2; break;
                // The periods are decimals, so fractional values such as SAR's 0.02 and 0.2 fit
                // next to whole bar counts.
                case IndicatorType.SAR: Period = 0.02m; Period2 = 0.2m; break;
                case IndicatorType.HighestHigh: Period = 14; break;
                case IndicatorType.LowestLow: Period = 14; break;
                case IndicatorType.ZigZag: Period = 10; Period2 = 1; break;
                case IndicatorType.RSI: Period = 14; Period2 = 2; break;
                case IndicatorType.Stochastic: Period = 14; Period2 = 5; Period3 = 3; break;
                case IndicatorType.MACD: Period = 12; Period2 = 26; Period3 = 9; break;
                case IndicatorType.Volume: Period = 20; break;
                case IndicatorType.TRIX: Period = 9; Period2 = 26; break;
                case IndicatorType.PPO: Period = 12; Period2 = 30; Period3 = 9; break;
                case IndicatorType.Momentum: Period = 14; break;
                case IndicatorType.CMF: Period = 20; break;
                case IndicatorType.PVO: Period = 12; Period2 = 2; break;
                case IndicatorType.ATR: Period = 14; break;
                case IndicatorType.CCI: Period = 20; break;
                case IndicatorType.ADX: Period = 14; break;
                case IndicatorType.ROC: Period = 12; break;
            }
        }

        public IndicatorType Type { get; set; }

        public decimal Period { get; set; }

        public decimal Period2 { get; set; }

        public decimal Period3 { get; set; }

        public SolidColorBrush Color { get; set; }

        public SolidColorBrush Color2 { get; set; }

        public SolidColorBrush Color3 { get; set; }

        public float BaseLineWidth { get; set; }

        public StochasticType StochasticType { get; set; }

        public MAType MACDType { get; set; }

        public ATRType ATRType { get; set; }

        public MVASource MVASource { get; set; }

        public bool IsAverageVisible { get; set; }

        public bool IsHistogramVisible { get; set; }

        public PersistencyAdapter Adapter { get; set; }

        /// <summary>
        /// Brushes are saved as colour strings.
        /// </summary>
        public void UpdateAdapter()
        {
            Adapter.Type = Type;
            Adapter.Period = Period;
            Adapter.Period2 = Period2;
            Adapter.Period3 = Period3;
            // A null brush is saved as a null string. RestoreFromAdapter then skips it, which
            // leaves the constructor's resource colour in place.
            Adapter.ColorString = Color?.Color.ToSerializableString();
            Adapter.Color2String = Color2?.Color.ToSerializableString();
            Adapter.Color3String = Color3?.Color.ToSerializableString();
            Adapter.BaseLineWidth = BaseLineWidth;
            Adapter.StochasticType = StochasticType;
            Adapter.MACDType = MACDType;
            Adapter.ATRType = ATRType;
            Adapter.MVASource = MVASource;
            Adapter.IsAverageVisible = IsAverageVisible;
            Adapter.IsHistogramVisible = IsHistogramVisible;
        }

        /// <summary>
        /// A colour saved as null and a line width saved as 0 keep the current values, so an
        /// indicator is never drawn without a brush or pen width.
        /// </summary>
        public void RestoreFromAdapter()
        {
            // Type and the three periods are taken exactly as saved, zero included, unlike the
            // colours and the width below.
            Type = Adapter.Type;
            Period = Adapter.Period;
            Period2 = Adapter.Period2;
            Period3 = Adapter.Period3;
            // ToColor turns back the strings that ToSerializableString wrote in UpdateAdapter, and
            // each restored colour gets a new brush.
            if (Adapter.ColorString != null)
                Color = new SolidColorBrush(Adapter.ColorString.ToColor());
            if (Adapter.Color2String != null)
                Color2 = new SolidColorBrush(Adapter.Color2String.ToColor());
            if (Adapter.Color3String != null)
                Color3 = new SolidColorBrush(Adapter.Color3String.ToColor());
            if (Adapter.BaseLineWidth != 0)
                BaseLineWidth = Adapter.BaseLineWidth;
            // The options and visibility flags are copied as saved, with no check.
            StochasticType = Adapter.StochasticType;
            MACDType = Adapter.MACDType;
            ATRType = Adapter.ATRType;
            MVASource = Adapter.MVASource;
            IsAverageVisible = Adapter.IsAverageVisible;
            IsHistogramVisible = Adapter.IsHistogramVisible;
        }

        /// <summary>
        /// The colour resource of the running application under the key, else the fallback.
        /// </summary>
        internal static SolidColorBrush ResourceBrush(string key, System.Windows.Media.Color fallback)
        {
            // Application.Current is null when no WPF application is running; the fallback is then
            // used without a lookup.
            object resource = Application.Current != null ? Application.Current.TryFindResource(key) : null;
            // Only a resource that is a Color counts. A missing key, or a resource of another kind
            // such as a brush, gives the fallback. Each call returns a new brush, so callers never
            // share an instance.
            return new SolidColorBrush(resource is System.Windows.Media.Color ? (System.Windows.Media.Color)resource : fallback);
        }

        /// <summary>
        /// Each default settings type nests a class named PersistencyAdapter, so each is given its
        /// own XML type name to tell them apart when serialized.
        /// </summary>
        [XmlType(TypeName = "IndicatorDefaultSettingsAdapter")]
        public class PersistencyAdapter : Markers.Persistency.PersistencyAdapter
        {
            /// <summary>
            /// Each property marked SerializationTarget mirrors the outer class's property of the
            /// same name, as filled by UpdateAdapter.
            /// </summary>
            [SerializationTarget]
            public IndicatorType Type { get; set; }

            [SerializationTarget]
            public decimal Period { get; set; }

            [SerializationTarget]
            public decimal Period2 { get; set; }

            [SerializationTarget]
            public decimal Period3 { get; set; }

            [SerializationTarget]
            public string ColorString { get; set; }

            [SerializationTarget]
            public string Color2String { get; set; }

            [SerializationTarget]
            public string Color3String { get; set; }

            [SerializationTarget]
            public float BaseLineWidth { get; set; }

            [SerializationTarget]
            public StochasticType StochasticType { get; set; }

            [SerializationTarget]
            public MAType MACDType { get; set; }

            [SerializationTarget]
            public ATRType ATRType { get; set; }

            [SerializationTarget]
            public MVASource MVASource { get; set; }

            [SerializationTarget]
            public bool IsAverageVisible { get; set; }

            [SerializationTarget]
            public bool IsHistogramVisible { get; set; }
        }
    }
}
