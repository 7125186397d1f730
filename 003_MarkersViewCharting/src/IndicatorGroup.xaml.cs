/*
 * Hosts a vertical stack of indicator charts in a WPF grid, with chart rows at even indices and
 * fixed 4-pixel splitter rows between them at odd indices. AddIndicator builds a StandalonePanel
 * and series for the requested indicator type and inserts it as the new top row, shrinking the
 * existing rows to make room. It keeps the charts list in the same top-to-bottom order as the
 * rows. Removal, splitter drags, outer resizes and Shift-drag reordering all edit row definitions
 * directly and must keep that row-to-list order, because the persistence code reads each chart's
 * height from row (position - 1) * 2. Background, gradient and zoom settings are stored on the
 * group and pushed to existing and later panels, while Legend and MainAxis reach panels through
 * one-way bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Markers.Base;
using Markers.View.Charting.Axes;
using Markers.View.Charting.Indicators;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Series;
using Markers.View.Charting.UserControls;
using Markers.Persistency;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Markers.View.Charting
{
    public partial class IndicatorGroup : UserControl, IPersistencyAdapterProvider<IndicatorGroup.PersistencyAdapter>
    {
        #region Fields

        /// <summary>
        /// Pixel height of every splitter row; the resize and minimum-height code multiplies it by
        /// the splitter count, which is the row or child count divided by two in integer
        /// arithmetic.
        /// </summary>
        const int splitterHeight = 4;
        /// <summary>
        /// Smallest height, in pixels, a chart row keeps after a splitter drag, and the fallback
        /// height of the bottom row when a window resize leaves it no room.
        /// </summary>
        const double indicatorRowMinHeight = 40d;

        /// <summary>
        /// Row index of the chart where a Shift-drag began, set by the hit test on mouse down and
        /// read on drop; -1 when the hit test found no chart.
        /// </summary>
        int from = -1;
        /// <summary>
        /// Row index of the chart under the pointer at drop time, written by the same hit test.
        /// </summary>
        int to = -1;

        /// <summary>
        /// Chart picked up on a Shift mouse down; it stays set after the press so the drop handler
        /// can swap it with the target chart.
        /// </summary>
        IndicatorChart fromUI;

        // Keep link to indicators with indicator type as key
        Dictionary<int, IndicatorChart> indicators = new Dictionary<int, IndicatorChart>();
        /// <summary>
        /// Charts in top-to-bottom row order: index k lives in grid row 2k, because each new chart
        /// goes into list index 0 and row 0 together, and a drop swaps list entries along with
        /// rows.
        /// </summary>
        protected List<IndicatorChart> charts = new List<IndicatorChart>();

        /// <summary>
        /// Applied to each panel and splitter by the BackgroundColor setter, and copied into every
        /// splitter and panel created later.
        /// </summary>
        Color backGroundColor;
        /// <summary>
        /// Last gradient scheme passed to SetGradientScheme, kept so TryGetIndicatorSeries can give
        /// new panels the same scheme.
        /// </summary>
        bool isGradientBackgroundEnabled;
        Color gradientBackgroundColorStart;
        Color gradientBackgroundColorEnd;
        int gradientBackgroundAngle;
        /// <summary>
        /// Pushed to existing panels by the IsZoomAnimated setter and copied into each new panel
        /// when it is built.
        /// </summary>
        bool isZoomAnimated;
        #endregion

        //Events
        public event EventHandler RemovedIndicator;
        /// <summary>
        /// Raised with the group as sender after a hosted panel asks to reset zooming and the axes
        /// of every chart have been invalidated.
        /// </summary>
        public event EventHandler ResetZooming;
        /// <summary>
        /// Relays each panel's drawing-change notification, keeping the panel itself as sender.
        /// </summary>
        public event EventHandler<ChartDrawingChangedEventArgs> ChartDrawingChanged;

        #region Properties

        /// <summary>
        /// Lower bound applied to the remaining chart row when a removal leaves exactly one chart
        /// in the grid.
        /// </summary>
        public double IndicatorGroupMinHeight { get; set; }

        /// <summary>
        /// Persistence snapshot: created in the constructor, refilled by UpdateAdapter and read
        /// back by RestoreFromAdapter.
        /// </summary>
        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }

        /// <summary>
        /// Returns the live charts list itself, so callers that add, remove or clear entries change
        /// the group's bookkeeping without touching the grid rows.
        /// </summary>
        public List<IndicatorChart> HostedCharts
        {
            get { return charts; }
            protected set
            {
                if (charts != value)
                    charts = value;
            }
        }

        #region Dependency

        /// <summary> 
        /// Identifies the HasIndicators dependency property. 
        /// </summary> 
        public static readonly DependencyProperty HasIndicatorsProperty
            = DependencyProperty.Register("HasIndicators", typeof(bool), typeof(IndicatorGroup),
            new UIPropertyMetadata(false));
        /// <summary> 
        /// Gets or sets a value indicating whether the is indicators exist in the group. 
        /// This is a dependency property. 
        /// </summary> 
        [System.ComponentModel.Category("Markers Settings")]
        public bool HasIndicators
        {
            get
            {
                // AddIndicatorToLayout reads this to decide whether a splitter is needed, so it
                // must stay false until the first chart is laid out and return to false once the
                // last chart is removed.
                return (bool)GetValue(HasIndicatorsProperty);
            }
            set
            {
                SetValue(HasIndicatorsProperty, value);
            }
        }

        /// <summary> 
        /// Identifies the MainAxis dependency property. 
        /// </summary> 
        public static readonly DependencyProperty MainAxisProperty
            = DependencyProperty.Register("MainAxis", typeof(MainAxis), typeof(IndicatorGroup),
            new UIPropertyMetadata(default(MainAxis)));
        /// <summary> 
        /// Gets or sets the mainaxis. 
        /// This is a dependency property. 
        /// </summary> 
        [System.ComponentModel.Category("Markers Settings")]
        public MainAxis MainAxis
        {
            get
            {
                // Each panel made by TryGetIndicatorSeries binds one way to this value, so
                // assigning it here reaches every hosted panel.
                return (MainAxis)GetValue(MainAxisProperty);
            }
            set
            {
                SetValue(MainAxisProperty, value);
            }
        }

        /// <summary> 
        /// Identifies the Legend dependency property. 
        /// </summary> 
        public static readonly DependencyProperty LegendProperty
            = DependencyProperty.Register("Legend", typeof(Legend), typeof(IndicatorGroup),
            new UIPropertyMetadata(default(Legend)));
        /// <summary> 
        /// Gets or sets the legend. 
        /// This is a dependency property. 
        /// </summary>
        [System.ComponentModel.Category("Markers Settings")]
        public Legend Legend
        {
            get
            {
                // Bound one way into every panel created by TryGetIndicatorSeries, so a new legend
                // reaches all hosted panels.
                return (Legend)GetValue(LegendProperty);
            }
            set
            {
                SetValue(LegendProperty, value);
            }
        }

        /// <summary> 
        /// Identifies the SplitterBackgroundBrush dependency property. 
        /// </summary> 
        public static readonly DependencyProperty SplitterBackgroundBrushProperty
            = DependencyProperty.Register("SplitterBackgroundBrush", typeof(Brush), typeof(IndicatorGroup),
            new UIPropertyMetadata(Brushes.Gray));
        /// <summary> 
        /// Gets or sets a value indicating whether the splitter 
        /// background brush. 
        /// This is a dependency property. 
        /// </summary> 
        [System.ComponentModel.Category("Markers Settings")]
        public Brush SplitterBackgroundBrush
        {
            get
            {
                return (Brush)GetValue(SplitterBackgroundBrushProperty);
            }
            set
            {
                SetValue(SplitterBackgroundBrushProperty, value);
            }
        }

        /// <summary> 
        /// Identifies the SplitterBorderBrush dependency property. 
        /// </summary> 
        public static readonly DependencyProperty SplitterBorderBrushProperty
            = DependencyProperty.Register("SplitterBorderBrush", typeof(Brush), typeof(IndicatorGroup),
            new UIPropertyMetadata(Brushes.Gray));
        /// <summary> 
        /// Gets or sets a value indicating whether the splitter 
        /// border brush. 
        /// This is a dependency property. 
        /// </summary> 
        [System.ComponentModel.Category("Markers Settings")]
        public Brush SplitterBorderBrush
        {
            get
            {
                return (Brush)GetValue(SplitterBorderBrushProperty);
            }
            set
            {
                SetValue(SplitterBorderBrushProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Changing the color repaints every hosted panel and gives each splitter a new solid
        /// brush; assigning the same color again does nothing.
        /// </summary>
        public Color BackgroundColor
        {
            get { return backGroundColor; }
            set
            {
                if (backGroundColor != value)
                {
                    backGroundColor = value;

                    // Update action panels background
                    foreach (var item in HostedCharts)
                    {
                        item.Panel.BackgroundColor = value;
                    }

                    // Update splitters
                    foreach (var child in LayoutRoot.Children)
                    {
                        // Only GridSplitter children are repainted here; charts already received
                        // the color through their panel above.
                        if (child is GridSplitter)
                            (child as GridSplitter).Background = new SolidColorBrush(value);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the gradient to all current panels and then stores it, so panels created
        /// afterwards by TryGetIndicatorSeries start with the same scheme. Unlike BackgroundColor,
        /// it runs even when the values are unchanged.
        /// </summary>
        public void SetGradientScheme(bool isEnabled, Color start, Color end, int angle)
        {
            // Update action panels background
            foreach (var item in HostedCharts)
            {
                item.Panel.SetGradientScheme(isEnabled, start, end, angle);
            }

            isGradientBackgroundEnabled = isEnabled;
            gradientBackgroundAngle = angle;
            gradientBackgroundColorEnd = end;
            gradientBackgroundColorStart = start;
        }


        public bool IsGradientBackgroundEnabled
        {
            get { return this.isGradientBackgroundEnabled; }
        }


        public Color GradientBackgroundColorStart
        {
            get { return this.gradientBackgroundColorStart; }
        }


        public Color GradientBackgroundColorEnd
        {
            get { return this.gradientBackgroundColorEnd; }
        }


        public int GradientBackgroundAngle
        {
            get { return this.gradientBackgroundAngle; }
        }


        /// <summary>
        /// A new value is forwarded to every hosted panel; panels built later copy the stored
        /// value.
        /// </summary>
        public bool IsZoomAnimated
        {
            get { return this.isZoomAnimated; }
            set
            {
                if (isZoomAnimated != value)
                {
                    isZoomAnimated = value;
                    foreach (var item in HostedCharts)
                    {
                        item.Panel.IsZoomAnimated = value;
                    }
                }
            }
        }

        #endregion

        public IndicatorGroup()
        {
            InitializeComponent();

            // An empty adapter exists from the start; RestoreFromAdapter does nothing until its
            // Charts list has been filled.
            Adapter = new PersistencyAdapter();
        }

        #region Nested and Dependency Properties

        /// <summary>
        /// Attached to the layout grid during a Shift press: the chart being dragged, whether the
        /// button is still down, and where the press happened. MouseMove compares against
        /// StartPoint, DragStarted reads DraggingElement, and button-up clears all three.
        /// </summary>
        private readonly static DependencyProperty DraggingElementProperty = DependencyProperty.RegisterAttached("DraggingElement", typeof(IndicatorChart), typeof(IndicatorGroup), new FrameworkPropertyMetadata(null));
        private readonly static DependencyProperty IsDownProperty = DependencyProperty.RegisterAttached("IsDown", typeof(Boolean), typeof(IndicatorGroup), new FrameworkPropertyMetadata(false));
        private readonly static DependencyProperty StartPointProperty = DependencyProperty.RegisterAttached("StartPoint", typeof(Point), typeof(IndicatorGroup), new FrameworkPropertyMetadata(default(Point)));

        #endregion

        #region Group Methods

        /// <summary>
        /// Suspends auto update for all charts
        /// </summary>
        protected internal void Suspend()
        {
            // Forwards to each hosted chart; Restore below reverses it for the same charts.
            foreach (var item in this.HostedCharts)
            {
                item.Suspend();
            }
        }

        /// <summary>
        /// Restores auto update for all charts
        /// </summary>
        protected internal void Restore()
        {
            foreach (var item in this.HostedCharts)
            {
                item.Restore();
            }
        }

        /// <summary>
        /// Sets the active drawing tool on every current panel; charts added later get their
        /// drawing type through AddIndicator instead.
        /// </summary>
        public void SetDrawing(DrawingType drawing)
        {
            foreach (var item in this.HostedCharts)
            {
                item.Panel.ActiveDrawing = drawing;
            }
        }

        /// <summary>
        /// Adds indicator to group
        /// </summary>
        /// <param name="type">Indicator Type</param>
        /// <param name="settings">Indicator settings</param>
        /// <param name="action">Chart action</param>
        /// <param name="drawingType">Chart drawing type</param>
        /// <param name="indicatorGroupHeight">Height of the area of indicator group</param>
        /// <param name="availableIndicatorAreaHeight">Height of area of indicator group + available indicator area height</param>
        /// <param name="resizeHeight">Height of an indicator after restoration</param>
        /// <returns>True if indicator has been added</returns>
        public bool AddIndicator(IndicatorType type, IndicatorDefaultSettings settings, ChartPanelAction action,
            DrawingType drawingType, double indicatorGroupHeight, double? availableIndicatorAreaHeight, ChartGrid chartGrid, double? resizeHeight = null)
        {
            // TryGetIndicatorSeries returns null for an indicator type it has no case for; then
            // nothing is added and false is returned.
            IndicatorChart chart = TryGetIndicatorSeries(type, chartGrid);

            if (chart == null)
                return false;

            chart.Panel.ActiveDrawing = drawingType;
            chart.Panel.CurrentAction = action;
            // Zoom resets and drawing changes from the panel are routed through the group's
            // handlers, which refresh all charts or relay to listeners.
            chart.Panel.ResetZooming += new EventHandler<EventArgs>(Panel_ResetZooming);
            chart.Panel.ChartDrawingChanged += new EventHandler<ChartDrawingChangedEventArgs>(Panel_ChartDrawingChanged);
            // Layout runs while HasIndicators still holds its value from before this call, so the
            // first chart gets no splitter and every later one gets a splitter below it.
            AddIndicatorToLayout(chart, indicatorGroupHeight, availableIndicatorAreaHeight, resizeHeight);
            // Inserted at index 0 because the layout step put the chart in row 0; this keeps list
            // index k matched to row 2k for UpdateAdapter and CreateAdapter.
            charts.Insert(0, chart);
            chart.Panel.UpdateIndicators(true);

            // Bind chart series VisibleRange with the chart VisibleRange
            chart.SetBinding(IndicatorChart.ValueScalesProperty, new Binding(IndicatorSeries.ScalesProperty.Name) 
            { Source = chart.Panel.Indicator, Mode = BindingMode.TwoWay });

            if (!HasIndicators)
                HasIndicators = true;

            // Refresh Indicator Settings
            // Set diff the indicators like color, period etc
            GetDefaultSettings(chart, settings);

            return true;
        }

        /// <summary>
        /// Gets the default settings.
        /// </summary>
        /// <param name="chart">The chart.</param>
        /// <param name="settings">The settings.</param>
        private void GetDefaultSettings(IndicatorChart chart, IndicatorDefaultSettings settings)
        {
            // A null settings object leaves the series with its own defaults; RestoreFromAdapter
            // passes null and relies on the chart adapter instead. Otherwise the fields for the
            // concrete series type are copied, the type checks run in the listed order with the
            // first match winning, and a series of any other type is left unchanged.
            if (settings != null)
            {
                // Bind the selected values with Default settings
                IndicatorSeries series = chart.Panel.Indicator;

                if (series is RSI)
                {
                    (series as RSI).BaseLineWidth = settings.BaseLineWidth;
                    (series as RSI).Color = settings.Color;
                    (series as RSI).Color2 = settings.Color2;
                    (series as RSI).Period = settings.Period;
                    (series as RSI).Period2 = settings.Period2;
                }
                else if (series is Stochastic)
                {
                    (series as Stochastic).BaseLineWidth = settings.BaseLineWidth;
                    (series as Stochastic).Color = settings.Color;
                    (series as Stochastic).Color2 = settings.Color2;
                    (series as Stochastic).Period = settings.Period;
                    (series as Stochastic).Period2 = settings.Period2;
                    (series as Stochastic).Period3 = settings.Period3;
                    (series as Stochastic).StochasticType = settings.StochasticType;
                }
                else if (series is MACD)
                {
                    (series as MACD).BaseLineWidth = settings.BaseLineWidth;
                    (series as MACD).Color = settings.Color;
                    (series as MACD).Color2 = settings.Color2;
                    (series as MACD).Period = settings.Period;
                    (series as MACD).Period2 = settings.Period2;
                    (series as MACD).Period3 = settings.Period3;
                    (series as MACD).MACDType = settings.MACDType;
                    (series as MACD).IsHistogramVisible = settings.IsHistogramVisible;
                }
                else if (series is Volume)
                {
                    (series as Volume).BaseLineWidth = settings.BaseLineWidth;
                    (series as Volume).Color = settings.Color;
                    (series as Volume).Color2 = settings.Color2;
                    (series as Volume).Color3 = settings.Color3;
                    (series as Volume).Period = settings.Period;
                    (series as Volume).IsAverageVisible = settings.IsAverageVisible;
                }
                else if (series is TRIX)
                {
                    (series as TRIX).BaseLineWidth = settings.BaseLineWidth;
                    (series as TRIX).Color = settings.Color;
                    (series as TRIX).Color2 = settings.Color2;
                    (series as TRIX).Period = settings.Period;
                    (series as TRIX).Period2 = settings.Period2;
                }
                else if (series is PPO)
                {
                    (series as PPO).BaseLineWidth = settings.BaseLineWidth;
                    (series as PPO).Color = settings.Color;
                    (series as PPO).Color2 = settings.Color2;
                    (series as PPO).Period = settings.Period;
                    (series as PPO).Period2 = settings.Period2;
                    (series as PPO).Period3 = settings.Period3;
                }
                else if (series is Momentum)
                {
                    (series as Momentum).BaseLineWidth = settings.BaseLineWidth;
                    (series as Momentum).Color = settings.Color;
                    (series as Momentum).Period = settings.Period;
                }
                else if (series is OBV)
                {
                    (series as OBV).BaseLineWidth = settings.BaseLineWidth;
                    (series as OBV).Color = settings.Color;
                }
                else if (series is AccumlationDistribution)
                {
                    (series as AccumlationDistribution).BaseLineWidth = settings.BaseLineWidth;
                    (series as AccumlationDistribution).Color = settings.Color;
                }
                else if (series is CMF)
                {
                    (series as CMF).BaseLineWidth = settings.BaseLineWidth;
                    (series as CMF).Color = settings.Color;
                    (series as CMF).Period = settings.Period;
                }
                else if (series is PVO)
                {
                    (series as PVO).BaseLineWidth = settings.BaseLineWidth;
                    (series as PVO).Color = settings.Color;
                    (series as PVO).Period = settings.Period;
                    (series as PVO).Period2 = settings.Period2;
                }
                else if (series is ATR)
                {
                    (series as ATR).BaseLineWidth = settings.BaseLineWidth;
                    (series as ATR).Color = settings.Color;
                    (series as ATR).Period = settings.Period;
                    (series as ATR).ATRType = settings.ATRType;
                }
                else if (series is CCI)
                {
                    (series as CCI).BaseLineWidth = settings.BaseLineWidth;
                    (series as CCI).Color = settings.Color;
                    (series as CCI).Period = settings.Period;
                }
                else if (series is ADX)
                {
                    (series as ADX).BaseLineWidth = settings.BaseLineWidth;
                    (series as ADX).Color = settings.Color;
                    (series as ADX).Color2 = settings.Color2;
                    (series as ADX).Color3 = settings.Color3;
                    (series as ADX).Period = settings.Period;
                }
                else if (series is ROC)
                {
                    (series as ROC).BaseLineWidth = settings.BaseLineWidth;
                    (series as ROC).Color = settings.Color;
                    (series as ROC).Period = settings.Period;
                }
            }
        }
        /// <summary>
        /// Forwards unchanged, keeping the panel rather than the group as sender.
        /// </summary>
        void Panel_ChartDrawingChanged(object sender, ChartDrawingChangedEventArgs e)
        {
            if (ChartDrawingChanged != null)
                ChartDrawingChanged(sender, e);
        }

        /// <summary>
        /// Every hosted chart re-evaluates its axes, not only the one whose panel raised the reset,
        /// before the group tells its own listeners.
        /// </summary>
        void Panel_ResetZooming(object sender, EventArgs e)
        {
            // Reset zooming
            // Inform MainChart
            foreach (var item in this.HostedCharts)
            {
                item.InvalidateAxes(true);
            }

            if (this.ResetZooming != null)
                this.ResetZooming(this, EventArgs.Empty);
        }

        /// <summary>
        /// Removes indicator from group
        /// </summary>
        /// <param name="chart">IndicatorChart instance</param>
        public void RemoveIndicator(IndicatorChart chart)
        {
            // A chart that is not a child of this grid is ignored, and no event is raised.
            if (LayoutRoot.Children.Contains(chart))
            {
                // A new delegate with the same target and method removes the handler added in
                // AddIndicator, since delegate removal compares target and method.
                chart.Panel.ResetZooming -= new EventHandler<EventArgs>(Panel_ResetZooming);

                // The layout changes before the chart leaves the list, because
                // RemoveIndicatorFromLayout uses HostedCharts.Count, still including this chart,
                // to tell whether it is the only one.
                RemoveIndicatorFromLayout(chart);
                // HasIndicators drops to false only when this removal empties the list, so the
                // next added chart again gets no splitter.
                if (charts.Remove(chart) && charts.Count == 0 && this.HasIndicators)
                    this.HasIndicators = false;

                if (this.RemovedIndicator != null)
                    this.RemovedIndicator(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Adjust height of the indicators
        /// </summary>
        /// <param name="prevIndicatorAreaHeight">Previous height of the area of indicators (if the main height was changed previously)</param>
        /// <param name="indicatorAreaMinHeight">Minimum allowable height of the area of indicators</param>
        /// <param name="prevMainChartHeight">Previous height of the main chart (if the height of indicator was changed previously)</param>
        /// <param name="mainChartMinHeight">Minimum allowable height of the main chart</param>
        /// <param name="verticalChange">Vertical change difference</param>
        public void ResizeIndicators(double prevIndicatorAreaHeight, double indicatorAreaMinHeight, double prevMainChartHeight, double mainChartMinHeight, double verticalChange)
        {
            // Scales every chart row by one coefficient so the indicator area shrinks by
            // verticalChange when it is positive and grows when it is negative. Splitter heights
            // are left out of the scaled total, and a zero change does nothing.
            if (verticalChange != 0)
            {
                // Children are n charts and n - 1 splitters, so halving the count gives the
                // splitter count: three charts give 5 / 2 = 2 splitters and 8 pixels.
                int totalSplitterHeight = LayoutRoot.Children.Count / 2 * splitterHeight;
                double coefficient = 0;

                // Growth is capped by the room the main chart has above its minimum. Example: area
                // 408 with 8 pixels of splitters, main chart 300 with minimum 250, change -80:
                // only 50 is available, so the coefficient is (400 + 50) / 400 = 1.125.
                if (verticalChange < 0 && prevMainChartHeight - mainChartMinHeight < -1 * verticalChange)
                {
                    coefficient = (prevIndicatorAreaHeight - totalSplitterHeight + (prevMainChartHeight - mainChartMinHeight)) / (prevIndicatorAreaHeight - totalSplitterHeight);
                }
                else if (verticalChange > 0 && prevIndicatorAreaHeight - indicatorAreaMinHeight < verticalChange)
                {
                    // Shrinking is capped so the area stops at its minimum: area 408, minimum 308
                    // and change 150 allow a loss of only 100, giving (400 - 100) / 400 = 0.75.
                    coefficient = (prevIndicatorAreaHeight - totalSplitterHeight - (prevIndicatorAreaHeight - indicatorAreaMinHeight)) / (prevIndicatorAreaHeight - totalSplitterHeight);
                }
                else
                {
                    // Within both limits the charts absorb the full change: area 408 with 8 pixels
                    // of splitters and change 40 gives (400 - 40) / 400 = 0.9.
                    coefficient = (prevIndicatorAreaHeight - totalSplitterHeight - verticalChange) / (prevIndicatorAreaHeight - totalSplitterHeight);
                }

                // Even rows are chart rows; odd splitter rows keep their fixed height. Each new
                // height is based on the row's rendered ActualHeight, so a 200-pixel chart becomes
                // 180 with coefficient 0.9.
                for (int i = 0; i < LayoutRoot.RowDefinitions.Count; i += 2)
                {
                    double height = LayoutRoot.RowDefinitions[i].ActualHeight * coefficient;
                    LayoutRoot.RowDefinitions[i].Height = new GridLength(height);
                }
            }
        }

        /// <summary>
        /// Resizes all indicators based on the given percent coefficient
        /// </summary>
        /// <param name="percent">Percent coefficient based on which all the indicators will be resized</param>
        /// <param name="totalHeight">Total height of indicator group (including its splitters)</param>
        public void ResizeIndicatorsWhenResizeWindow(double percent, double totalHeight)
        {
            // If infinity
            if (Double.IsNaN(percent) || Double.IsInfinity(percent))
                percent = 1;

            // Every chart row except the bottom one is multiplied by percent, and the bottom row
            // takes what remains of totalHeight after those rows and the splitters, so the rows
            // add up to totalHeight. A NaN or infinite percent was turned into 1 above, which
            // keeps all but the bottom row unchanged.
            double indicatorTotalHeight = 0;

            for (int i = 0; i < LayoutRoot.RowDefinitions.Count; i += 2)
            {
                // With 2n - 1 rows the bottom chart sits at index 2n - 2, the only even index
                // where Count equals i + 1; a single chart in row 0 takes the whole totalHeight.
                if (LayoutRoot.RowDefinitions.Count == i + 1)
                {
                    // Despite its name, this is the total splitter height, (n - 1) * 4. Example:
                    // rows 100, 4, 100 with percent 1.5 and totalHeight 300 give a top row of 150
                    // and a bottom row of 300 - 150 - 4 = 146.
                    double lastIndicatorHeight = LayoutRoot.RowDefinitions.Count / 2 * splitterHeight;
                    double indicatorHeight = totalHeight - indicatorTotalHeight - lastIndicatorHeight;

                    // When the scaled rows already exceed totalHeight, the bottom row gets 40
                    // pixels instead of a negative height, and the rows then overflow totalHeight.
                    if (indicatorHeight < 0)
                        indicatorHeight = indicatorRowMinHeight;

                    LayoutRoot.RowDefinitions[i].Height = new GridLength(indicatorHeight);
                }
                else
                {
                    // Calculate new value
                    double indicatorHeight = LayoutRoot.RowDefinitions[i].Height.Value * percent;

                    // Running sum of the scaled rows; the loop goes top to bottom, so the sum is
                    // complete when the bottom row is reached.
                    indicatorTotalHeight += indicatorHeight;
                    LayoutRoot.RowDefinitions[i].Height = new GridLength(indicatorHeight);
                }
            }
        }
        #endregion

        #region Indicator Methods

        /// <summary>
        /// Adds indicator to group layout.
        /// Updates definitions of indicators recalculating their heights
        /// </summary>
        /// <param name="chart">The chart.</param>
        /// <param name="indicatorGroupHeight">Height of the area of indicator group</param>
        /// <param name="availableIndicatorAreaHeight">Height of area of indicator group + available indicator area height</param>
        /// <param name="restoredHeight">Height of an indicator after restoration</param>
        protected void AddIndicatorToLayout(IndicatorChart chart, double indicatorGroupHeight, double? availableIndicatorAreaHeight, double? restoredHeight = null)
        {
            // Create and add splitter to indicator indicators
            GridSplitter splitter = null;
            // A splitter is made only when the group already holds a chart; it goes into row 1,
            // between the new chart in row 0 and the former top chart, and resizes those two rows.
            // Its name carries the current tick count so each splitter is named differently.
            if (HasIndicators)
            {
                splitter = new GridSplitter
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    ResizeDirection = GridResizeDirection.Rows,
                    Background = new SolidColorBrush(backGroundColor),
                    ResizeBehavior = GridResizeBehavior.PreviousAndNext,
                    ShowsPreview = true,
                    Height = splitterHeight,
                    Name = string.Format("Splitter{0}", DateTime.Now.Ticks)
                };
                // After each drag the handler re-clamps the two neighbouring rows to the 40-pixel
                // minimum.
                splitter.DragCompleted += Splitter_DragCompleted;
            }

            // Adjust other indicators if the height of the indicator greater then the height of the group available space
            // Shift all indicators down
            if (restoredHeight != null)
            {
                // Restore path: the stored height is used without shrinking other charts, but a
                // value below the grid's current ActualHeight is raised to that height.
                if (restoredHeight.Value < LayoutRoot.ActualHeight)
                    restoredHeight = LayoutRoot.ActualHeight;

                // Every existing chart and splitter moves down two rows to free row 0 for the
                // chart and row 1 for its splitter.
                foreach (UIElement ch in LayoutRoot.Children)
                {
                    int row = Grid.GetRow(ch);
                    Grid.SetRow(ch, row + 2);
                }

                // Add row definition and splitter for the restored height
                if (splitter != null)
                {
                    // Splitter rows are pinned to 4 pixels by equal MinHeight and MaxHeight, which
                    // lets the resize code treat odd rows as fixed.
                    LayoutRoot.RowDefinitions.Insert(0, new RowDefinition { Height = new GridLength(splitterHeight), MinHeight = splitterHeight, MaxHeight = splitterHeight });
                    Grid.SetRow(splitter, 1);
                    LayoutRoot.Children.Add(splitter);
                }

                // Add row definition and chart for the restored height
                LayoutRoot.RowDefinitions.Insert(0, new RowDefinition { Height = new GridLength(restoredHeight.Value) });
                // The chart row is inserted at index 0 after the splitter row, so the splitter row
                // ends up at index 1.
                Grid.SetRow(chart, 0);
            }
            else
            {
                // Adjust all other indicators height (oversize) 
                // Get count of indicators
                int indicatorCount = LayoutRoot.Children.Count / 2 + 1;

                // Calculate each indicator height (total height - splitters) / indicator count
                double heightForChart = 0;
                // The count above is the number of existing charts (m charts and m - 1 splitters
                // halve to m - 1, plus one), or 1 for an empty grid; the new chart's share divides
                // by at least 4.
                double restHeight = 0;

                // if available height for indicator group is set and the height of indicator group 
                // is already was changed (width of the main chart was changed, for example)
                if (availableIndicatorAreaHeight != null && availableIndicatorAreaHeight > indicatorGroupHeight)
                {
                    // When the caller offers more space than the group now has, the share comes
                    // from the larger height and the free space beyond the group is used first.
                    // Example: available 500, group 400, two charts: share 125, and restHeight =
                    // -(500 - 400 - 125) = 25 must still be taken from the existing charts.
                    heightForChart = availableIndicatorAreaHeight.Value / (indicatorCount < 4 ? 4 : indicatorCount);
                    restHeight = -1 * (availableIndicatorAreaHeight.Value - indicatorGroupHeight - heightForChart);
                }
                else
                {
                    // Without extra space the group keeps its height: a 400-pixel group with two
                    // charts gives the new chart 100 and takes the same 100 from the others.
                    heightForChart = indicatorGroupHeight / (indicatorCount < 4 ? 4 : indicatorCount);
                    restHeight = heightForChart;
                }

                // Depress all indicators to compensate adding new indicator
                double notCompensatedHeight = 0;
                // Only a positive restHeight shrinks existing charts; zero or less means the free
                // space covers the whole share.
                if (restHeight > 0)
                    notCompensatedHeight = PressAllIndicators(restHeight);

                // The shift comes after pressing, because PressAllIndicators finds each chart's
                // row definition by its current row number.
                foreach (UIElement ch in LayoutRoot.Children)
                {
                    int row = Grid.GetRow(ch);
                    Grid.SetRow(ch, row + 2);
                }

                // Add row definition and splitter for the new indicator
                if (splitter != null)
                {
                    LayoutRoot.RowDefinitions.Insert(0, new RowDefinition { Height = new GridLength(splitterHeight), MinHeight = splitterHeight, MaxHeight = splitterHeight });
                    Grid.SetRow(splitter, 1);
                    LayoutRoot.Children.Add(splitter);
                }

                // Add row definition and chart
                LayoutRoot.RowDefinitions.Insert(0, new RowDefinition { Height = new GridLength(heightForChart - notCompensatedHeight) });
                // The new row is reduced by the part of restHeight the existing charts could not
                // give up, so that shortfall is not added to the group's height.
                Grid.SetRow(chart, 0);
            }

            // Add chart
            LayoutRoot.Children.Add(chart);
        }

        /// <summary>
        /// Spreads lessHeight evenly over the existing chart rows and returns the part, at most 1
        /// pixel, that could not be removed. A row that would go negative is clamped to 0 and its
        /// shortfall is spread again by a recursive call. Example: rows 100 and 10 with lessHeight
        /// 40 lose 20 each, giving 80 and 0 with 10 left over; the next pass takes 5 from each, and
        /// so on until 1 or less remains.
        /// </summary>
        private double PressAllIndicators(double lessHeight)
        {
            // Calculate number of indicators and splitters
            int indicatorCount = LayoutRoot.Children.Count == 1 ? 1 : LayoutRoot.Children.Count / 2 + 1;

            // Divide lessHeight by number of indicator
            lessHeight /= indicatorCount;

            // The chart count comes from the children, which are n charts and n - 1 splitters; an
            // empty or one-child grid counts as 1, so the division is never by zero.
            double unabledToCompensate = 0;

            // Press all indicators
            for (int i = 0; i < LayoutRoot.Children.Count; i++)
            {
                // Splitter children are skipped; only chart rows are shrunk.
                if (LayoutRoot.Children[i] is IndicatorChart)
                {
                    int row = Grid.GetRow(LayoutRoot.Children[i]);

                    double height = LayoutRoot.RowDefinitions[row].Height.Value - lessHeight;
                    if (height < 0)
                    {
                        unabledToCompensate += (-1 * height);
                        height = 0;
                    }
                    LayoutRoot.RowDefinitions[row].Height = new GridLength(height);
                }
            }

            // Recursion stops once the leftover is 1 pixel or less, and that leftover goes back to
            // the caller.
            if (unabledToCompensate > 1)
                return PressAllIndicators(unabledToCompensate);

            return unabledToCompensate;
        }

        /// <summary>
        /// The row below the splitter is indicatorOne (currentRow) and the row above is
        /// indicatorTwo (currentRow - 2). Their combined ActualHeight is redistributed so neither
        /// falls under 40 pixels whenever the pair can fit two such rows.
        /// </summary>
        private void Splitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            if (sender is GridSplitter)
            {
                int currentRow = Grid.GetRow(sender as GridSplitter) + 1;

                // ActualHeight is the last rendered height; every branch below keeps the pair's
                // sum unchanged.
                double indicatorOneHeight = LayoutRoot.RowDefinitions[currentRow].ActualHeight;
                double indicatorTwoHeight = LayoutRoot.RowDefinitions[currentRow - 2].ActualHeight;

                // Update new height
                double newIndicatorOneHeight = LayoutRoot.RowDefinitions[currentRow].Height.Value;
                double newIndicatorTwoHeight = LayoutRoot.RowDefinitions[currentRow - 2].Height.Value;

                // Check min allowed height for indicators
                if (indicatorOneHeight + indicatorTwoHeight < 80)
                {
                    // A pair under 80 pixels cannot give both rows 40, so each gets half: rows of
                    // 30 and 40 become 35 each.
                    LayoutRoot.RowDefinitions[currentRow].Height = new GridLength((indicatorTwoHeight + indicatorOneHeight) / 2);
                    LayoutRoot.RowDefinitions[currentRow - 2].Height = new GridLength((indicatorTwoHeight + indicatorOneHeight) / 2);
                }
                else if (e.VerticalChange < 0 && indicatorTwoHeight < -1 * e.VerticalChange)
                {
                    // Dragging up farther than the upper row is tall leaves it at 40 and gives the
                    // rest to the lower row: upper 60, lower 100, change -90 give 40 and 120.
                    newIndicatorTwoHeight = indicatorRowMinHeight;
                    newIndicatorOneHeight = indicatorOneHeight + indicatorTwoHeight - indicatorRowMinHeight;
                    LayoutRoot.RowDefinitions[currentRow].Height = new GridLength(newIndicatorOneHeight);
                    LayoutRoot.RowDefinitions[currentRow - 2].Height = new GridLength(newIndicatorTwoHeight);
                }
                else if (e.VerticalChange > 0 && indicatorOneHeight < e.VerticalChange)
                {
                    // Mirror case downwards: upper 100, lower 60, change 90 give a lower row of 40
                    // and an upper row of 120.
                    newIndicatorOneHeight = indicatorRowMinHeight;
                    newIndicatorTwoHeight = indicatorOneHeight + indicatorTwoHeight - indicatorRowMinHeight;
                    LayoutRoot.RowDefinitions[currentRow].Height = new GridLength(newIndicatorOneHeight);
                    LayoutRoot.RowDefinitions[currentRow - 2].Height = new GridLength(newIndicatorTwoHeight);
                }
                else
                {
                    // Update new height
                    newIndicatorOneHeight = indicatorOneHeight - e.VerticalChange;
                    // The usual case moves the change from the lower row to the upper one.
                    // Example: upper 100, lower 100, change 80 give lower 20 and upper 180; the
                    // clamp below then sets lower to 40 and upper to 160.
                    newIndicatorTwoHeight = indicatorTwoHeight + e.VerticalChange;
                    // Each clamp takes the missing height from the other row, so the pair still
                    // adds up to its original total.
                    if (newIndicatorTwoHeight < indicatorRowMinHeight)
                    {
                        newIndicatorOneHeight = newIndicatorOneHeight - indicatorRowMinHeight + newIndicatorTwoHeight;
                        newIndicatorTwoHeight = indicatorRowMinHeight;
                    }

                    if (newIndicatorOneHeight < indicatorRowMinHeight)
                    {
                        newIndicatorTwoHeight = newIndicatorTwoHeight - indicatorRowMinHeight + newIndicatorOneHeight;
                        newIndicatorOneHeight = indicatorRowMinHeight;
                    }

                    LayoutRoot.RowDefinitions[currentRow].Height = new GridLength(newIndicatorOneHeight);
                    LayoutRoot.RowDefinitions[currentRow - 2].Height = new GridLength(newIndicatorTwoHeight);
                }
            }
        }

        /// <summary>
        /// Removes indicator from group layout.
        /// Updates definitions of indicators recalculating their heights
        /// </summary>
        /// <param name="chart">The chart.</param>
        protected void RemoveIndicatorFromLayout(IndicatorChart chart)
        {
            // Removes the chart's row and one neighbouring splitter row, or only the chart row
            // when it is the sole chart. A bottom chart takes the splitter above it; any other
            // chart takes the splitter below it.
            int currentRow = Grid.GetRow(chart);
            // Calculate removing elements count (chart + one splitter)

            // If we remove first chart  in the firstList
            int removeElementsCount = HostedCharts.Count == 1 ? 1 : 2;
            // Row of the splitter to remove; its attached Grid.Row still holds that old index
            // because children are only renumbered at the end.
            int removedPosition = 0;

            // If the last splitter in the list
            if (removeElementsCount != 1 && LayoutRoot.RowDefinitions.Count - 1 == currentRow)
            {
                // Example with charts in rows 0, 2 and 4: removing row 4 drops row definitions 3
                // and 4 and the splitter in row 3.
                LayoutRoot.RowDefinitions.RemoveRange(currentRow - 1, removeElementsCount);
                removedPosition = currentRow - 1;
            }
            else
            {
                // Removing row 2 instead drops definitions 2 and 3 and the splitter in row 3; the
                // chart in row 4 is renumbered to 2 below.
                LayoutRoot.RowDefinitions.RemoveRange(currentRow, removeElementsCount);
                removedPosition = currentRow + 1;
            }

            if (removeElementsCount > 1)
            {
                foreach (UIElement ch in LayoutRoot.Children)
                {
                    int row = Grid.GetRow(ch);
                    if (removedPosition == row)
                    {
                        // The loop exits right after removing, since changing Children while
                        // enumerating it would throw.
                        LayoutRoot.Children.Remove(ch);
                        break;
                    }
                }
            }

            LayoutRoot.Children.Remove(chart);

            // Shift all indicators and splitters down
            foreach (UIElement ch in LayoutRoot.Children)
            {
                // Everything below the removed chart moves up two rows to close the gap; nothing
                // moves when the bottom chart was removed.
                int row = Grid.GetRow(ch);
                if (row > currentRow)
                {
                    Grid.SetRow(ch, row - 2);
                }
            }

            // With a single chart left, its row is raised to IndicatorGroupMinHeight if it is
            // smaller.
            if (LayoutRoot.Children.Count == 1)
            {
                if (LayoutRoot.RowDefinitions[0].Height.Value < this.IndicatorGroupMinHeight)
                {
                    LayoutRoot.RowDefinitions[0].Height = new GridLength(this.IndicatorGroupMinHeight);
                }
            }
        }

        /// <summary>
        /// Gets indicator series by indicator type.
        /// Creates neccessary indicator and sets binding
        /// </summary>
        /// <param name="type">Required indicator type</param>
        /// <returns>Indicator instance of type IndicatorSeries with set binding properties</returns>
        protected IndicatorChart TryGetIndicatorSeries(IndicatorType type, ChartGrid chartGrid)
        {
            // Builds a fresh panel with the group's current background, zoom animation, gradient
            // scheme and, when given, a copy of the chart grid settings, then picks marker lines
            // and the series for the type.
            StandalonePanel panel = new StandalonePanel();
            panel.BackgroundColor = this.BackgroundColor;
            panel.IsZoomAnimated = this.IsZoomAnimated;
            panel.SetGradientScheme(this.isGradientBackgroundEnabled,
                this.gradientBackgroundColorStart, this.gradientBackgroundColorEnd, this.gradientBackgroundAngle);
            if (chartGrid != null)
                panel.ChartGrid.Copy(chartGrid);

            IndicatorSeries series = null;

            // Each case sets the panel's marker lines at fixed values before creating the series;
            // Volume gets none, and a type without a case leaves series null.
            switch (type)
            {
                case IndicatorType.RSI:
                    panel.SetMarkerLines(new MarkerLine[]{
                        new MarkerLine(panel, false, System.Drawing.Drawing2D.DashStyle.Solid, 70),
                        new MarkerLine(panel, true, System.Drawing.Drawing2D.DashStyle.Solid, 50),
                        new MarkerLine(panel, false, System.Drawing.Drawing2D.DashStyle.Solid, 30)
                    });
                    series = new RSI(panel);
                    break;
                case IndicatorType.Stochastic:
                    panel.SetMarkerLines(new MarkerLine[]{
                        new MarkerLine(panel, false, System.Drawing.Drawing2D.DashStyle.Solid, 70),
                        new MarkerLine(panel, true, System.Drawing.Drawing2D.DashStyle.Solid, 50),
                        new MarkerLine(panel, false, System.Drawing.Drawing2D.DashStyle.Solid, 30)
                    });
                    series = new Stochastic(panel);
                    break;
                case IndicatorType.MACD:
                    panel.SetMarkerLines(new MarkerLine[]{
                        new MarkerLine(panel, true, System.Drawing.Drawing2D.DashStyle.Solid, 0)
                    });
                    series = new MACD(panel);
                    break;
                case IndicatorType.Volume:
                    series = new Volume(panel);
                    break;
                case IndicatorType.TRIX:
                    panel.SetMarkerLines(new MarkerLine[]{
                        new MarkerLine(panel, true, System.Drawing.Drawing2D.DashStyle.Solid, 0)
                    });
                    series = new TRIX(panel);
                    break;
                case IndicatorType.PPO:
                    panel.SetMarkerLines(new MarkerLine[]{
                        new MarkerLine(panel, true, System.Drawing.Drawing2D.DashStyle.Solid, 0)
                    });
                    series = new PPO(panel);
                    break;
                case IndicatorType.Momentum:
                    panel.SetMarkerLines(new MarkerLine[]{
                        new MarkerLine(panel, true, System.Drawing.Drawing2D.DashStyle.Solid, 100)
                    });
                    series = new Momentum(panel);
                    break;
                case IndicatorType.OBV:
                    panel.SetMarkerLines(new MarkerLine[]{
                        new MarkerLine(panel, true, System.Drawing.Drawing2D.DashStyle.Solid, 0)
                    });
                    series = new OBV(panel);
                    break;
                case IndicatorType.AccumlationDistribution:
                    panel.SetMarkerLines(new MarkerLine[]{
                        new MarkerLine(panel, true, System.Drawing.Drawing2D.DashStyle.Solid, 0)
                    });
                    series = new AccumlationDistribution(panel);
                    break;
                case IndicatorType.CMF:
                    panel.SetMarkerLines(new MarkerLine[]{
                        new MarkerLine(panel, true, System.Drawing.Drawing2D.DashStyle.Solid, 0)
                    });
                    series = new CMF(panel);
                    break;
                case IndicatorType.PVO:
                    panel.SetMarkerLines(new MarkerLine[]{
                        new MarkerLine(panel, true, System.Drawing.Drawing2D.DashStyle.Solid, 0)
                    });
                    series = new PVO(panel);
                    break;
                case IndicatorType.ATR:
                    panel.SetMarkerLines(new MarkerLine[]{
                        new MarkerLine(panel, true, System.Drawing.Drawing2D.DashStyle.Solid, 0)
                    });
                    series = new ATR(panel);
                    break;
                case IndicatorType.CCI:
                    panel.SetMarkerLines(new MarkerLine[]{
                        new MarkerLine(panel, false, System.Drawing.Drawing2D.DashStyle.Solid, 100),
                        new MarkerLine(panel, true, System.Drawing.Drawing2D.DashStyle.Solid, 0),
                        new MarkerLine(panel, false, System.Drawing.Drawing2D.DashStyle.Solid, -100)
                    });
                    series = new CCI(panel);
                    break;
                case IndicatorType.ADX:
                    panel.SetMarkerLines(new MarkerLine[]{
                        new MarkerLine(panel, false, System.Drawing.Drawing2D.DashStyle.Solid, 40),
                        new MarkerLine(panel, true, System.Drawing.Drawing2D.DashStyle.Solid, 30),
                        new MarkerLine(panel, false, System.Drawing.Drawing2D.DashStyle.Solid, 20)
                    });
                    series = new ADX(panel);
                    break;
                case IndicatorType.ROC:
                    panel.SetMarkerLines(new MarkerLine[]{
                        new MarkerLine(panel, true, System.Drawing.Drawing2D.DashStyle.Solid, 0)
                    });
                    series = new ROC(panel);
                    break;
            }

            // Null goes back for an unhandled type, and AddIndicator treats that as failure.
            if (series == null || panel == null)
                return null;

            // Set binding
            panel.SetBinding(ChartPanel.LegendProperty, new Binding(LegendProperty.Name) { Source = this, Mode = BindingMode.OneWay });
            // One-way bindings make later changes to the group's Legend and MainAxis flow into
            // this panel.
            panel.SetBinding(ChartPanel.MainAxisProperty, new Binding(MainAxisProperty.Name) { Source = this, Mode = BindingMode.OneWay });
            panel.Indicator = series;

            // The chart is not yet in the grid or the list; AddIndicator places it there.
            return new IndicatorChart(this) { Panel = panel };
        }

        #endregion

        #region IPersistencyProvider Members

        /// <summary>
        /// Rebuilds Adapter.Charts from the hosted charts in list order, numbering them from 1 and
        /// storing each chart's row height. Row (ind - 1) * 2 is that chart's row only while list
        /// order matches row order. With no charts, Charts ends up null.
        /// </summary>
        public void UpdateAdapter()
        {
            if (this.Adapter == null)
                this.Adapter = new PersistencyAdapter();

            if (this.Adapter.Charts != null)
            {
                this.Adapter.Charts.Clear();
                this.Adapter.Charts = null;
            }

            int ind = 1;
            foreach (var chart in this.HostedCharts)
            {
                if (this.Adapter.Charts == null)
                    this.Adapter.Charts = new List<IndicatorChart.PersistencyAdapter>();

                chart.UpdateAdapter(ind);
                // Example: the third chart, ind 3, reads row definition 4; Height.Value is the
                // stored pixel height, not the rendered one.
                chart.Adapter.ChartHeight = LayoutRoot.RowDefinitions[(ind - 1) * 2].Height.Value;
                this.Adapter.Charts.Add(chart.Adapter);
                ind++;
            }
        }

        /// <summary>
        /// Builds the same snapshot as UpdateAdapter, but into a new adapter that is returned,
        /// leaving this group's Adapter untouched.
        /// </summary>
        public PersistencyAdapter CreateAdapter()
        {
            PersistencyAdapter adapter = new PersistencyAdapter();

            if (adapter.Charts != null)
            {
                adapter.Charts.Clear();
                adapter.Charts = null;
            }

            int ind = 1;
            foreach (var chart in this.HostedCharts)
            {
                if (adapter.Charts == null)
                    adapter.Charts = new List<IndicatorChart.PersistencyAdapter>();

                IndicatorChart.PersistencyAdapter chartAdpt = chart.CreateAdapter(ind);
                chartAdpt.ChartHeight = LayoutRoot.RowDefinitions[(ind - 1) * 2].Height.Value;
                adapter.Charts.Add(chartAdpt);
                ind++;
            }

            return adapter;
        }

        /// <summary>
        /// Serialized under the XML type name IndicatorGroupAdapter; Charts holds one entry per
        /// chart with its position and height.
        /// </summary>
        [XmlType(TypeName = "IndicatorGroupAdapter")]
        public class PersistencyAdapter : Persistency.PersistencyAdapter
        {
            #region IChartAdapter Members

            [SerializationTarget]
            public List<IndicatorChart.PersistencyAdapter> Charts { get; set; }

            #endregion
        }

        /// <summary>
        /// Clears only the list; grid rows, children and HasIndicators stay as they are.
        /// </summary>
        public void IndicatorGroupClean()
        {
            HostedCharts.Clear();
        }

        /// <summary>
        /// Rebuilds charts from Adapter.Charts. Each AddIndicator call puts its chart on top, so
        /// entries are added in descending Position: positions 3, 2, 1 end with position 1 in the
        /// top row.
        /// </summary>
        public void RestoreFromAdapter()
        {
            if (this.Adapter != null && this.Adapter.Charts != null)
            {
                // Get charts in descending order and add indicators by type to group
                foreach (var adapter in this.Adapter.Charts.OrderBy(o => o.Position).Reverse().ToList())
                {

                    // -1 marks that no type was found; otherwise the type comes from the first
                    // non-null indicator adapter in the listed order.
                    IndicatorType indType = (IndicatorType)(-1);

                    // Get indicator type
                    if (adapter.Panel.Indicator != null) indType = adapter.Panel.Indicator.Type;
                    else if (adapter.Panel.Indicator2Period != null) indType = adapter.Panel.Indicator2Period.Type;
                    else if (adapter.Panel.Indicator3Period != null) indType = adapter.Panel.Indicator3Period.Type;
                    else if (adapter.Panel.AdxAdapter != null) indType = adapter.Panel.AdxAdapter.Type;
                    else if (adapter.Panel.AtrAdapter != null) indType = adapter.Panel.AtrAdapter.Type;
                    else if (adapter.Panel.MacdAdapter != null) indType = adapter.Panel.MacdAdapter.Type;
                    else if (adapter.Panel.StochasticAdapter != null) indType = adapter.Panel.StochasticAdapter.Type;
                    else if (adapter.Panel.VolumeAdapter != null) indType = adapter.Panel.VolumeAdapter.Type;

                    // An entry with no indicator adapter ends the whole restore, so entries after
                    // it are not added.
                    if ((int)indType == -1)
                        return;

                    // Add
                    if (this.AddIndicator(indType, null, ChartPanelAction.Default, 0, 0, null, null, adapter.ChartHeight))
                    {
                        // The saved height was passed as the restored height, so the restore path
                        // of AddIndicatorToLayout ran and no other chart was shrunk. charts[0] is
                        // the chart just added, which now takes the saved adapter and applies it.
                        charts[0].Adapter = adapter;
                        charts[0].RestoreFromAdapter();
                    }
                }
            }
        }

        #endregion

        #region UI Events

        /// <summary>
        /// A Shift press on a chart starts a possible reorder: the event is marked handled, the
        /// chart and its row are found by hit testing, and the press state is stored on the grid.
        /// Without Shift the event passes through untouched.
        /// </summary>
        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (KeyboardHelper.IsShiftDown)
            {
                e.Handled = true;

                Grid grid = (Grid)sender;
                fromUI = GetBoundItemFromPoint(grid, e.GetPosition(grid), out from);

                if (fromUI != null)
                {
                    grid.SetValue(IsDownProperty, true);
                    grid.SetValue(DraggingElementProperty, fromUI);
                    grid.SetValue(StartPointProperty, e.GetPosition(grid));
                }
            }
        }

        /// <summary>
        /// Maps a hit-test result back to its chart by walking fixed parent chains: a Rectangle two
        /// levels below the chart, or a Layer inside a Canvas, StandalonePanel and Grid. Any other
        /// element gives null and a position of -1.
        /// </summary>
        private IndicatorChart GetBoundItemFromPoint(Grid box, Point point, out int position)
        {
            UIElement element = box.InputHitTest(point) as UIElement;
            IndicatorChart fromUI = null;

            if (element is System.Windows.Shapes.Rectangle)
                fromUI = (IndicatorChart)((Grid)((System.Windows.Shapes.Rectangle)element).Parent).Parent;
            else if (element is Layer)
                fromUI = ((((element as Layer).Parent as Canvas).Parent as StandalonePanel).Parent as Grid).Parent as IndicatorChart;

            position = fromUI != null ? Grid.GetRow(fromUI) : -1;
            return fromUI;
        }

        /// <summary>
        /// Starts the drag only once the pointer has moved past the system minimum drag distance on
        /// either axis from the press point.
        /// </summary>
        private void LayoutRoot_MouseMove(object sender, MouseEventArgs e)
        {
            Grid grid = (Grid)sender;

            if (!(Boolean)grid.GetValue(IsDownProperty))
            {
                return;
            }

            Point startPoint = (Point)grid.GetValue(StartPointProperty);

            if ((Math.Abs(e.GetPosition(grid).X - startPoint.X) > SystemParameters.MinimumHorizontalDragDistance) ||
                (Math.Abs(e.GetPosition(grid).Y - startPoint.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                DragStarted(grid);
            }
        }

        private void DragStarted(Grid grid)
        {
            // IsDown is cleared first so later mouse moves do not start a second drag; DoDragDrop
            // then blocks until the drop ends, with the chart stored under its own type as the
            // data format.
            grid.ClearValue(IsDownProperty);

            IndicatorChart obj = (IndicatorChart)grid.GetValue(DraggingElementProperty);

            DataObject data = new DataObject(typeof(IndicatorChart), obj);
            DragDrop.DoDragDrop(grid, data, DragDropEffects.Move | DragDropEffects.Copy);
        }

        /// <summary>
        /// Ends any pending press that never became a drag by clearing all three attached values.
        /// </summary>
        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Grid grid = (Grid)sender;

            grid.ClearValue(IsDownProperty);
            grid.ClearValue(DraggingElementProperty);
            grid.ClearValue(StartPointProperty);

            e.Handled = true;
        }

        /// <summary>
        /// Swaps the dragged chart with the chart under the pointer, only while Shift is still held
        /// and only for data carrying an IndicatorChart; if either chart is missing nothing
        /// happens.
        /// </summary>
        private void LayoutRoot_Drop(object sender, DragEventArgs e)
        {
            if (KeyboardHelper.IsShiftDown)
            {
                Grid grid = (Grid)sender;

                if (e.Data.GetDataPresent(typeof(IndicatorChart)))
                {

                    IndicatorChart toUI = GetBoundItemFromPoint(grid, e.GetPosition(grid), out to);

                    if (toUI == null || fromUI == null)
                        return;

                    // Drag and Change row definition
                    LayoutRoot.RowDefinitions[to].Height = new GridLength(fromUI.ActualHeight);
                    // Row heights are swapped along with the charts so each keeps its own size: a
                    // 120-pixel chart in row 0 dropped on an 80-pixel chart in row 4 leaves row 4
                    // at 120 and row 0 at 80.
                    LayoutRoot.RowDefinitions[from].Height = new GridLength(toUI.ActualHeight);

                    Grid.SetRow(toUI, from);
                    Grid.SetRow(fromUI, to);

                    // The list entries are swapped too, keeping list index k matched to row 2k for
                    // the persistence code.
                    var toIndex = HostedCharts.IndexOf(toUI);
                    var fromIndex = HostedCharts.IndexOf(fromUI);

                    HostedCharts[toIndex] = fromUI;
                    HostedCharts[fromIndex] = toUI;

                    // Reports Copy when Control is held and Move otherwise; in both cases the
                    // charts were swapped above.
                    e.Effects = (e.KeyStates & DragDropKeyStates.ControlKey) != 0 ? DragDropEffects.Copy : DragDropEffects.Move;
                    e.Handled = true;
                }
            }
        }

        #endregion

        #region Delete / Select Elements

        /// <summary>
        /// Forwards to every hosted chart.
        /// </summary>
        internal void DeleteAllChartDrawing()
        {
            foreach (var chart in this.HostedCharts)
            {
                chart.DeleteAllChartDrawing();
            }
        }

        /// <summary>
        /// Forwards to every hosted chart, clearing selections across the whole group.
        /// </summary>
        internal void DeselectSelectedElements()
        {
            foreach (var chart in this.HostedCharts)
            {
                chart.DeselectSelectedElements();
            }
        }
        #endregion

        /// <summary>
        /// Returns rows / 2 * 4 + rows / 2 + 1 in integer arithmetic. Three charts make 5 rows,
        /// giving 2 * 4 + 2 + 1 = 11; a single chart gives 1.
        /// </summary>
        internal int GetMinHeightIndicatorGroup()
        {
            // Charts height - MainChart and Indicators
            // Splitters height - one for chart and one for indicators group
            return LayoutRoot.RowDefinitions.Count / 2 * splitterHeight + LayoutRoot.RowDefinitions.Count / 2 + 1;
        }
    }
}
