/*
 * Computes MACD from closing prices. For each bar it produces three values: the shorter-period
 * average minus the longer one (Period and Period2, averaged as MACDType selects), a signal line
 * that averages this difference over Period3 bars, and a histogram equal to the difference minus
 * the signal. Update either rebuilds every row with CalculateAll or recomputes only the newest bar
 * with CalculateLast and merges that bar into values. Color and type change handlers refresh the
 * pens or recalculate, then redraw through Host. DrawBase supplies the column geometry both for
 * painting the histogram and for filling AreaPath.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using Markers.Base;
using Markers.Persistency;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Series;
using Markers.Compatibility.Charting;
using Markers.View.Charting.UserControls;
using Markers.View.Charting.Panels;
using Markers.Persistency.Adapters;
using Pen = System.Drawing.Pen;

namespace Markers.View.Charting.Indicators
{
    public class MACD: MABasedSeries
    {
        /// <summary>
        /// Length of the second moving average, 26 by default. Changes go to the base
        /// OnPropertyChanged handler.
        /// </summary>
        public static readonly DependencyProperty Period2Property = DependencyProperty.Register(
            "Period2",
            typeof(decimal),
            typeof(MACD),
            new UIPropertyMetadata(
                (decimal)26,
                OnPropertyChanged));

        [Category("Markers Settings")]
        public decimal Period2 {
            get {
                return (decimal)GetValue(Period2Property);
            }

            set {
                SetValue(Period2Property, value);
            }
        }

        /// <summary>
        /// Number of MACD values averaged into the signal line, 9 by default.
        /// </summary>
        public static readonly DependencyProperty Period3Property = DependencyProperty.Register(
            "Period3",
            typeof(decimal),
            typeof(MACD),
            new UIPropertyMetadata(
                (decimal)9,
                OnPropertyChanged));

        [Category("Markers Settings")]
        public decimal Period3 {
            get {
                return (decimal)GetValue(Period3Property);
            }

            set {
                SetValue(Period3Property, value);
            }
        }

        /// <summary>
        /// Selects which base-class helper averages the prices. The default, Normal, is the simple
        /// average.
        /// </summary>
        public static readonly DependencyProperty MACDTypeProperty = DependencyProperty.Register(
            "MACDType",
            typeof(MAType),
            typeof(MACD),
            new UIPropertyMetadata(
                MAType.Normal,
                        OnMACDTypePropertyChanged));

        [Category("Markers Settings")]
        public MAType MACDType {
            get {
                return (MAType)GetValue(MACDTypeProperty);
            }

            set {
                SetValue(MACDTypeProperty, value);
            }
        }

        private static void OnMACDTypePropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e) {
            (source as MACD).OnMACDTypeChanged((MAType)e.NewValue);
        }

        /// <summary>
        /// A new averaging type changes every row, so the whole series is recomputed before the
        /// panel redraws all layers.
        /// </summary>
        private void OnMACDTypeChanged(MAType value) {
            Update(true);
            Host.DrawAll(UpdateReason.PlotAreaInvalidated);
        }

        /// <summary>
        /// Brush of the signal line. Its default is null, so altPen keeps the default pen's brush
        /// until Color2 is assigned.
        /// </summary>
        public static readonly DependencyProperty Color2Property = DependencyProperty.Register(
                        "Color2",
                        typeof(SolidColorBrush),
                        typeof(MACD),
                        new UIPropertyMetadata(
                                null,
                OnColor2PropertyChanged));

        [Category("Markers Settings")]
        public SolidColorBrush Color2 {
            get {
                return (SolidColorBrush)GetValue(Color2Property);
            }

            set {
                SetValue(Color2Property, value);
            }
        }

        private static void OnColor2PropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e) {
            (source as MACD).OnColor2Changed((SolidColorBrush)e.NewValue);
        }

        /// <summary>
        /// Only the pen color changes here, so redrawing the default layer is enough and no values
        /// are recalculated.
        /// </summary>
        private void OnColor2Changed(SolidColorBrush value) {
            System.Drawing.Color newColor = value.Color.ToDrawingColor();
            altPen.Color = newColor;
            Host.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
        }

        /// <summary>
        /// Brush of the histogram columns, copied into histogramPen.
        /// </summary>
        public static readonly DependencyProperty Color3Property = DependencyProperty.Register(
            "Color3",
            typeof(SolidColorBrush),
            typeof(MACD),
            new UIPropertyMetadata(
                null,
            OnColor3PropertyChanged));

        [Category("Markers Settings")]
        public SolidColorBrush Color3 {
            get {
                return (SolidColorBrush)GetValue(Color3Property);
            }

            set {
                SetValue(Color3Property, value);
            }
        }

        private static void OnColor3PropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
            (source as MACD).OnColor3Changed((SolidColorBrush)e.NewValue);
        }

        private void OnColor3Changed(SolidColorBrush value) {
            System.Drawing.Color newColor = value.Color.ToDrawingColor();
            histogramPen.Color = newColor;
            Host.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
        }

        /// <summary>
        /// When this is false, DrawColumns and AddColumn skip the columns, but every row still
        /// holds its histogram value.
        /// </summary>
        public static readonly DependencyProperty IsHistogramVisibleProperty = DependencyProperty.Register(
            "IsHistogramVisible",
            typeof(bool),
            typeof(MACD),
            new UIPropertyMetadata(
                true,
                OnPropertyChanged));

        [Category("Markers Settings")]
        public bool IsHistogramVisible {
            get {
                return (bool)GetValue(IsHistogramVisibleProperty);
            }

            set {
                SetValue(IsHistogramVisibleProperty, value);
            }
        }

        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }

        /// <summary>
        /// Pens for the signal line and the histogram. The MACD line itself uses the base Pen (see
        /// GetDrawingPen).
        /// </summary>
        protected Pen altPen;
        protected Pen histogramPen;

        public MACD(ChartPanel host)
            : base(host) {
            Adapter = new PersistencyAdapter();
            // The three line types follow the order of each row's values: MACD, signal, histogram.
            InitLineTypes(new[] { SeriesLineType.MainSolid, SeriesLineType.ViceDash, SeriesLineType.Column });

            altPen = new Pen(defaultPen.Brush, BaseLineWidth);
            histogramPen = new Pen(defaultPen.Brush, BaseLineWidth);

            // Applies the stored defaults for this indicator type when such defaults exist.
            var previous = DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(c => c.Type == this.ToIndicatorType());
            if (previous != null) {
                BaseLineWidth = previous.BaseLineWidth;
                Color = previous.Color;
                Color2 = previous.Color2;
                Period = previous.Period;
                Period2 = previous.Period2;
                Period3 = previous.Period3;
                MACDType = previous.MACDType;
                IsHistogramVisible = previous.IsHistogramVisible;
            }
        }

        /// <summary>
        /// With periods 12, 26 and 9 this reads "12; 26; 9".
        /// </summary>
        protected override string GetBadgeInfoPeriods() {
            return string.Format(
                "{0}; {1}; {2}",
                Period.ToString(),
                Period2.ToString(),
                Period3.ToString());
        }

        /// <summary>
        /// Passing true rebuilds all rows. Passing false recomputes only the latest bar, which
        /// replaces the last row when the dates match and is appended otherwise. An empty source or
        /// any zero period returns before base.Update; after a historical clear, that leaves values
        /// empty.
        /// </summary>
        public override void Update(bool isHistoricalUpdate = true) {
            if (isHistoricalUpdate)
                values.Clear();
            OrderedStockDataCollection dataSource = ItemsSource;
            if (dataSource == null || dataSource.Count == 0 ||
                Period == (decimal)0 || Period2 == (decimal)0 ||
                Period3 == (decimal)0)
                return;

            if (isHistoricalUpdate) {
                values = CalculateAll(ItemsSource, Period, Period2, Period3, MACDType);
            } else {
                IndicatorData last = CalculateLast(ItemsSource, Period, Period2, Period3, MACDType);
                if (last != null) {
                    // A partial update on an empty values list appends its bar.
                    if (values.Count > 0 && last.DateTime == values[values.Count - 1].DateTime)
                        values[values.Count - 1] = last;
                    else
                        values.Add(last);
                }
            }

            base.Update(isHistoricalUpdate);
        }

        /// <summary>
        /// Builds one row per bar. A null or empty source, or any zero period, gives an empty list.
        /// </summary>
        public static List<IndicatorData> CalculateAll(OrderedStockDataCollection osd, decimal period,
            decimal period2, decimal period3, MAType macdType) {
            List<IndicatorData> result = new List<IndicatorData>();
            if (osd == null || osd.Count == 0 ||
                period == (decimal)0 || period2 == (decimal)0 || period3 == (decimal)0)
                return result;

            // Only closing prices feed the averages.
            List<decimal?> prices =
             (from item in osd
              select (decimal?)item.Close).ToList();

            List<decimal?> FirstMA = new List<decimal?>();
            List<decimal?> SecondMA = new List<decimal?>();

            switch (macdType) {
                case MAType.Normal:
                    FirstMA = CalculateMVA(period, prices);
                    SecondMA = CalculateMVA(period2, prices);
                    break;

                case MAType.Exponential:
                    FirstMA = CalculateEMA(period, prices);
                    SecondMA = CalculateEMA(period2, prices);
                    break;

                case MAType.Weighted:
                    FirstMA = CalculateWMA(period, prices);
                    SecondMA = CalculateWMA(period2, prices);
                    break;
            }

            // macd stays null until startFrom is reached, so early rows carry a null MACD value.
            decimal? macd = null;
            decimal startFrom = 1;

            // Simple and weighted averages need a full window of the longer period. Exponential
            // averages exist from bar 0, where both start at the 0 seed, so only bar 0 is skipped.
            // With periods 12 and 26 and the Normal type, output starts at index 26.
            if (macdType == MAType.Normal || macdType == MAType.Weighted)
                startFrom = Math.Max(period, period2);

            for (int i = 0; i < osd.Count; ++i) {
                if (i >= startFrom) {
                    // The result is always the shorter-period average minus the longer one,
                    // whichever property holds it. Equal periods give 0.
                    if (period < period2)
                        macd = FirstMA[i] - SecondMA[i];
                    else if (period > period2)
                        macd = SecondMA[i] - FirstMA[i];
                    else
                        macd = 0;
                }

                IndicatorSeries.AddValue(osd[i].Date, macd, result);
            }

            // Collects the histogram value of each row.
            List<decimal?> signalMVAList = new List<decimal?>();
            for (int i = 0; i < result.Count; ++i) {
                decimal? signalMVA = null;
                // The signal is null until period3 MACD values exist, and it is also null when any
                // MACD value in the window is null.
                if (i - period3 + 1 > -1) {
                    signalMVA = 0;
                    for (int j = (int)(i - period3 + 1); j < i + 1; ++j) {
                        signalMVA += result[j].Values[0];
                    }
                    signalMVA /= period3;
                }

                // Add sig MVA data into current data
                result[i].Values.Add(signalMVA);

                decimal? hist = null;
                // A histogram value exists only where both MACD and signal do.
                if (result[i].Values[0] != null && result[i].Values[1] != null) {
                    hist = result[i].Values[0] - result[i].Values[1];
                }

                signalMVAList.Add(hist);
            }

            // The histogram values become each row's third value, giving [MACD, signal,
            // histogram], the layout DrawBase reads at index 2.
            AddValues(signalMVAList, result);
            return result;
        }

        /// <summary>
        /// Recomputes only the newest bar, using a tail of closes that covers the longer average
        /// plus the signal window. With 100 bars and periods 12, 26 and 9, startIndex is 100 − 35 =
        /// 65, which gives 35 closes. Fewer bars return null.
        /// </summary>
        public static IndicatorData CalculateLast(OrderedStockDataCollection osd, decimal period,
            decimal period2, decimal period3, MAType macdType) {
            if (osd == null || osd.Count == 0 ||
                period == (decimal)0 || period2 == (decimal)0 || period3 == (decimal)0)
                return null;

            List<decimal?> prices = new List<decimal?>();
            int startIndex;
            if (period > period2)
                startIndex = (int)(osd.Count - (period + period3));
            else
                startIndex = (int)(osd.Count - (period2 + period3));

            if (startIndex < 0)
                return null;

            for (int i = startIndex; i < osd.Count; ++i) {
                prices.Add(osd[i].Close);
            }

            List<decimal?> FirstMA = new List<decimal?>();
            List<decimal?> SecondMA = new List<decimal?>();

            switch (macdType) {
                case MAType.Normal:
                    FirstMA = CalculateMVA(period, prices);
                    SecondMA = CalculateMVA(period2, prices);
                    break;

                case MAType.Exponential:
                    FirstMA = CalculateEMA(period, prices);
                    SecondMA = CalculateEMA(period2, prices);
                    break;

                case MAType.Weighted:
                    FirstMA = CalculateWMA(period, prices);
                    SecondMA = CalculateWMA(period2, prices);
                    break;
            }

            decimal? macd = null;
            List<decimal?> macdList = new List<decimal?>();
            // Bars where either average is null are dropped. With the Normal type and the 35
            // closes above, only indices 25 to 34 remain, 10 values.
            for (int i = 0; i < FirstMA.Count; ++i) {
                if (null != FirstMA[i] && null != SecondMA[i]) {
                    if (period < period2)
                        macd = FirstMA[i] - SecondMA[i];
                    else if (period > period2)
                        macd = SecondMA[i] - FirstMA[i];
                    else
                        macd = 0;

                    macdList.Add(macd);
                }
            }

            // The signal uses the last period3 MACD values. With 10 values and period3 9 it starts
            // at 1; fewer than period3 values return null.
            startIndex = (int)(macdList.Count - period3);
            if (startIndex < 0)
                return null;

            decimal sum = 0;
            for (int i = startIndex; i < macdList.Count; ++i) {
                if (macdList[i] != null)
                    sum += (decimal)macdList[i];
            }

            // Returns the same [MACD, signal, histogram] layout as CalculateAll, dated at the last
            // bar.
            decimal? signal = sum / period3;
            decimal? hist = macdList[macdList.Count - 1] - signal;
            return new IndicatorData(osd[osd.Count - 1].Date,
                new List<decimal?>{ macdList[macdList.Count - 1],
                    signal,
                    hist});
        }

        /// <summary>
        /// ViceDash (the signal line) draws with altPen, Column (the histogram) with histogramPen,
        /// and every other type with the base Pen.
        /// </summary>
        public override Pen GetDrawingPen(SeriesLineType lineType, int lineIdx) {
            switch (lineType) {
                case (SeriesLineType.ViceDash):
                    return altPen;

                case (SeriesLineType.Column):
                    return histogramPen;

                default:
                    return Pen;
            }
        }

        /// <summary>
        /// Fills one rectangle per visible bar, between the zero line and the histogram value. In
        /// the hitTestPen pass each rectangle grows by half a candle width on every side, so an
        /// 8-pixel column becomes 16 pixels wide.
        /// </summary>
        public override void DrawColumns(Graphics g, Pen currentPen, List<PointF> points) {
            base.DrawColumns(g, currentPen, points);
            if (IsHistogramVisible) {
                DrawBase((point, p, height, candleWidth) => {
                    float extraWidth = ReferenceEquals(currentPen, hitTestPen) ?
                        candleWidth / 2f :
                        0f;
                    // The left edge is the bar centre minus half the width. The top is the smaller
                    // Y of the value and zero points, because screen Y grows downward.
                    PointF newPoint = new PointF(point.X - candleWidth / 2f - extraWidth, 0);

                    newPoint.Y = (p.Y > point.Y ? point.Y : p.Y) - extraWidth;
                    g.FillRectangle(
                        currentPen.Brush,
                        newPoint.X,
                        newPoint.Y,
                        candleWidth + 2f * extraWidth,
                        height + 2f * extraWidth);
                });
            }
        }

        /// <summary>
        /// Adds the same rectangles to AreaPath, without the hit-test growth, when a path exists
        /// and the histogram is shown.
        /// </summary>
        protected override void AddColumn(List<PointF> points) {
            if (AreaPath != null && IsHistogramVisible)
                DrawBase((point, p, h, candleWidth) => {
                    if (p.Y > point.Y)
                        AreaPath.AddRectangle(new RectangleF(point.X - candleWidth / 2f, point.Y, candleWidth, h));
                    else
                        AreaPath.AddRectangle(new RectangleF(point.X - candleWidth / 2f, p.Y, candleWidth, h));
                });
        }

        /// <summary>
        /// Hands the action, for each visible histogram value, its screen point, the zero point,
        /// the column height and the column width.
        /// </summary>
        private void DrawBase(Action<PointF, PointF, float, float> action) {
            var mainAxis = Host.MainAxis;
            // The width is half the screen distance of one axis unit, with a minimum of 2 pixels;
            // 20 pixels per bar gives 10.
            float candleWidth = Math.Abs(mainAxis.ConvertToScreen(1) - mainAxis.ConvertToScreen(0)) / 2;
            if (candleWidth < 2)
                candleWidth = 2;

            // Takes one extra bar on each side of the viewport, clamped to the valid indices of
            // values.
            int begin = Math.Max(0, (int)mainAxis.ViewportMin - 1);
            int end = Math.Min((int)mainAxis.ViewportMax + 1, values.Count);

            // Index 2 holds each row's histogram value.
            int dimensionIndex = 2;
            for (int idx = begin; idx < end; idx++) {
                if (values[idx].Values[dimensionIndex] != null) {
                    PointF point = Host.GetScreenPoint(
                      values[idx].DateTime,
                    (float)values[idx].Values[dimensionIndex]);

                    // Screen point of the value 0. Both callers use only its Y, as the baseline
                    // the columns grow from.
                    PointF p = Host.GetScreenPoint(new DateTime(), 0);
                    float height = Math.Abs(p.Y - point.Y);

                    action(point, p, height, candleWidth);
                }
            }
        }

        /// <summary>
        /// Copies the current settings into the existing Adapter. CreateAdapter builds a separate
        /// adapter from the same fields and leaves Adapter unchanged.
        /// </summary>
        public override void UpdateAdapter() {
            Adapter.Type = this.ToIndicatorType();
            Adapter.ColorString = Color.Color.ToSerializableString();
            Adapter.ColorString2 = Color2.Color.ToSerializableString();
            Adapter.BaseLineWidth = BaseLineWidth;
            Adapter.Period = Period;
            Adapter.Period2 = Period2;
            Adapter.Period3 = Period3;
            Adapter.IsHistogramVisible = IsHistogramVisible;
            Adapter.MACDType = MACDType;
        }
        public PersistencyAdapter CreateAdapter() {
            return new PersistencyAdapter() {
                Type = this.ToIndicatorType(),
                ColorString = Color.Color.ToSerializableString(),
                ColorString2 = Color2.Color.ToSerializableString(),
                BaseLineWidth = BaseLineWidth,
                Period = Period,
                Period2 = Period2,
                Period3 = Period3,
                IsHistogramVisible = IsHistogramVisible,
                MACDType = MACDType
            };
        }

        public override void RestoreFromAdapter() {
            // Color2 keeps its current brush when no second color was stored. MACDType is assigned
            // last, so if it changes, its handler recalculates using the periods already restored.
            Color = new SolidColorBrush(Adapter.ColorString.ToColor());
            if (Adapter.ColorString2 != null)
                Color2 = new SolidColorBrush(Adapter.ColorString2.ToColor());
            BaseLineWidth = Adapter.BaseLineWidth;
            Period = Adapter.Period;
            Period2 = Adapter.Period2;
            Period3 = Adapter.Period3;
            IsHistogramVisible = Adapter.IsHistogramVisible;
            MACDType = Adapter.MACDType;
        }

        /// <summary>
        /// Gives this nested adapter a distinct XML type name. It adds the averaging type and the
        /// histogram flag to the three periods of its base.
        /// </summary>
        [XmlType(TypeName = "MACDPersistencyAdapter")]
        public class PersistencyAdapter: PersistencyAdapter3Period {
            [SerializationTarget]
            public MAType MACDType { get; set; }
            [SerializationTarget]
            public bool IsHistogramVisible { get; set; }
        }
    }
}
