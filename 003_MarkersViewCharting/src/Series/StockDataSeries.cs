/*
 * Draws open/high/low/close bars from the host's main-axis data as a line, candles, hollow
 * "advanced" candles or bar ticks, chosen by SeriesType. Dependency-property callbacks copy color,
 * frame and type changes into GDI+ brushes and ask the host to redraw, while LineWidth and
 * BaseLineWidth keep each other in step. Draw works out the visible index range from the viewport,
 * hands it to the matching drawer, then refreshes BadgeInfo, whose LastClose change moves the
 * panel's last-price level. Legend prices and Y extents come from the same data, and a nested
 * adapter holds the visual settings for persistence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;
using Markers.View.Charting.UserControls;
using Markers.Compatibility.Charting;

namespace Markers.View.Charting.Series
{
    /// <summary>
    /// Represent financial chart with candlesticks or bagrs drawing types.
    /// </summary>
    public class StockDataSeries : Series
    {
        public static readonly DependencyProperty SeriesTypeProperty =
        DependencyProperty.Register("SeriesType", typeof(SeriesType), typeof(StockDataSeries), new UIPropertyMetadata(SeriesType.Candle, OnSeriesTypePropertyChanged));

        [System.ComponentModel.Category("Markers Settings")]
        public SeriesType SeriesType
        {
            get { return (SeriesType)GetValue(SeriesTypeProperty); }
            set { SetValue(SeriesTypeProperty, value); }
        }

        private static void OnSeriesTypePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((source as StockDataSeries)).OnSeriesTypeChanged((SeriesType)e.NewValue);
        }

        private void OnSeriesTypeChanged(SeriesType value)
        {
            // Changing the drawing style only needs the plot area repainted; the data is
            // unchanged.
            Host.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
        }

        public static readonly DependencyProperty CandleColorPositiveProperty =
        DependencyProperty.Register("CandleColorPositive", typeof(SolidColorBrush), typeof(StockDataSeries), new UIPropertyMetadata(new SolidColorBrush(Colors.Green), OnCandleColorPositivePropertyChanged));

        [System.ComponentModel.Category("Markers Settings")]
        public SolidColorBrush CandleColorPositive
        {
            get { return (SolidColorBrush)GetValue(CandleColorPositiveProperty); }
            set { SetValue(CandleColorPositiveProperty, value); }
        }

        private static void OnCandleColorPositivePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((source as StockDataSeries)).OnCandleColorPositiveChanged((SolidColorBrush)e.NewValue);
        }

        /// <summary>
        /// The WPF brush is not used for painting directly. Its color is copied into the GDI+ brush
        /// that the candle and bar drawers use, and a null value leaves that brush as it was.
        /// </summary>
        private void OnCandleColorPositiveChanged(SolidColorBrush value)
        {
            if (value != null)
            {
                candleBrushPositive.Color = value.Color.ToDrawingColor();
                Host.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
            }
        }


        public static readonly DependencyProperty CandleColorNegativeProperty =
        DependencyProperty.Register("CandleColorNegative", typeof(SolidColorBrush), typeof(StockDataSeries), new UIPropertyMetadata(new SolidColorBrush(Colors.Red), OnCandleColorNegativePropertyChanged));

        /// <summary>
        /// These GDI+ brushes are what DrawCandle and DrawBars actually paint with. The CandleColor
        /// property callbacks keep them in step. Field initializers run before the base
        /// constructor, so the brushes already exist when the constructor assigns the default
        /// colors.
        /// </summary>
        protected System.Drawing.SolidBrush candleBrushPositive = new System.Drawing.SolidBrush(System.Drawing.Color.Green);
        protected System.Drawing.SolidBrush candleBrushNegative = new System.Drawing.SolidBrush(System.Drawing.Color.Red);

        [System.ComponentModel.Category("Markers Settings")]
        public SolidColorBrush CandleColorNegative
        {
            get { return (SolidColorBrush)GetValue(CandleColorNegativeProperty); }
            set { SetValue(CandleColorNegativeProperty, value); }
        }

        private static void OnCandleColorNegativePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((source as StockDataSeries)).OnCandleColorNegativeChanged((SolidColorBrush)e.NewValue);
        }

        /// <summary>
        /// This is the same as the positive color, except that it repaints through DrawAll instead
        /// of DrawDefaultLayer.
        /// </summary>
        private void OnCandleColorNegativeChanged(SolidColorBrush value)
        {
            if (value != null)
            {
                candleBrushNegative.Color = value.Color.ToDrawingColor();
                Host.DrawAll(UpdateReason.PlotAreaInvalidated);
            }
        }

        public static readonly DependencyProperty IsVisibleFrameProperty =
                    DependencyProperty.Register("IsVisibleFrame", typeof(bool), typeof(StockDataSeries), new UIPropertyMetadata(false, OnVisibleFramePropertyChanged));

        [System.ComponentModel.Category("Markers Settings")]
        public bool IsVisibleFrame
        {
            get { return (bool)GetValue(IsVisibleFrameProperty); }
            set { SetValue(IsVisibleFrameProperty, value); }
        }


        private static void OnVisibleFramePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((source as StockDataSeries)).OnVisibleFrameChanged((bool)e.NewValue);
        }

        private void OnVisibleFrameChanged(bool value)
        {
            Host.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
        }

        /// <summary>
        /// This hides the base LineWidth with an integer dependency property so it can be edited in
        /// the property grid. The real width lives in BaseLineWidth.
        /// </summary>
        public static new readonly DependencyProperty LineWidthProperty =
        DependencyProperty.Register("LineWidth", typeof(int), typeof(StockDataSeries), new UIPropertyMetadata(1, OnLineWidthPropertyChanged));

        [System.ComponentModel.Category("Markers Settings")]
        public new int LineWidth
        {
            get { return (int)GetValue(LineWidthProperty); }
            set { SetValue(LineWidthProperty, value); }
        }

        /// <summary>
        /// The integer value is widened to float and copied into BaseLineWidth only when it
        /// differs. The BaseLineWidth setter writes back to LineWidth only when the truncated value
        /// differs, so the two stop after one round trip instead of looping.
        /// </summary>
        private static void OnLineWidthPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            float width = (int)e.NewValue;
            StockDataSeries series = source as StockDataSeries;
            if (series.BaseLineWidth != width)
            {
                series.BaseLineWidth = width;
            }
        }

        /// <summary>
        /// Fractional widths are truncated when mirrored to LineWidth. For example, 2.7 gives
        /// LineWidth 2, while BaseLineWidth keeps 2.7.
        /// </summary>
        public override float BaseLineWidth
        {
            get
            {
                return base.BaseLineWidth;
            }
            set
            {
                base.BaseLineWidth = value;
                if (this.LineWidth != (int)value)
                    this.LineWidth = (int)value;
            }
        }


        /// <summary>
        /// This hides the base Adapter with the derived adapter type, which carries the
        /// series-specific settings.
        /// </summary>
        [Markers.Persistency.SerializationTarget]
        public new PersistencyAdapter Adapter { get; set; }
        public BadgeInfoItem BadgeInfo { get; protected set; }

        public StockDataSeries(ChartPanel host)
            : base(host)
        {
            // Each assignment below goes through a dependency property, so its change callback can
            // fire and request a redraw from the host during construction. The Color assignment
            // replaces the color chosen by the base constructor.
            Adapter = new PersistencyAdapter();
            this.Color = DefaultSettings.Instance.LineDiagramColor;
            this.LineWidth = DefaultSettings.Instance.LineDiagramWidth;
            CandleColorPositive = DefaultSettings.Instance.CandleUpColor;
            CandleColorNegative = DefaultSettings.Instance.CandleDownColor;
            IsVisibleFrame = DefaultSettings.Instance.IsVisibleCandleFrame;
            this.SeriesType = DefaultSettings.Instance.DefaultSeriesType;
            this.BadgeInfo = new BadgeInfoItem();
            // The handler reacts to LastClose, which UpdateBadgeInfoItem sets during every
            // non-empty Draw.
            BadgeInfo.PropertyChanged += BadgeInfo_PropertyChanged;
        }

        /// <summary>
        /// The cast means any series whose BadgeInfo receives a LastClose change must be hosted by
        /// a ComplexChartPanel.
        /// </summary>
        void BadgeInfo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LastClose")
            {
                ((ComplexChartPanel)Host).LastPriceLevel.Value = (float)BadgeInfo.LastClose;
            }
        }

        /// <summary>
        /// The four items are added in this order, and UpdateLegend relies on indexes 0 to 3 being
        /// Open, High, Low and Close.
        /// </summary>
        protected override void InitLegend()
        {
            this.legendItems.Add(new LegendItem() { Name = "Open" });
            this.legendItems.Add(new LegendItem() { Name = "High" });
            this.legendItems.Add(new LegendItem() { Name = "Low" });
            this.legendItems.Add(new LegendItem() { Name = "Close" });
        }

        /// <summary>
        /// Here valueX is used as an index into the bar data. Outside 0 to Count-1, every legend
        /// item shows the unknown-value text in the series color. Inside, the color compares this
        /// close with the previous bar's close. For example, 105 after 100 gives the positive
        /// color, and 100 after 100 gives the negative color because the test is strictly greater.
        /// The first bar compares with itself and takes the series color.
        /// </summary>
        internal override void UpdateLegend(int valueX)
        {
            var color = new SolidColorBrush();
            string price = UILabelFormats.UnknownValueToString;
            if (valueX < 0 || valueX >= ItemsSource.Count)
            {
                color.Color = Color.Color;
                foreach (var cur in legendItems)
                {
                    cur.Color = color;
                    cur.Price = price;
                }
            }
            else
            {
                StockDataItem sdi = ItemsSource[valueX];
                StockDataItem old = valueX - 1 >= 0 ? ItemsSource[valueX - 1] : sdi;
                legendItems[0].Price = sdi.Open.PricingFormat();
                legendItems[1].Price = sdi.High.PricingFormat();
                legendItems[2].Price = sdi.Low.PricingFormat();
                legendItems[3].Price = sdi.Close.PricingFormat();
                color.Color = sdi == old ? Color.Color : (sdi.Close > old.Close ? CandleColorPositive.Color : CandleColorNegative.Color);
                foreach (var cur in legendItems)
                {
                    cur.Color = color;
                }
            }
        }

        /// <summary>
        /// The previous bar, or the last bar itself when there is only one, gives the percentage
        /// change. For example, closes 100 then 110 compute (1.1 - 1) * 100 = 10, giving "+10.00%".
        /// Closes 100 then 90 give "-10.00%", and an unchanged close gives "0.00%" with no sign.
        /// When ignoreDates is true, the viewport start and end dates are left as they were.
        /// </summary>
        internal void UpdateBadgeInfoItem(bool ignoreDates)
        {
            OrderedStockDataCollection itemsSource = ItemsSource;
            if (itemsSource == null || itemsSource.Count == 0)
            {
                // An empty or missing source resets every badge field to a placeholder or zero.
                BadgeInfo.LastDate = "---";
                BadgeInfo.LastClose = 0.0m;
                BadgeInfo.LastOpen = 0.0m;
                BadgeInfo.LastHigh = 0.0m;
                BadgeInfo.LastLow = 0.0m;
                BadgeInfo.PriceChange = "---";
            }
            else
            {
                StockDataItem last = itemsSource.Last();
                StockDataItem older = itemsSource.Count > 1 ? itemsSource[itemsSource.Count - 2] : last;
                BadgeInfo.LastClose = last.Close;
                BadgeInfo.LastOpen = last.Open;
                BadgeInfo.LastHigh = last.High;
                BadgeInfo.LastLow = last.Low;
                // A bar stamped at hour zero shows only its date. Any other hour includes the
                // time.
                BadgeInfo.LastDate = last.Date.Hour == 0 ? last.Date.ToShortDateString() : last.Date.ToString();
                string value = UILabelFormats.UnknownValueToString;
                if (last != older)
                {
                    decimal temp = (last.Close / older.Close - 1) * 100;
                    value = (temp > 0 ? "+" : string.Empty) + (temp).ToString("F2") + "%";
                }
                BadgeInfo.PriceChange = value;
                BadgeInfo.ViewportMin = Host.MainAxis.ViewportMin;
                var items = GetVisibleItems().ToList();
                if (!(items.Count == 0 || ignoreDates))
                {
                    BadgeInfo.ViewportEndDate = items.Last().Date;
                    BadgeInfo.ViewportStartDate = items.First().Date;
                }
            }
        }
        /// <summary>
        /// The body width is 70% of the on-screen distance between two adjacent indexes, with a
        /// minimum of 2. For example, a 10-pixel spacing gives 7. The range extends one bar past
        /// each viewport edge so that partly visible bars are drawn. For example, ViewportMin 10.4,
        /// ViewportMax 50.7 and 45 items give start 9 and end 45.
        /// </summary>
        public override void Draw(System.Drawing.Graphics g, UpdateReason reason)
        {
            base.Draw(g, reason);

            var mainAxis = Host.MainAxis;
            if (mainAxis == null || ItemsSource == null || ItemsSource.Count == 0)
            {
                return;
            }
            float width = Math.Abs(mainAxis.ConvertToScreen(1) - mainAxis.ConvertToScreen(0)) * 0.7f;
            if (float.IsNaN(width) || width < 2)
            {
                width = 2;
            }
            int count = ItemsSource == null ? 0 : ItemsSource.Count;
            int start = Math.Max(0, (int)mainAxis.ViewportMin - 1);
            int end = Math.Min((int)mainAxis.ViewportMax + 1, count);
            switch (SeriesType)
            {
                case Charting.SeriesType.Line:
                    DrawLine(start, end, g);
                    break;
                case Charting.SeriesType.Candle:
                    DrawCandle(start, end, width, g);
                    break;
                case Charting.SeriesType.AdvancedCandle:
                    DrawCandle(start, end, width, g, true);
                    break;
                case Charting.SeriesType.BarChart:
                    DrawBars(start, end, width, g);
                    break;
                default:
                    break;
            }
            // Badge dates are not overwritten when the redraw comes from a jump to a date or from
            // freshly prepared data.
            UpdateBadgeInfoItem(reason == UpdateReason.ViewportChangedToDate || reason == UpdateReason.DataPrepared);
        }

        /// <summary>
        /// Closes are joined in index order. Fewer than two points draw nothing, because DrawLines
        /// needs at least two.
        /// </summary>
        private void DrawLine(int start, int end, System.Drawing.Graphics g)
        {
            List<System.Drawing.PointF> points = new List<System.Drawing.PointF>();
            for (int i = start; i < end; i++)
            {
                StockDataItem sdi = ItemsSource[i];
                points.Add(Host.GetScreenPoint(sdi.Date, (float)sdi.Close));
            }
            if (points.Count > 1)
            {
                g.DrawLines(this.Pen, points.ToArray());
            }
        }

        /// <summary>
        /// In strategy mode, set when the host's strategy asks for candle coloring and has open
        /// long or short items, each candle takes the color of the position in effect. Otherwise
        /// plain candles are colored by close against open. Advanced candles are hollow when rising
        /// and colored by close against the previous close.
        /// </summary>
        private void DrawCandle(int start, int end, float candleWidth, System.Drawing.Graphics g, bool isAdvanced = false)
        {
            System.Drawing.RectangleF r;
            System.Drawing.SolidBrush brush;
            System.Drawing.Brush frameBrush;
            System.Drawing.SolidBrush whiteBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White);
            // Advanced mode reads the previous bar's close, so index 0 is skipped to keep i - 1
            // valid.
            if (isAdvanced && start == 0)
                start = 1;
            Core.Trading.Strategy strategy = null;
            bool isDrawStrategyCandle = false;
            if (Host is ComplexChartPanel)
            {
                strategy = (Host as ComplexChartPanel).Strategy;
            }
            Base.Enums.StrategyStatus last = Base.Enums.StrategyStatus.Lack;
            if (strategy != null && strategy.IsDrawCandle)
            {
                if (strategy.LongOpenStrategyItems.Count != 0 || strategy.ShortOpenStrategyItems.Count != 0)
                {
                    isDrawStrategyCandle = true;
                    // This scans backwards from just before the visible range to the nearest bar
                    // that has trades. It uses the status of that bar's last trade, so the first
                    // visible candles continue the position already open.
                    if (start > 0)
                    {
                        for (int i = start - 1; i > -1; i--)
                        {
                            DateTime d = ItemsSource[i].Date;
                            var items = strategy.Trades.Where(t => t.StockDataItem.Date == d).ToList();
                            if (items.Count > 0)
                            {
                                Base.Enums.StrategyStatus s = items.Last().Status;
                                switch (s)
                                {
                                    case Base.Enums.StrategyStatus.OpenShort:
                                        last = Base.Enums.StrategyStatus.OpenShort;
                                        break;
                                    case Base.Enums.StrategyStatus.OpenLong:
                                        last = Base.Enums.StrategyStatus.OpenLong;
                                        break;
                                    default:
                                        last = Base.Enums.StrategyStatus.Lack;
                                        break;
                                }
                                break;
                            }
                        }
                    }
                }
            }
            // Bars whose X position is NaN or infinite are skipped.
            for (int i = start; i < end; i++)
            {
                StockDataItem sdi = ItemsSource[i];
                CandlePosition p = GetCandlePosition(sdi);
                if (float.IsNaN(p.X) || float.IsInfinity(p.X))
                {
                    continue;
                }
                bool isGrowth = sdi.Close > sdi.Open;
                float height = Math.Abs(p.Close - p.Open);
                // The body is at least one pixel tall, so a bar whose open equals its close still
                // shows. Its top edge is the close for a rising bar and the open otherwise.
                if (height < 1)
                {
                    height = 1;
                }
                r = new System.Drawing.RectangleF(p.X - candleWidth / 2, isGrowth ? p.Close : p.Open, candleWidth, height);

                // Each bar that has trades updates the running status from its last trade, and the
                // status carries forward to later bars. Bars past the strategy's EndId always use
                // the no-position color.
                if (isDrawStrategyCandle)
                {
                    DateTime d = ItemsSource[i].Date;
                    var items = strategy.Trades.Where(t => t.StockDataItem.Date == d).ToList();
                    if (items.Count > 0)
                    {
                        Base.Enums.StrategyStatus s = items.Last().Status;
                        switch (s)
                        {
                            case Base.Enums.StrategyStatus.OpenShort:
                                last = Base.Enums.StrategyStatus.OpenShort;
                                break;
                            case Base.Enums.StrategyStatus.OpenLong:
                                last = Base.Enums.StrategyStatus.OpenLong;
                                break;
                            default:
                                last = Base.Enums.StrategyStatus.Lack;
                                break;
                        }
                    }
                    if (i > strategy.EndId)
                    {
                        brush = new System.Drawing.SolidBrush(strategy.PositionWithoutCandleColor.Color.ToDrawingColor());
                    }
                    else
                    {
                        switch (last)
                        {
                            case Base.Enums.StrategyStatus.Lack:
                                brush = new System.Drawing.SolidBrush(strategy.PositionWithoutCandleColor.Color.ToDrawingColor());
                                break;
                            case Base.Enums.StrategyStatus.OpenLong:
                                brush = new System.Drawing.SolidBrush(strategy.OpenLongCandleColor.Color.ToDrawingColor());
                                break;
                            default:
                                brush = new System.Drawing.SolidBrush(strategy.OpenShortCandleColor.Color.ToDrawingColor());
                                break;
                        }
                    }
                    frameBrush = this.Pen.Brush;
                }
                else if (isAdvanced)
                {
                    // An equal close counts as growth. For example, open 10, close 12 and previous
                    // close 11 give a white body with a positive frame. Open 12, close 10 and
                    // previous close 11 give a body and frame in the negative color.
                    bool isPriceGrowth = sdi.Close >= ItemsSource[i - 1].Close;
                    brush = sdi.Close > sdi.Open ? whiteBrush : isPriceGrowth ? candleBrushPositive : candleBrushNegative;
                    frameBrush = isPriceGrowth ? candleBrushPositive : candleBrushNegative;
                }
                else
                {
                    brush = isGrowth ? candleBrushPositive : candleBrushNegative;
                    frameBrush = this.Pen.Brush;
                }
                System.Drawing.Pen p1;
                // The frame brush is used for the wick and outline only when frames are on or the
                // candle is advanced, and never in strategy mode. Otherwise the wick uses the fill
                // brush and no outline is drawn.
                if ((IsVisibleFrame || isAdvanced) && !isDrawStrategyCandle)
                    p1 = new System.Drawing.Pen(frameBrush);
                else
                    p1 = new System.Drawing.Pen(brush);
                g.DrawLine(p1, p.X, p.High, p.X, p.Low);
                g.FillRectangle(brush, r);
                if (r.Height == 0)
                {
                    g.DrawLine(p1, r.Left, r.Top, r.Right, r.Top);
                }
                else
                {
                    if ((IsVisibleFrame || isAdvanced) && !isDrawStrategyCandle)
                    {
                        g.DrawRectangle(p1, r.Left, r.Top, r.Width, r.Height);
                    }
                }
            }
        }

        /// <summary>
        /// Recursive binary search between start and end inclusive. It expects items sorted by
        /// their bar date in ascending order, and returns the index of a trade on that date or -1
        /// once the range is empty.
        /// </summary>
        private static int TradeSearch(List<Core.Trading.TradeItem> items, DateTime date, int start, int end)
        {
            if (end < start)
                return -1;
            int mid = (start + end) / 2;
            if (items[mid].StockDataItem.Date == date)
            {
                return mid;
            }
            else
            {
                if (date < items[mid].StockDataItem.Date)
                    return TradeSearch(items, date, start, mid - 1);
                else
                    return TradeSearch(items, date, mid + 1, end);
            }
        }

        /// <summary>
        /// Screen coordinates of one bar: X is the horizontal center, and the other fields are the
        /// vertical positions of the four prices.
        /// </summary>
        public struct CandlePosition
        {
            public float X { get; set; }
            public float Open { get; set; }
            public float Close { get; set; }
            public float Low { get; set; }
            public float High { get; set; }
        }


        /// <summary>
        /// Each bar is a vertical high-low line with an open tick reaching candleWidth to the left
        /// and a close tick reaching candleWidth to the right. The pen's brush is switched per bar
        /// from the comparison of close with open.
        /// </summary>
        private void DrawBars(int start, int end, float candleWidth, System.Drawing.Graphics g)
        {
            System.Drawing.Pen p = new System.Drawing.Pen(this.Pen.Brush);
            foreach (var item in GetCandlePositions(start, end))
            {
                p.Brush = item.Close > item.Open ? candleBrushNegative : candleBrushPositive;
                g.DrawLine(p, new System.Drawing.PointF(item.X, item.High), new System.Drawing.PointF(item.X, item.Low));
                g.DrawLine(p, new System.Drawing.PointF(item.X - candleWidth, item.Open), new System.Drawing.PointF(item.X, item.Open));
                g.DrawLine(p, new System.Drawing.PointF(item.X + candleWidth, item.Close), new System.Drawing.PointF(item.X, item.Close));
            }
        }

        /// <summary>
        /// The positions are collected into a list over the half-open range start to end. They come
        /// from the host's candle mapping, the same as GetCandlePosition.
        /// </summary>
        private IEnumerable<CandlePosition> GetCandlePositions(int start, int end)
        {
            var result = new List<CandlePosition>();
            for (int i = start; i < end; i++)
            {
                StockDataItem sdi = ItemsSource[i];
                CandlePosition p = Host.GetScreenPointForCandle(sdi.Date, (float)sdi.Open, (float)sdi.Close, (float)sdi.Low, (float)sdi.High);
                result.Add(p);
            }
            return result;
        }

        private CandlePosition GetCandlePosition(StockDataItem sdi)
        {
            return Host.GetScreenPointForCandle(sdi.Date, (float)sdi.Open, (float)sdi.Close, (float)sdi.Low, (float)sdi.High);
        }

        /// <summary>
        /// This covers all data, not only the visible part. Enumerable.Min throws on an empty
        /// decimal sequence, so the source must hold at least one bar.
        /// </summary>
        public override decimal GetMinYValue()
        {
            return ItemsSource.Min(stockData => stockData.Low);
        }

        public override decimal GetMaxYValue()
        {
            return ItemsSource.Max(stockData => stockData.High);
        }

        /// <summary>
        /// An empty visible range, or any other failure while reading it, yields 0.0 instead of an
        /// exception.
        /// </summary>
        public override double GetVisibleMinYValue()
        {
            try
            {
                return (double)GetVisibleItems().Min(stockData => stockData.Low);
            }
            catch
            {
                return 0.0;
            }
        }

        public override double GetVisibleMaxYValue()
        {
            try
            {
                return (double)GetVisibleItems().Max(stockData => stockData.High);
            }
            catch
            {
                return 0.0;
            }
        }

        public decimal GetVolumeMaxValue()
        {
            return ItemsSource.Max(stockData => stockData.Volume);
        }

        /// <summary>
        /// The start index is the rounded viewport minimum, clamped to 0. The count is shrunk by
        /// any negative start and then taken plus one, to include the bar at the right edge. For
        /// example, ViewportMin -3.2 and size 20 give start 0 and count 17, so 18 items.
        /// ViewportMin 10.6 and size 20 skip 11 and take 21.
        /// </summary>
        protected IEnumerable<StockDataItem> GetVisibleItems()
        {
            int mvd = (int)Host.MainAxis.MaxViewPortDistance;
            int tempStart = (int)Math.Round(Host.MainAxis.ViewportMin, 0);
            int start = Math.Max(tempStart, 0);
            int count = (int)Math.Round(Host.MainAxis.ViewportSize) + (tempStart < 0 ? tempStart : 0);
            return ItemsSource.Skip(start).Take(count + 1);
        }

        protected override void AddDrawElement()
        {
        }

        /// <summary>
        /// This writes the current settings into the existing Adapter, creating one if needed,
        /// whereas CreateAdapter returns a new instance and leaves Adapter untouched. Colors are
        /// stored as serializable strings.
        /// </summary>
        public override void UpdateAdapter()
        {
            if (Adapter == null)
            {
                Adapter = new PersistencyAdapter();
            }
            Adapter.SeriesType = SeriesType;
            Adapter.ColorString = Color.Color.ToSerializableString();
            Adapter.BaseLineWidth = BaseLineWidth;
            Adapter.CandleColorNegative = CandleColorNegative.Color.ToSerializableString();
            Adapter.CandleColorPositive = CandleColorPositive.Color.ToSerializableString();
            Adapter.IsVisibleFrame = IsVisibleFrame;
        }

        public PersistencyAdapter CreateAdapter()
        {
            PersistencyAdapter adapter = new PersistencyAdapter
            {
                SeriesType = this.SeriesType,
                ColorString = Color.Color.ToSerializableString(),
                BaseLineWidth = this.BaseLineWidth,
                CandleColorNegative = this.CandleColorNegative.Color.ToSerializableString(),
                CandleColorPositive = this.CandleColorPositive.Color.ToSerializableString(),
                IsVisibleFrame = this.IsVisibleFrame
            };
            return adapter;
        }

        /// <summary>
        /// Each assignment goes through the normal setters, so change callbacks repaint and update
        /// the GDI+ brushes. Setting BaseLineWidth also updates LineWidth. A null Adapter leaves
        /// the settings unchanged.
        /// </summary>
        public override void RestoreFromAdapter()
        {
            if (Adapter != null)
            {
                SeriesType = Adapter.SeriesType;
                Color = new SolidColorBrush(Adapter.ColorString.ToColor());
                BaseLineWidth = Adapter.BaseLineWidth;
                CandleColorNegative = new SolidColorBrush(Adapter.CandleColorNegative.ToColor());
                CandleColorPositive = new SolidColorBrush(Adapter.CandleColorPositive.ToColor());
                IsVisibleFrame = Adapter.IsVisibleFrame;
            }
        }

        /// <summary>
        /// The XML type name keeps this nested class distinct from the base
        /// ChartElement.PersistencyAdapter, which has the same simple name.
        /// </summary>
        [System.Xml.Serialization.XmlType(TypeName = "StockDataSeriesAdapter")]
        public class PersistencyAdapter : ChartElement.PersistencyAdapter
        {
            [Markers.Persistency.SerializationTarget]
            public SeriesType SeriesType { get; set; }
            [Markers.Persistency.SerializationTarget]
            public string CandleColorPositive { get; set; }
            [Markers.Persistency.SerializationTarget]
            public string CandleColorNegative { get; set; }
            [Markers.Persistency.SerializationTarget]
            public bool IsVisibleFrame { get; set; }
        }
    }
}
