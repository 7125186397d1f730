/*
 * Implements a price chart panel that owns one StockDataSeries plus any number of indicator
 * series, draws them together with chart drawings, a strategy overlay and a last-price line, and
 * saves and restores all of it through an XML-serializable adapter. The constructor puts the price
 * series first in both the series list and ChartElements. AddIndicator, RemoveIndicator and
 * RemoveAllIndicator then keep three collections in step: the series list, ChartElements and the
 * Legend. The series list drives legend updates on pointer moves and the Y range scan, while
 * ChartElements drives drawing and persistence. UpdateAdapter refreshes the shared Adapter in
 * place from live elements, CreateAdapter builds a detached snapshot, and RestoreFromAdapter
 * rebuilds elements from whatever Adapter currently holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Xml.Serialization;
using Markers.Base;
using Markers.View.Charting.Drawings;
using System.ComponentModel;
using Markers.Compatibility.Charting;
using Markers.View.Charting.Indicators;
using Markers.View.Charting.Core.Trading;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Series;
using Markers.Persistency;

namespace Markers.View.Charting.Panels
{
    /// <summary>
    /// Gets drawing, axis and selection handling from ChartPanel and exposes its saved state as the
    /// nested PersistencyAdapter through IPersistencyAdapterProvider.
    /// </summary>
    public class ComplexChartPanel : ChartPanel, IPersistencyAdapterProvider<ComplexChartPanel.PersistencyAdapter>
    {
        /// <summary>
        /// Horizontal marker at the last price, created in the constructor with this panel as
        /// owner. DrawLastPriceLevel draws it when it is visible, and both adapter methods save it.
        /// </summary>
        public LastPriceLevel LastPriceLevel;

        /// <summary>
        /// Live adapter that UpdateAdapter fills and RestoreFromAdapter reads. The constructor
        /// assigns a fresh, empty one, so saved state takes effect only after a filled adapter is
        /// set here and RestoreFromAdapter is called.
        /// </summary>
        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }

        //StockDataSeries Property
        public static readonly DependencyProperty StockDataSeriesProperty = DependencyProperty.Register("StockDataSeries", typeof(StockDataSeries), typeof(ComplexChartPanel), new UIPropertyMetadata(null));

        /// <summary>
        /// Category groups these settings under one heading in property grids. The wrapper only
        /// reads and writes the dependency property, so bindings and direct SetValue calls see the
        /// same value.
        /// </summary>
        [Category("Markers Settings")]
        public StockDataSeries StockDataSeries
        {
            get { return (StockDataSeries)GetValue(StockDataSeriesProperty); }
            set { SetValue(StockDataSeriesProperty, value); }
        }

        //CurrentIntervalName Property
        public static readonly DependencyProperty CurrentIntervalNameProperty = DependencyProperty.Register("CurrentIntervalName", typeof(string), typeof(ComplexChartPanel), new UIPropertyMetadata(null));

        [Category("Markers Settings")]
        public string CurrentIntervalName
        {
            get { return (string)GetValue(CurrentIntervalNameProperty); }
            set { SetValue(CurrentIntervalNameProperty, value); }
        }

        //CurrentInterval Property
        public static readonly DependencyProperty CurrentIntervalProperty = DependencyProperty.Register("CurrentInterval", typeof(Interval), typeof(ComplexChartPanel), new UIPropertyMetadata(null));

        [Category("Markers Settings")]
        public Interval CurrentInterval
        {
            get { return (Interval)GetValue(CurrentIntervalProperty); }
            set { SetValue(CurrentIntervalProperty, value); }
        }

        /// <summary>
        /// Fills a newly attached legend with the items of every entry in the series list, so the
        /// price series and any indicators appear at once. Nothing is removed from oldValue here,
        /// and a null newValue adds nothing.
        /// </summary>
        protected override void OnLegendChanged(Markers.View.Charting.Legend oldValue, Markers.View.Charting.Legend newValue)
        {
            if (newValue != null)
            {
                foreach (var series in this.series)
                {
                    newValue.AddItems(series.LegendItems);
                }
            }
        }


        //ActiveTicker Property
        public static readonly DependencyProperty ActiveTickerProperty = DependencyProperty.Register("ActiveTicker", typeof(TickerItem), typeof(ChartPanel), new UIPropertyMetadata(null));

        [Category("Markers Settings")]
        public TickerItem ActiveTicker
        {
            get { return (TickerItem)GetValue(ActiveTickerProperty); }
            set { SetValue(ActiveTickerProperty, value); }
        }

        //Strategy Property
        public static readonly DependencyProperty StrategyProperty = DependencyProperty.Register("Strategy", typeof(Strategy), typeof(ComplexChartPanel), new UIPropertyMetadata(null));
        [Category("Markers Settings")]
        public Strategy Strategy
        {
            get { return (Strategy) GetValue(StrategyProperty); }
            set { SetValue(StrategyProperty, value); }
        }

        //LastTrade Property
        public static readonly DependencyProperty LastTradeProperty = DependencyProperty.Register("LastTrade", typeof (StockTrade), typeof (ComplexChartPanel), new PropertyMetadata(null));

        [Category("Markers Settings")]
        public StockTrade LastTrade
        {
            get { return (StockTrade) GetValue(LastTradeProperty); }
            set { SetValue(LastTradeProperty, value); }
        }

        public bool IsTickerDiff { get; set; } 
        
        //Series list
        protected List<Series.Series> series = new List<Series.Series>();

        /// <summary>
        /// Palette for new indicators, handed out in order by GetSeriesColor. With 11 entries, the
        /// twelfth indicator reuses the first color.
        /// </summary>
        private Color[] defaultSeriesColors = new Color[]{Colors.Red, Colors.Blue, Colors.Green, Colors.Gray, Colors.Purple, Colors.Yellow, Colors.Black, Colors.Cyan, Colors.Brown, Colors.LightGray, Colors.Magenta};

        /// <summary>
        /// InitDataSeries runs first so StockDataSeries exists before anything else is set up. The
        /// fresh Adapter holds no saved state.
        /// </summary>
        public ComplexChartPanel()
            : base()
        {
            InitDataSeries();
            Adapter = new PersistencyAdapter();
            LastPriceLevel = new LastPriceLevel(this);
            MouseDown += new System.Windows.Input.MouseButtonEventHandler(Panel_MouseDown);
            MouseMove += new MouseEventHandler(Panel_MouseMove);
        }

        /// <summary>
        /// Creates the price series and puts it both in the series list and at index 0 of
        /// ChartElements. DrawContent therefore visits it before elements added later, and the
        /// strategy overlay drawn right after it sits beneath them.
        /// </summary>
        private void InitDataSeries()
        {
            //1. StockData serie
            StockDataSeries = new StockDataSeries(this);
            series.Add(StockDataSeries);
            InsertChartElement(0, StockDataSeries);
        }

        /// <summary>
        /// Builds an indicator of the requested type with the next palette color, applies settings
        /// where supported, and wires the indicator into the panel. Returns false only when type
        /// matches no case, leaving the panel unchanged. Pivot and ZigZag skip GetDefaultSettings
        /// here, so they keep their constructor defaults and palette color even when settings is
        /// given.
        /// </summary>
        public bool AddIndicator(IndicatorType type, Markers.View.Charting.UserControls.IndicatorDefaultSettings settings)
        {
            IndicatorSeries newIndicator = null;
            switch (type)
            {
                case IndicatorType.MVA:
                    newIndicator = new MVA(this, new SolidColorBrush(GetSeriesColor()));
                    GetDefaultSettings(settings, newIndicator);
                    break;
                case IndicatorType.EMA:
                    newIndicator = new EMA(this, new SolidColorBrush(GetSeriesColor()));
                    GetDefaultSettings(settings, newIndicator);
                    break;
                case IndicatorType.WMA:
                    newIndicator = new WMA(this, new SolidColorBrush(GetSeriesColor()));
                    GetDefaultSettings(settings, newIndicator);
                    break;
                case IndicatorType.Bollinger:
                    newIndicator = new Bollinger(this, new SolidColorBrush(GetSeriesColor()));
                    GetDefaultSettings(settings, newIndicator);
                    break;
                case IndicatorType.SAR:
                    newIndicator = new SAR(this, new SolidColorBrush(GetSeriesColor()));
                    GetDefaultSettings(settings, newIndicator);
                    break;
                case IndicatorType.HighestHigh:
                    newIndicator = new HighestHigh(this, new SolidColorBrush(GetSeriesColor()));
                    GetDefaultSettings(settings, newIndicator);
                    break;
                case IndicatorType.LowestLow:
                    newIndicator = new LowestLow(this, new SolidColorBrush(GetSeriesColor()));
                    GetDefaultSettings(settings, newIndicator);
                    break;
                case IndicatorType.Pivot:
                    newIndicator = new Pivot(this, new SolidColorBrush(GetSeriesColor()));
                    break;
                case IndicatorType.ZigZag:
                    newIndicator = new ZigZag(this, new SolidColorBrush(GetSeriesColor()));
                    break;
                // Unknown types create nothing and do not consume a palette color, because
                // GetSeriesColor is only called inside matched cases.
                default:
                    break;
            }
            if (newIndicator == null)
            {
                return false;
            }

            // The new indicator starts selected. It goes into the series list for legend and range
            // updates, into ChartElements for drawing and saving, and into the Legend.
            // RemoveIndicator undoes the same three steps.
            newIndicator.IsSelected = true;
            this.series.Add(newIndicator);
            this.AddChartElement(newIndicator);
            Legend.AddItems(newIndicator.LegendItems);
            // The secondary axis source is flagged as invalidated only while auto focus is on, so
            // the axis can recompute its range with the new series included.
            if (SecondaryAxis.IsAutoFocusEnabled)
            {
                SecondaryAxis.IsSourceInvalidated = true;
            }
            // Computes the indicator over the full history, passing true, before the redraw, so
            // the first paint already has its values.
            newIndicator.Update(true);
            DrawAll(UpdateReason.PlotAreaInvalidated);
            return true;
        }

        /// <summary>
        /// Copies width, color and periods from settings onto the indicator, choosing the target
        /// class from ToIndicatorType. Null settings leave everything as constructed. The three
        /// moving-average types share the MASeries properties, with MVASource stored as MVAType.
        /// Bollinger, SAR and ZigZag also take Period2, while HighestHigh and LowestLow take only
        /// Period. Pivot and unlisted types are left unchanged.
        /// </summary>
        private void GetDefaultSettings(Markers.View.Charting.UserControls.IndicatorDefaultSettings settings, IndicatorSeries indicator)
        {
            if(settings != null)
            {
                switch (indicator.ToIndicatorType())
                {
                    case IndicatorType.Pivot:
                        break;
                    case IndicatorType.MVA:
                    case IndicatorType.WMA:
                    case IndicatorType.EMA:
                        ((Markers.View.Charting.Indicators.MASeries)indicator as Markers.View.Charting.Indicators.MASeries).BaseLineWidth = (float)settings.BaseLineWidth;
                        ((Markers.View.Charting.Indicators.MASeries)indicator as Markers.View.Charting.Indicators.MASeries).Color = settings.Color;
                        ((Markers.View.Charting.Indicators.MASeries)indicator as Markers.View.Charting.Indicators.MASeries).Period = settings.Period;
                        ((Markers.View.Charting.Indicators.MASeries)indicator as Markers.View.Charting.Indicators.MASeries).MVAType = settings.MVASource;
                        break;
                    case IndicatorType.Bollinger:
                        ((Markers.View.Charting.Indicators.Bollinger)indicator as Markers.View.Charting.Indicators.Bollinger).BaseLineWidth = settings.BaseLineWidth;
                        ((Markers.View.Charting.Indicators.Bollinger)indicator as Markers.View.Charting.Indicators.Bollinger).Color = settings.Color;
                        ((Markers.View.Charting.Indicators.Bollinger)indicator as Markers.View.Charting.Indicators.Bollinger).Period = settings.Period;
                        ((Markers.View.Charting.Indicators.Bollinger)indicator as Markers.View.Charting.Indicators.Bollinger).Period2 = settings.Period2;
                        break;
                    case IndicatorType.SAR:
                        ((Markers.View.Charting.Indicators.SAR)indicator as Markers.View.Charting.Indicators.SAR).BaseLineWidth = settings.BaseLineWidth;
                        ((Markers.View.Charting.Indicators.SAR)indicator as Markers.View.Charting.Indicators.SAR).Color = settings.Color;
                        ((Markers.View.Charting.Indicators.SAR)indicator as Markers.View.Charting.Indicators.SAR).Period = settings.Period;
                        ((Markers.View.Charting.Indicators.SAR)indicator as Markers.View.Charting.Indicators.SAR).Period2 = settings.Period2;
                        break;
                    case IndicatorType.HighestHigh:
                        ((Markers.View.Charting.Indicators.HighestHigh)indicator as Markers.View.Charting.Indicators.HighestHigh).BaseLineWidth = settings.BaseLineWidth;
                        ((Markers.View.Charting.Indicators.HighestHigh)indicator as Markers.View.Charting.Indicators.HighestHigh).Color = settings.Color;
                        ((Markers.View.Charting.Indicators.HighestHigh)indicator as Markers.View.Charting.Indicators.HighestHigh).Period = settings.Period;
                        break;
                    case IndicatorType.LowestLow:
                        ((Markers.View.Charting.Indicators.LowestLow)indicator as Markers.View.Charting.Indicators.LowestLow).BaseLineWidth = settings.BaseLineWidth;
                        ((Markers.View.Charting.Indicators.LowestLow)indicator as Markers.View.Charting.Indicators.LowestLow).Color = settings.Color;
                        ((Markers.View.Charting.Indicators.LowestLow)indicator as Markers.View.Charting.Indicators.LowestLow).Period = settings.Period;
                        break;
                    case IndicatorType.ZigZag:
                        ((Markers.View.Charting.Indicators.ZigZag)indicator as Markers.View.Charting.Indicators.ZigZag).BaseLineWidth = settings.BaseLineWidth;
                        ((Markers.View.Charting.Indicators.ZigZag)indicator as Markers.View.Charting.Indicators.ZigZag).Color = settings.Color;
                        ((Markers.View.Charting.Indicators.ZigZag)indicator as Markers.View.Charting.Indicators.ZigZag).Period = settings.Period;
                        ((Markers.View.Charting.Indicators.ZigZag)indicator as Markers.View.Charting.Indicators.ZigZag).Period2 = settings.Period2;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Reverses AddIndicator: takes the indicator out of ChartElements, the series list and the
        /// Legend, then redraws the plot area. The axis source is flagged only while auto focus is
        /// on.
        /// </summary>
        public void RemoveIndicator(IndicatorSeries indicator)
        {
            this.RemoveChartElement(indicator);
            this.series.Remove(indicator);
            this.Legend.RemoveItems(indicator.LegendItems);
            if (SecondaryAxis.IsAutoFocusEnabled)
            {
                SecondaryAxis.IsSourceInvalidated = true;
            }
            DrawAll(UpdateReason.PlotAreaInvalidated);
        }

        /// <summary>
        /// Removes every IndicatorSeries in ChartElements the same way RemoveIndicator does, but
        /// redraws only once at the end. Drawings and the price series stay.
        /// </summary>
        public void RemoveAllIndicator()
        {
            // Walks from the end so that removing an entry, if it shifts later positions in
            // ChartElements, never makes the loop skip one. With indicators at indices 1 to 3, the
            // loop visits 3, 2, 1.
            for (int i = ChartElements.Count - 1; i > -1; i--)
            {
                if (ChartElements[i] is Markers.View.Charting.Series.IndicatorSeries)
                {
                    var indicator = ChartElements[i] as Markers.View.Charting.Series.IndicatorSeries;
                    this.RemoveChartElement(indicator);
                    this.series.Remove(indicator);
                    this.Legend.RemoveItems(indicator.LegendItems);                    
                }
            }
            if (SecondaryAxis.IsAutoFocusEnabled)
            {
                SecondaryAxis.IsSourceInvalidated = true;
            }
            DrawAll(UpdateReason.PlotAreaInvalidated);
        }

        /// <summary>
        /// Position of the next palette color. It only advances and wraps; removing indicators does
        /// not rewind it.
        /// </summary>
        private int lastColorIdx = 0;

        /// <summary>
        /// Round robin over defaultSeriesColors: the index resets to 0 once it reaches the array
        /// length, then is post-incremented. With 11 colors, successive calls return indices 0
        /// through 10, then 0 again.
        /// </summary>
        private Color GetSeriesColor()
        {
            if (lastColorIdx >= defaultSeriesColors.Length)
            {
                lastColorIdx = 0;
            }
            return defaultSeriesColors[lastColorIdx++];
        }

        private void Panel_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Panel_MouseMove(object sender, MouseEventArgs e)
        {
            
        }

        /// <summary>
        /// Delete on a selected indicator removes it. Selection and hover are cleared first so the
        /// panel no longer holds the removed element as selected or hovered. Other selected
        /// elements, such as drawings, get only the base handling.
        /// </summary>
        public override void BasePanelKeyUp(System.Windows.Input.KeyEventArgs e)
        {
            base.BasePanelKeyUp(e);
            if (e.Key == Key.Delete)
            {
                if (SelectedElement != null && SelectedElement is IndicatorSeries)
                {
                    var indicator = SelectedElement as IndicatorSeries;
                    SelectedElement.IsSelected = false;
                    HoveredElement = null;
                    RemoveIndicator(indicator);
                }
            }
        }

        #region Legend
        /// <summary>
        /// Last raw pointer position passed to UpdatePointerPosition, kept so the parameterless
        /// overload can replay it.
        /// </summary>
        private Point lastPoint;
        /// <summary>
        /// Stores p before the MainAxis check, so a later replay works once an axis exists. After
        /// base processing, the X pointer position is rounded to the nearest bar index (12.4 gives
        /// 12, 12.5 gives 13). Each series then shows its values for that bar, and the legend
        /// header gets that bar's axis label.
        /// </summary>
        protected override void UpdatePointerPosition(Point p)
        {
            lastPoint = p;
            if (MainAxis == null)
            {
                return;
            }
            base.UpdatePointerPosition(p);
            int value = (int)(PointerPosition.X + 0.5);
            // Legend values and header change only while the axis reports a pointer type above
            // None; otherwise they keep the last shown values.
            if (MainAxis.CurrentPointerType > PointerType.None)
            {
                foreach (var s in series)
                {
                    s.UpdateLegend(value);
                }
                if (Legend != null)
                {
                    Legend.Header = MainAxis.GetValueXToString(value, true);
                }
            }
        }

        /// <summary>
        /// Reapplies the stored pointer point so legend values can refresh without a mouse move.
        /// </summary>
        public void UpdatePointerPosition()
        {
            this.UpdatePointerPosition(lastPoint);
        }
        #endregion

        /// <summary>
        /// Scans the visible Y extent of every entry in the series list (price series and
        /// indicators, not drawings) and returns it as a PointF, with X holding the minimum and Y
        /// the maximum. Because the seeds are 0 and 1000000, the returned maximum is at least 0 and
        /// the returned minimum at most 1000000.
        /// </summary>
        public override System.Drawing.PointF GetMinMaxSeriesValues()
        {
            float startMax = 0;
            float startMin = 1000000;
            foreach (var s in series)
            {
                startMax = (float)Math.Max(startMax, s.GetVisibleMaxYValue());
                startMin = (float)Math.Min(startMin, s.GetVisibleMinYValue());
            }
            return new System.Drawing.PointF(startMin, startMax);
        }

        /// <summary>
        /// Recalculates each IndicatorSeries in chartElements, passing isHistoricalUpdate through;
        /// the price series and drawings are skipped. RestoreFromAdapter calls it with true after
        /// re-adding indicators.
        /// </summary>
        public override void UpdateIndicators(bool isHistoricalUpdate = true)
        {
            foreach (ChartElement element in chartElements)
            {
                if (element is IndicatorSeries)
                {
                    (element as IndicatorSeries).Update(isHistoricalUpdate);
                }
            }
        }

        /// <summary>
        /// Forwards isHistoricalUpdate as the second argument with false as the first. Strategy is
        /// dereferenced directly, so it must be set before this is called.
        /// </summary>
        public void UpdateStrategy(bool isHistoricalUpdate)
        {
            Strategy.Update(false, isHistoricalUpdate);
        }

        /// <summary>
        /// Draws the last price as a horizontal line across the plot. Nothing is drawn without a
        /// main axis or when the secondary axis viewport has zero size, since there is then no
        /// value range to map onto the screen.
        /// </summary>
        protected override void DrawLastPriceLevel(System.Drawing.Graphics g)
        {
            if (MainAxis == null || SecondaryAxis.ViewportSize == 0)
            {
                return;
            }

            if (LastPriceLevel.IsVisible)
            {
                // The price is converted relative to ViewportMin and shifted down 1 pixel. The
                // line runs from x 0 to the plot width, using the level's color, width and dash
                // style.
                float lastPointYScreenPosition = SecondaryAxis.ConvertToScreen(LastPriceLevel.Value - SecondaryAxis.ViewportMin) + 1;
                System.Drawing.Pen pen = new System.Drawing.Pen(LastPriceLevel.Color, (float)LastPriceLevel.Width);
                pen.DashStyle = LastPriceLevel.DashStyle;
                g.DrawLine(pen, 0, lastPointYScreenPosition, PlotRect.Width, lastPointYScreenPosition);
            }
        }

        /// <summary>
        /// Runs the base redraw first. Only when HasChartingSource is false does it also refresh
        /// the price series badge, passing true.
        /// </summary>
        public override void DrawAll(UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            base.DrawAll(reason);
            if (!HasChartingSource && StockDataSeries != null)
            {
                StockDataSeries.UpdateBadgeInfoItem(true);
            }
        }

        /// <summary>
        /// Draws ChartElements in list order, so later elements paint over earlier ones. An element
        /// is skipped while it is the GrabbedElement, or when it is one of two or more selected
        /// drawings; a single selected drawing is still drawn here. When the panel has no charting
        /// source, nothing is drawn at all.
        /// </summary>
        protected override void DrawContent(System.Drawing.Graphics g, UpdateReason reason)
        {
            bool hasSource = HasChartingSource;
            foreach (ChartElement element in ChartElements)
            {
                if (element != GrabbedElement)
                {
                    if (SelectedChartDrawings.Count <= 1 || !SelectedChartDrawings.Contains(element as ChartDrawing))
                    {
                        if (hasSource)
                        {
                            // In a group whose status is Follow, each drawn element gets hit
                            // testing turned off, so this panel's elements do not respond to the
                            // pointer.
                            if (StatusInGroup == HierarchyStatus.Follow)
                            {
                                element.IsHitTested = false;
                            }
                            element.Draw(g, UpdateReason.PlotAreaInvalidated);
                            // The strategy overlay is drawn immediately after the price series, so
                            // it appears above the candles and below elements later in the list.
                            // Strategy must be non-null whenever the price series is drawn.
                            if (element is StockDataSeries)
                            {
                                Strategy.Draw(g);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the candle whose Date equals dateTime and returns its screen position, or null.
        /// Only the visible window is searched: with ViewportMin 10, ViewportMax 20 and 100 items,
        /// indices 9 through 21 are checked. The binary search needs ItemsSource ordered by
        /// ascending Date and an exact match. A time between candles, a time outside the window, or
        /// an empty or missing source gives null.
        /// </summary>
        public StockDataSeries.CandlePosition? GetScreenPointForCandle(DateTime dateTime)
        {

            // A missing ItemsSource counts as size 0; the search block below is then skipped and
            // null is returned.
            int dataSourceSize = StockDataSeries.ItemsSource == null ? 0 : StockDataSeries.ItemsSource.Count;
            // Widens the viewport by one bar on each side, clamping the lower bound at 0 and the
            // upper bound at the item count.
            int startIndex = Math.Max(0, (int)MainAxis.ViewportMin - 1);
            int endIndex = Math.Min((int)MainAxis.ViewportMax + 1, dataSourceSize);

            int first = startIndex;
            int last = endIndex;
            Markers.Compatibility.Charting.StockDataItem resultCandle = null;
            if (StockDataSeries.ItemsSource != null)
            {
                if (dataSourceSize == 0)
                {
                    return null;
                }

                // When the window reaches the end of the data and dateTime is after the last
                // candle, no match is possible. Returning here also keeps the search from reading
                // index dataSourceSize, since last starts at endIndex.
                if (dataSourceSize == endIndex && StockDataSeries.ItemsSource[dataSourceSize - 1].Date < dateTime)
                {
                    return null;
                }

                while (first <= last)
                {
                    // For example, first 9 and last 21 give middle 15. If item 15 is later than
                    // dateTime the range narrows to 9..14, otherwise to 16..21, until a match is
                    // found or the range is empty.
                    int middle = (first + last) / 2;
                    if (StockDataSeries.ItemsSource[middle].Date == dateTime)
                    {
                        resultCandle = StockDataSeries.ItemsSource[middle];
                        // The matched item's open, close, low and high are passed to the overload
                        // that maps a candle to screen positions.
                        return GetScreenPointForCandle(resultCandle.Date, (float)resultCandle.Open, (float)resultCandle.Close,
                            (float)resultCandle.Low, (float)resultCandle.High);
                    }
                    else if (StockDataSeries.ItemsSource[middle].Date > dateTime)
                    {
                        last = middle - 1;
                    }
                    else
                    {
                        first = middle + 1;
                    }
                }
            }

            return null;
        }

        #region Persistency
        #region Adapter
        /// <summary>
        /// XmlType sets the XML type name for this adapter. Each list holds the saved state of one
        /// element kind and stays null when the panel has none of that kind. Fibonaccis, Texts,
        /// HorizontalLines, HorizontalParallels and Drawings are filled by this panel too but come
        /// from the base adapter.
        /// </summary>
        [XmlType(TypeName = "ComplexChartPanelAdapter")]
        public class PersistencyAdapter : ChartPanel.PersistencyAdapter
        {
            [SerializationTarget]
            public StockDataSeries.PersistencyAdapter StockDataSeries { get; set; }
            /// <summary>
            /// Indicator kinds without a dedicated list below are saved here through the general
            /// IndicatorSeries adapter.
            /// </summary>
            [SerializationTarget]
            public List<Series.IndicatorSeries.PersistencyAdapter> Indicators { get; set; } 
            [SerializationTarget]
            public List<Indicators.MASeries.PersistencyAdapter> MAIndicators { get; set; }
            [SerializationTarget]
            public List<Indicators.Bollinger.PersistencyAdapter> Bollingers { get; set; }
            [SerializationTarget]
            public List<Indicators.SAR.PersistencyAdapter> ParabolicSARS { get; set; }
            [SerializationTarget]
            public List<Indicators.ZigZag.PersistencyAdapter> ZigZags { get; set; }
            [SerializationTarget]
            public LastPriceLevel.PersistencyAdapter LastPriceLevel { get; set; }
            /// <summary>
            /// Holds the secondary axis log-scale setting so it survives a save and restore.
            /// </summary>
            [SerializationTarget]
            public bool IsLogarithmEnabled { get; set; }
        }
        #endregion

        /// <summary>
        /// Refreshes the live Adapter in place. Each chart element's own Adapter object is
        /// refreshed with UpdateAdapter and added by reference, so the panel adapter shares those
        /// objects with the elements. Type checks run in order: Fibonacci and FibonacciVertical go
        /// to Fibonaccis, then Text, HorizontalLine and HorizontalParallel to their own lists, and
        /// any other ChartDrawing to Drawings. Indicators follow the same pattern, with the general
        /// Indicators list last.
        /// </summary>
        public override void UpdateAdapter()
        {
            // Starting from null lists means a kind with no elements stays null, and elements
            // removed since the last call do not linger.
            ClearLists();
            for (int i = 0, count = chartElements.Count; i < count; ++i)
            {
                ChartElement element = chartElements[i];
                if (element is StockDataSeries)
                {
                    // The price series adapter is attached by reference, then refreshed.
                    Adapter.StockDataSeries = StockDataSeries.Adapter;
                    StockDataSeries.UpdateAdapter();
                }
                if (element is ChartDrawing)
                {
                    // FibonacciVertical's adapter is a Fibonacci.PersistencyAdapter and shares the
                    // Fibonaccis list; RestoreFromAdapter tells the two kinds apart by the saved
                    // Type.
                    if (element is Fibonacci || element is FibonacciVertical)
                    {
                        if (Adapter.Fibonaccis == null)
                        {
                            Adapter.Fibonaccis = new List<Fibonacci.PersistencyAdapter>();
                        }
                        Fibonacci.PersistencyAdapter adapter;
                        if (element is Fibonacci)
                        {
                            Fibonacci toUpdate = element as Fibonacci;
                            adapter = toUpdate.Adapter;
                            toUpdate.UpdateAdapter();
                        }
                        else
                        {
                            FibonacciVertical toUpdate = element as FibonacciVertical;
                            adapter = toUpdate.Adapter;
                            toUpdate.UpdateAdapter();
                        }
                        Adapter.Fibonaccis.Add(adapter);
                    }
                    else if (element is Text)
                    {
                        if (Adapter.Texts == null)
                        {
                            Adapter.Texts = new List<Text.PersistencyAdapter>();
                        }
                        var toUpdate = element as Text;
                        Text.PersistencyAdapter adapter = toUpdate.Adapter;
                        toUpdate.UpdateAdapter();
                        Adapter.Texts.Add(adapter);
                    }
                    else if (element is HorizontalLine)
                    {
                        if (Adapter.HorizontalLines == null)
                        {
                            Adapter.HorizontalLines = new List<HorizontalLine.PersistencyAdapter>();
                        }
                        var toUpdate = element as HorizontalLine;
                        HorizontalLine.PersistencyAdapter adapter = toUpdate.Adapter;
                        toUpdate.UpdateAdapter();
                        Adapter.HorizontalLines.Add(adapter);
                    }
                    else if (element is HorizontalParallel)
                    {
                        if (Adapter.HorizontalParallels == null)
                        {
                            Adapter.HorizontalParallels = new List<HorizontalParallel.PersistencyAdapter>();
                        }
                        var toUpdate = element as HorizontalParallel;
                        HorizontalParallel.PersistencyAdapter adapter = toUpdate.Adapter;
                        toUpdate.UpdateAdapter();
                        Adapter.HorizontalParallels.Add(adapter);
                    }
                    else
                    {
                        if (Adapter.Drawings == null)
                        {
                            Adapter.Drawings = new List<ChartDrawing.PersistencyAdapter>();
                        }
                        var toUpdate = element as ChartDrawing;
                        ChartDrawing.PersistencyAdapter adapter = toUpdate.Adapter;
                        toUpdate.UpdateAdapter();
                        Adapter.Drawings.Add(adapter);
                    }
                }

                if (element is IndicatorSeries)
                {
                    if (element is MASeries)
                    {
                        if (Adapter.MAIndicators == null)
                        {
                            Adapter.MAIndicators = new List<MASeries.PersistencyAdapter>();
                        }
                        MASeries.PersistencyAdapter adapter = (element as MASeries).Adapter;
                        element.UpdateAdapter();
                        Adapter.MAIndicators.Add(adapter);
                    }
                    else if (element is Bollinger)
                    {
                        if (Adapter.Bollingers == null)
                        {
                            Adapter.Bollingers = new List<Bollinger.PersistencyAdapter>();
                        }
                        Bollinger.PersistencyAdapter adapter = (element as Bollinger).Adapter;
                        element.UpdateAdapter();
                        Adapter.Bollingers.Add(adapter);
                    }
                    else if (element is SAR)
                    {
                        if (Adapter.ParabolicSARS == null)
                        {
                            Adapter.ParabolicSARS = new List<SAR.PersistencyAdapter>();
                        }
                        SAR.PersistencyAdapter adapter = (element as SAR).Adapter;
                        element.UpdateAdapter();
                        Adapter.ParabolicSARS.Add(adapter);
                    }
                    else if (element is ZigZag)
                    {
                        if (Adapter.ZigZags == null)
                        {
                            Adapter.ZigZags = new List<ZigZag.PersistencyAdapter>();
                        }
                        ZigZag.PersistencyAdapter adapter = (element as ZigZag).Adapter;
                        element.UpdateAdapter();
                        Adapter.ZigZags.Add(adapter);
                    }
                    else
                    {
                        if (Adapter.Indicators == null)
                        {
                            Adapter.Indicators = new List<IndicatorSeries.PersistencyAdapter>();
                        }
                        IndicatorSeries.PersistencyAdapter adapter = (element as IndicatorSeries).Adapter;
                        element.UpdateAdapter();
                        Adapter.Indicators.Add(adapter);
                    }
                }
            }
            // The last-price level and the log-scale flag are saved once per panel, after the
            // element loop.
            Adapter.LastPriceLevel = LastPriceLevel.Adapter;
            LastPriceLevel.UpdateAdapter();

            Adapter.IsLogarithmEnabled = SecondaryAxis.IsLogarithmEnabled;
        }

        /// <summary>
        /// Builds a new adapter without touching the panel's own Adapter. Drawings refresh their
        /// live adapter and then store a Clone of it, while indicators, the price series and the
        /// last-price level supply adapters through CreateAdapter. The returned lists therefore do
        /// not hold the drawings' live adapter objects.
        /// </summary>
        public PersistencyAdapter CreateAdapter()
        {
            PersistencyAdapter persistencyAdapter = new PersistencyAdapter();
            for (int i = 0, count = chartElements.Count; i < count; ++i)
            {
                ChartElement element = chartElements[i];
                if (element is StockDataSeries)
                {
                    persistencyAdapter.StockDataSeries = StockDataSeries.CreateAdapter();
                }
                if (element is ChartDrawing)
                {
                    if (element is Fibonacci || element is FibonacciVertical)
                    {
                        if (persistencyAdapter.Fibonaccis == null)
                        {
                            persistencyAdapter.Fibonaccis = new List<Fibonacci.PersistencyAdapter>();
                        }
                        Fibonacci.PersistencyAdapter adapter;
                        if (element is Fibonacci)
                        {
                            Fibonacci toSave = element as Fibonacci;
                            // UpdateAdapter runs before Clone so the copy reflects the drawing's
                            // current state; the same order is used for every drawing kind below.
                            toSave.UpdateAdapter();
                            adapter = toSave.Adapter.Clone() as Fibonacci.PersistencyAdapter;
                        }
                        else
                        {
                            FibonacciVertical toSave = element as FibonacciVertical;
                            toSave.UpdateAdapter();
                            adapter = toSave.Adapter.Clone() as Fibonacci.PersistencyAdapter;
                        }
                        persistencyAdapter.Fibonaccis.Add(adapter);
                    }
                    else if (element is Text)
                    {
                        if (persistencyAdapter.Texts == null)
                        {
                            persistencyAdapter.Texts = new List<Text.PersistencyAdapter>();
                        }
                        var toSave = element as Text;
                        toSave.UpdateAdapter();
                        Text.PersistencyAdapter adapter = toSave.Adapter.Clone() as Text.PersistencyAdapter;
                        persistencyAdapter.Texts.Add(adapter);
                    }
                    else if (element is HorizontalLine)
                    {
                        if (persistencyAdapter.HorizontalLines == null)
                        {
                            persistencyAdapter.HorizontalLines = new List<HorizontalLine.PersistencyAdapter>();
                        }
                        var toSave = element as HorizontalLine;
                        toSave.UpdateAdapter();
                        HorizontalLine.PersistencyAdapter adapter = toSave.Adapter.Clone() as HorizontalLine.PersistencyAdapter;
                        persistencyAdapter.HorizontalLines.Add(adapter);
                    }
                    else if (element is HorizontalParallel)
                    {
                        if (persistencyAdapter.HorizontalParallels == null)
                        {
                            persistencyAdapter.HorizontalParallels = new List<HorizontalParallel.PersistencyAdapter>();
                        }
                        var toSave = element as HorizontalParallel;
                        toSave.UpdateAdapter();
                        HorizontalParallel.PersistencyAdapter adapter = toSave.Adapter.Clone() as HorizontalParallel.PersistencyAdapter;
                        persistencyAdapter.HorizontalParallels.Add(adapter);
                    }
                    else
                    {
                        if (persistencyAdapter.Drawings == null)
                        {
                            persistencyAdapter.Drawings = new List<ChartDrawing.PersistencyAdapter>();
                        }
                        var toSave = element as ChartDrawing;
                        toSave.UpdateAdapter();
                        ChartDrawing.PersistencyAdapter adapter = toSave.Adapter.Clone() as ChartDrawing.PersistencyAdapter;
                        persistencyAdapter.Drawings.Add(adapter);
                    }
                }

                if (element is IndicatorSeries)
                {
                    if (element is MASeries)
                    {
                        if (persistencyAdapter.MAIndicators == null)
                        {
                            persistencyAdapter.MAIndicators = new List<MASeries.PersistencyAdapter>();
                        }
                        MASeries.PersistencyAdapter adapter = (element as MASeries).CreateAdapter();
                        persistencyAdapter.MAIndicators.Add(adapter);
                    }
                    else if (element is Bollinger)
                    {
                        if (persistencyAdapter.Bollingers == null)
                        {
                            persistencyAdapter.Bollingers = new List<Bollinger.PersistencyAdapter>();
                        }
                        Bollinger.PersistencyAdapter adapter = (element as Bollinger).CreateAdapter();
                        persistencyAdapter.Bollingers.Add(adapter);
                    }
                    else if (element is SAR)
                    {
                        if (persistencyAdapter.ParabolicSARS == null)
                        {
                            persistencyAdapter.ParabolicSARS = new List<SAR.PersistencyAdapter>();
                        }
                        SAR.PersistencyAdapter adapter = (element as SAR).CreateAdapter();
                        persistencyAdapter.ParabolicSARS.Add(adapter);
                    }
                    else if(element is ZigZag)
                    {
                        if(persistencyAdapter.ZigZags == null)
                        {
                            persistencyAdapter.ZigZags = new List<ZigZag.PersistencyAdapter>();
                        }
                        var adapter = (element as ZigZag).CreateAdapter();
                        persistencyAdapter.ZigZags.Add(adapter);
                    }
                    else
                    {
                        if (persistencyAdapter.Indicators == null)
                        {
                            persistencyAdapter.Indicators = new List<IndicatorSeries.PersistencyAdapter>();
                        }
                        IndicatorSeries.PersistencyAdapter adapter = (element as IndicatorSeries).CreateAdapter();
                        persistencyAdapter.Indicators.Add(adapter);
                    }
                }
            }
            persistencyAdapter.LastPriceLevel = LastPriceLevel.CreateAdapter();

            persistencyAdapter.IsLogarithmEnabled = SecondaryAxis.IsLogarithmEnabled;

            return persistencyAdapter;
        }

        /// <summary>
        /// Empties and detaches every per-kind list on the live Adapter before UpdateAdapter
        /// refills it. Clear empties the list object itself, so any other holder of the same list
        /// also sees it empty. Setting each list to null then lets UpdateAdapter create lists only
        /// for kinds that are present. The price series and last-price entries are not touched here
        /// because UpdateAdapter reassigns them.
        /// </summary>
        private void ClearLists()
        {
            if (Adapter.Fibonaccis != null)
            {
                Adapter.Fibonaccis.Clear();
                Adapter.Fibonaccis = null;
            }

            if (Adapter.Texts != null)
            {
                Adapter.Texts.Clear();
                Adapter.Texts = null;
            }
            if (Adapter.HorizontalLines != null)
            {
                Adapter.HorizontalLines.Clear();
                Adapter.HorizontalLines = null;
            }
            if (Adapter.HorizontalParallels != null)
            {
                Adapter.HorizontalParallels.Clear();
                Adapter.HorizontalParallels = null;
            }
            if (Adapter.Drawings != null)
            {
                Adapter.Drawings.Clear();
                Adapter.Drawings = null;
            }
            if (Adapter.MAIndicators != null)
            {
                Adapter.MAIndicators.Clear();
                Adapter.MAIndicators = null;
            }
            if (Adapter.Bollingers != null)
            {
                Adapter.Bollingers.Clear();
                Adapter.Bollingers = null;
            }
            if (Adapter.ParabolicSARS != null)
            {
                Adapter.ParabolicSARS.Clear();
                Adapter.ParabolicSARS = null;
            }
            if (Adapter.ZigZags != null)
            {
                Adapter.ZigZags.Clear();
                Adapter.ZigZags = null;
            }
            if (Adapter.Indicators != null)
            {
                Adapter.Indicators.Clear();
                Adapter.Indicators = null;
            }
        }

        /// <summary>
        /// Deletes the chart drawings and keeps only StockDataSeries entries in the series list, so
        /// later legend updates and Y range scans consider the price series alone.
        /// </summary>
        public void ChartClean()
        {
            DeleteAllChartDrawing();
            series.RemoveAll(s => !(s is StockDataSeries));
        }

        /// <summary>
        /// Rebuilds the panel from the current Adapter, restoring the price series first. It then
        /// creates one element per saved entry and collects them in restore, adding them to the
        /// chart only afterwards. Elements enter ChartElements in this order: general indicators,
        /// moving averages, Bollingers, SARs, ZigZags, generic drawings, Fibonaccis, texts,
        /// horizontal lines, horizontal parallels.
        /// </summary>
        public override void RestoreFromAdapter()
        {
            StockDataSeries.Adapter = Adapter.StockDataSeries;
            StockDataSeries.RestoreFromAdapter();
            var restore = new List<ChartElement>();
            if (Adapter.Indicators != null)
            {
                foreach (var indAdapter in Adapter.Indicators)
                {
                    // ToIndicatorSeries creates a series of the saved indicator type with this
                    // panel as owner; the saved adapter is then attached and applied.
                    var indicator = indAdapter.Type.ToIndicatorSeries(this, null);
                    indicator.Adapter = indAdapter;
                    indicator.RestoreFromAdapter();
                    restore.Add(indicator);
                }
            }
            if (Adapter.MAIndicators != null)
            {
                foreach (var indAdapter in Adapter.MAIndicators)
                {
                    var indicator = indAdapter.Type.ToIndicatorSeries(this, null) as MASeries;
                    indicator.Adapter = indAdapter;
                    indicator.RestoreFromAdapter();
                    restore.Add(indicator);
                }
            }
            if (Adapter.Bollingers != null)
            {
                foreach (var indAdapter in Adapter.Bollingers)
                {
                    var indicator = indAdapter.Type.ToIndicatorSeries(this, null) as Bollinger;
                    indicator.Adapter = indAdapter;
                    indicator.RestoreFromAdapter();
                    restore.Add(indicator);
                }
            }
            if (Adapter.ParabolicSARS != null)
            {
                foreach (var indAdapter in Adapter.ParabolicSARS)
                {
                    var indicator = indAdapter.Type.ToIndicatorSeries(this, null) as SAR;
                    indicator.Adapter = indAdapter;
                    indicator.RestoreFromAdapter();
                    restore.Add(indicator);
                }
            }
            if (Adapter.ZigZags != null)
            {
                foreach (var indAdapter in Adapter.ZigZags)
                {
                    var indicator = indAdapter.Type.ToIndicatorSeries(this, null) as ZigZag;
                    indicator.Adapter = indAdapter;
                    indicator.RestoreFromAdapter();
                    restore.Add(indicator);
                }
            }
            if (Adapter.Drawings != null)
            {
                foreach (var drawAdapter in Adapter.Drawings)
                {
                    var drawing = drawAdapter.Type.ToChartDrawing(this, null);
                    // Each restored drawing gets a new UndoId, so ids are never taken from saved
                    // state.
                    drawing.UndoId = Guid.NewGuid();
                    // HorizontalLine and HorizontalParallel need their own adapter type, so a
                    // typed adapter is built from the generic one, copying only BaseLineWidth,
                    // ColorString and Points.
                    if (drawing is HorizontalLine)
                    {
                        HorizontalLine.PersistencyAdapter orizLineAdapter = new HorizontalLine.PersistencyAdapter { BaseLineWidth = drawAdapter.BaseLineWidth, 
                            ColorString = drawAdapter.ColorString, Points = drawAdapter.Points };
                        (drawing as HorizontalLine).Adapter = orizLineAdapter;
                    }
                    else if (drawing is Markers.View.Charting.Drawings.HorizontalParallel)
                    {
                        HorizontalParallel.PersistencyAdapter horizontalParallelAdapter = new HorizontalParallel.PersistencyAdapter { BaseLineWidth = drawAdapter.BaseLineWidth, 
                            ColorString = drawAdapter.ColorString, Points = drawAdapter.Points };
                        (drawing as HorizontalParallel).Adapter = horizontalParallelAdapter;
                    }
                    else
                    {
                        drawing.Adapter = drawAdapter;
                    }
                    drawing.RestoreFromAdapter();
                    restore.Add(drawing);
                }
            }
            if (Adapter.Fibonaccis != null)
            {
                foreach (var fibAdapter in Adapter.Fibonaccis)
                {
                    // The shared Fibonaccis list holds both kinds; the saved Type decides whether
                    // a FibonacciVertical or a Fibonacci is created.
                    if (fibAdapter.Type == DrawingType.FibonacciVertical)
                    {
                        var fibonacci = (DrawingType.FibonacciVertical.ToChartDrawing(this, null) as FibonacciVertical);
                        fibonacci.UndoId = Guid.NewGuid();
                        fibonacci.Adapter = fibAdapter;
                        fibonacci.RestoreFromAdapter();
                        restore.Add(fibonacci);
                    }
                    else
                    {
                        var fibonacci = (fibAdapter.Type.ToChartDrawing(this, null) as Fibonacci);
                        fibonacci.UndoId = Guid.NewGuid();
                        fibonacci.Adapter = fibAdapter;
                        fibonacci.RestoreFromAdapter();
                        restore.Add(fibonacci);
                    }
                }
            }
            if (Adapter.Texts != null)
            {
                foreach (var txtAdapter in Adapter.Texts)
                {
                    var text = (txtAdapter.Type.ToChartDrawing(this, null) as Text);
                    text.UndoId = Guid.NewGuid();
                    text.Adapter = txtAdapter;
                    text.RestoreFromAdapter();
                    restore.Add(text);
                }
            }

            if (Adapter.HorizontalLines != null)
            {
                foreach (var linAdapter in Adapter.HorizontalLines)
                {
                    var line = (linAdapter.Type.ToChartDrawing(this, null) as HorizontalLine);
                    line.UndoId = Guid.NewGuid();
                    line.Adapter = linAdapter;
                    line.RestoreFromAdapter();
                    restore.Add(line);
                }
            }

            if (Adapter.HorizontalParallels != null)
            {
                foreach (var linAdapter in Adapter.HorizontalParallels)
                {
                    var line = (linAdapter.Type.ToChartDrawing(this, null) as HorizontalParallel);
                    line.UndoId = Guid.NewGuid();
                    line.Adapter = linAdapter;
                    line.RestoreFromAdapter();
                    restore.Add(line);
                }
            }

            // Every restored element is added to the chart before any indicator joins the series
            // list and legend.
            restore.ForEach(e => 
            {
                AddChartElement(e);
            });
            // Only indicators go into the series list and legend; restored drawings exist only as
            // chart elements.
            foreach(var el in restore)
            {
                if(el is IndicatorSeries)
                {
                    var indSeries = el as IndicatorSeries;
                    series.Add(indSeries);
                    this.Legend.AddItems(indSeries.LegendItems);
                }
            }
            // Indicators are computed over the full history once all of them are in place. The
            // last-price level and the axis log-scale setting are restored next, and RestoreCursor
            // runs last.
            UpdateIndicators(true);
            this.LastPriceLevel.Adapter = Adapter.LastPriceLevel;
            this.LastPriceLevel.RestoreFromAdapter();

            this.SecondaryAxis.IsLogarithmEnabled = Adapter.IsLogarithmEnabled;

            RestoreCursor();
        }
        #endregion
    }
}
