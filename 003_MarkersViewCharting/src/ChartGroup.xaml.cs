/*
 * Hosts one price chart, a stack of indicator panes below a splitter, and a shared time axis, and
 * keeps them in step. Settings such as background, gradient, zoom mode, drawing suspension and
 * grid style are pushed from here to the main panel, each indicator panel and the axis. Ticker and
 * interval changes reset the axis and raise AdditionalDataRequested so the host can supply data. A
 * per-interval viewport history lets a return to an interval reuse its earlier start and size.
 * Instrument changes and drawing edits go into an UndoRedo object whose state is announced through
 * UndoRedoChanged. UpdateAdapter and CreateAdapter collect state from the children into a nested
 * adapter, and OnRestoreFromAdapter applies it back in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Xml.Serialization;
using Markers.Base;
using Markers.Compatibility.Charting;
using Markers.Persistency;
using Markers.View.Charting.Axes;
using Markers.View.Charting.Core.Axes;
using Markers.View.Charting.Core.Trading;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.UserControls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Markers.View.Charting
{
    /// <summary>
    /// Interaction logic for ChartGroup.xaml
    /// </summary>
    public partial class ChartGroup : UserControl, IPersistencyAdapterProvider<ChartGroup.PersistencyAdapter>
    {
        /// <summary>
        /// Raised with the axis's own arguments when it runs past the loaded data, and with an
        /// Amount request after a ticker change or an interval change that has no stored history;
        /// the host is expected to load bars in response.
        /// </summary>
        public event EventHandler<ViewportExceededEventArgs> AdditionalDataRequested;
        public event EventHandler<ChartActionEventArgs> ChartActionChanged;
        public event EventHandler<MouseEventArgs> ChartMouseMove;
        public event EventHandler<ViewportChangedEventArgs> MainAxisViewportChanged;
        public event EventHandler<EventArgs> CurrentIntervalChanged;
        public event EventHandler<EventArgs> RestoreComleted;
        public event EventHandler<ChartGroupAdapterRestoreErrorEventArgs> AdapterRestoreError;

        private bool isDrawingSuspended;
        private bool isZoomAnimated;
        private Color backGroundColor;
        private bool isGradientBackgroundEnabled;
        private Color gradientBackgroundColorStart;
        private Color gradientBackgroundColorEnd;
        private int gradientBackgroundAngle;
        /// <summary>
        /// Remembers, per interval, the viewport start date, viewport size and auto-planning-area
        /// flag that were last shown for that interval. It is cleared on every ticker change, so
        /// entries always describe the current instrument.
        /// </summary>
        private readonly Dictionary<Interval, HistoryEntry> viewportHistory = new Dictionary<Interval, HistoryEntry>();
        private UndoRedo undoRedo;
       
        /// <summary>
        /// Set by InstrumentumUndoRedo just before it assigns ActiveTicker, and cleared by
        /// OnActiveTickerChanged. This stops a ticker change that comes from an undo or redo from
        /// being recorded as a new undo step.
        /// </summary>
        private bool isUndoRedo = false;

        private bool isRestored = false;
        private bool isRestoreError = false;
        private bool isActive = false;
        private bool isVisibleChart = true;

        /// <summary>
        /// Makes RestoreStrategyFromAdapter act at most once per instance, even though
        /// OnRestoreFromAdapter calls it on every attempt, including attempts that return early
        /// because the layout has no height yet.
        /// </summary>
        private bool isStrategyRestored = false;

        #region Depenedency property: ChartingSource

        public static readonly DependencyProperty ChartingSourceProperty = DependencyProperty.Register("ChartingSource",
            typeof (OrderedStockDataCollection),
            typeof (ChartGroup),
            new UIPropertyMetadata(null, OnChartingSourcePropertyChanged));

        [Category("Markers Settings")]
        public OrderedStockDataCollection ChartingSource
        {
            get { return (OrderedStockDataCollection) GetValue(ChartingSourceProperty); }
            set { SetValue(ChartingSourceProperty, value); }
        }

        private static void OnChartingSourcePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as ChartGroup).OnChartingSourceChanged((OrderedStockDataCollection) e.OldValue,
                (OrderedStockDataCollection) e.NewValue);
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one, so only
        /// the collection currently bound as ChartingSource reaches the handler. Either side may be
        /// null, for example when a source is first set or when it is cleared.
        /// </summary>
        private void OnChartingSourceChanged(OrderedStockDataCollection oldList, OrderedStockDataCollection newList)
        {
            if (oldList != null)
            {
                oldList.CollectionChanged -= OnCollectionChanged;
            }
            if (newList != null)
            {
                newList.CollectionChanged += OnCollectionChanged;
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        #endregion

        #region IsTickerSelected Property

        public static readonly DependencyProperty IsTickerSelectedProperty = DependencyProperty.Register(
            "IsTickerSelected",
            typeof (bool),
            typeof (ChartGroup),
            new UIPropertyMetadata(false));

        [Category("Markers Settings")]
        public bool IsTickerSelected
        {
            get { return (bool) GetValue(IsTickerSelectedProperty); }
            set { SetValue(IsTickerSelectedProperty, value); }
        }
        #endregion

        #region ActiveTicker Property

        public static readonly DependencyProperty ActiveTickerProperty = DependencyProperty.Register("ActiveTicker",
            typeof (TickerItem),
            typeof (ChartGroup),
            new UIPropertyMetadata(null, OnActiveTickerPropertyChanged));

        [Category("Markers Settings")]
        public TickerItem ActiveTicker
        {
            get { return (TickerItem) GetValue(ActiveTickerProperty); }
            set { SetValue(ActiveTickerProperty, value); }
        }

        private static void OnActiveTickerPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as ChartGroup).OnActiveTickerChanged((TickerItem) e.NewValue, (TickerItem) e.OldValue);
        }

        /// <summary>
        /// Runs only when the dependency property actually changes value. It resets the charts for
        /// the new instrument, records the old instrument for undo, and asks the host for a fresh
        /// batch of data. A null newValue shows the warning box and leaves IsTickerSelected false,
        /// but a data request is still raised.
        /// </summary>
        private void OnActiveTickerChanged(TickerItem newValue, TickerItem oldValue)
        {
            if (MainChart.Panel.ActiveTicker != null)
            {
                // IsTickerDiff is true when the ticker has been cleared or its Id differs from the
                // one the main panel currently holds. It is computed before the panel receives any
                // new data.
                MainChart.Panel.IsTickerDiff = newValue == null || MainChart.Panel.ActiveTicker.Id != newValue.Id;
            }

            ToggleWarningVisibility(newValue);

            // Stored viewports belong to the previous instrument and would place the new one at
            // wrong dates, so they are dropped here.
            ClearHistory();

            if (!isUndoRedo)
            {
                if (oldValue != null)
                {
                    // The adapter snapshot taken here still holds the old instrument's layout,
                    // indicators and drawings, because nothing has been removed yet. An instrument
                    // undo can therefore bring back the whole chart, not just the ticker. Drawing
                    // undo history is cleared, because its drawings are removed a few lines below.
                    undoRedo.AddInstrumentumUndo(CreateAdapter(), oldValue);
                    undoRedo.ClearChartDrawingUndoRedo();

                    if (UndoRedoChanged != null)
                    {
                        UndoRedoChanged(this, undoRedo.GetUndoRedoEventArgs());
                    }
                }
            }
            else
            {
                isUndoRedo = false;
            }

            MainChart.InvalidateAxesWithoutDataLoad();
            MainChart.Panel.RemoveChartDrawings();
            foreach (var ic in indicatorGroup.HostedCharts)
            {
                ic.Panel.RemoveChartDrawings();
            }

            IsTickerSelected = newValue != null;

            // Resetting the axis makes the next data load behave like a first load, with automatic
            // planning-area sizing and no leftover values from the previous instrument.
            mainAxis.AutoPlanningAreaSize = true;
            mainAxis.IsFirstDataLoad = true;
            mainAxis.ClearValues();

            // After a restore or a tree-view load, the request always asks for the default
            // starting count plus the default extra count; for example, 200 + 50 asks for 250
            // bars. Otherwise a non-zero OldDataCount, carried over from the previous view, is
            // asked for instead. IsLoadTreeView is consumed here, so it affects only one ticker
            // change.
            if (IsRestored || IsLoadTreeView)
            {
                IsLoadTreeView = false;
                OnDataUpdateRequested(new ViewportExceededEventArgs(ViewportExceededEventArgs.RequestType.Amount,
                    DefaultSettings.Instance.DefaultStartingDataCount + DefaultSettings.Instance.DefaultPlusDataCount,
                    0, null, null, true));
            }
            else
            {
                OnDataUpdateRequested(new ViewportExceededEventArgs(ViewportExceededEventArgs.RequestType.Amount,
                    OldDataCount != 0
                    ? OldDataCount
                    : DefaultSettings.Instance.DefaultStartingDataCount + DefaultSettings.Instance.DefaultPlusDataCount,
                    0, null, null, true));
            }
        }

        private void ToggleWarningVisibility(TickerItem activeTicker)
        {
            warningBox.Visibility = activeTicker == null
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
        #endregion

        #region WarningMessage Property

        public static readonly DependencyProperty WarningMessageProperty = DependencyProperty.Register("WarningMessage",
            typeof (string),
            typeof (ChartGroup));

        [Category("Markers Settings")]
        public string WarningMessage
        {
            get { return (string) GetValue(WarningMessageProperty); }
            set { SetValue(WarningMessageProperty, value); }
        }
        #endregion

        #region CurrentInterval Property

        public static readonly DependencyProperty CurrentIntervalProperty = DependencyProperty.Register("CurrentInterval",
            typeof (Interval),
            typeof (ChartGroup),
            new UIPropertyMetadata(Interval.Daily, OnCurrentIntervalPropertyChanged));

        [Category("Markers Settings")]
        public Interval CurrentInterval
        {
            get { return (Interval) GetValue(CurrentIntervalProperty); }
            set { SetValue(CurrentIntervalProperty, value); }
        }

        private static void OnCurrentIntervalPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as ChartGroup).OnCurrentIntervalChanged((Interval) e.OldValue);
        }

        /// <summary>
        /// The current viewport is saved under the old interval before the axis and panel switch to
        /// the new one. If the new interval has a stored entry, that viewport is reapplied without
        /// loading data. If not, and a ticker is set, the axis is reset and a default-sized data
        /// request is raised. Example: Daily to Weekly stores Daily's start and size; going back to
        /// Daily restores them.
        /// </summary>
        private void OnCurrentIntervalChanged(Interval oldValue)
        {
            if (CurrentIntervalChanged != null)
            {
                CurrentIntervalChanged(this, new EventArgs());
            }

            // A null start date means the axis has nothing to save, so no history entry is written
            // for the old interval.
            DateTime? minMax = mainAxis.GetViewportStartDate();

            if (minMax != null)
            {
                 UpdateHistory(oldValue, minMax.Value, mainAxis.ViewportSize, mainAxis.AutoPlanningAreaSize);
            }

            mainAxis.CurrentInterval = CurrentInterval;
            MainChart.Panel.CurrentInterval = CurrentInterval;
            MainChart.Panel.CurrentIntervalName = CurrentInterval.FriendlyNameShort();

            var history = TryGetHistoryEntry(CurrentInterval);
            if (history != null)
            {
                // The stored entry replaces first-load behaviour: clearing IsFirstDataLoad and
                // IsSourceInvalidated keeps the axis on the reused viewport, and the saved
                // planning-area flag is put back as it was.
                mainAxis.ResizeViewportWhenIntervalChanged(history.Min, history.Size);
                MainChart.Panel.DrawAll(UpdateReason.ViewportItemsChanged);
                mainAxis.IsFirstDataLoad = false;
                mainAxis.IsSourceInvalidated = false;
                mainAxis.AutoPlanningAreaSize = history.IsPlanningAreaSize;
            }
            else if (ActiveTicker != null)
            {
                MainChart.InvalidateAxesWithoutDataLoad();
                mainAxis.AutoPlanningAreaSize = true;
                mainAxis.IsFirstDataLoad = true;
                mainAxis.ClearValues();

                OnDataUpdateRequested(new ViewportExceededEventArgs(ViewportExceededEventArgs.RequestType.Amount,
                    DefaultSettings.Instance.DefaultStartingDataCount +
                    DefaultSettings.Instance.DefaultPlusDataCount, 0, null, null, true));
            }
        }
        #endregion

        #region PointerType Property
        public static readonly DependencyProperty PointerTypeProperty =
            DependencyProperty.Register("PointerType", typeof (PointerType), typeof (ChartGroup),
                new UIPropertyMetadata(PointerType.None));

        [Category("Markers Settings")]
        public PointerType PointerType
        {
            get { return (PointerType) GetValue(PointerTypeProperty); }
            set { SetValue(PointerTypeProperty, value); }
        }
        #endregion

        #region MainAxisPlanningAreaSize Property
        public static readonly DependencyProperty MainAxisPlanningAreaSizeProperty =
            DependencyProperty.Register("MainAxisPlanningAreaSize", typeof (double), typeof (ChartGroup),
                new UIPropertyMetadata(0.0d));

        [Category("Markers Settings")]
        public double MainAxisPlanningAreaSize
        {
            get { return (double) GetValue(MainAxisPlanningAreaSizeProperty); }
            set { SetValue(MainAxisPlanningAreaSizeProperty, value); }
        }
        #endregion

        /// <summary>
        /// Each setter in this group forwards a new value to the main panel, each hosted indicator
        /// panel and the axis, as far as each applies. Assigning the current value again does
        /// nothing, so children that were changed directly are not overwritten.
        /// </summary>
        public bool IsDrawingSuspended
        {
            get { return isDrawingSuspended; }
            set
            {
                if (isDrawingSuspended != value)
                {
                    isDrawingSuspended = value;
                    MainChart.Panel.IsDrawingSuspended = value;
                    indicatorGroup.HostedCharts.ForEach(c => c.Panel.IsDrawingSuspended = value);
                    mainAxis.IsDrawingSuspended = value;
                }
            }
        }

        public bool IsZoomAnimated
        {
            get { return isZoomAnimated; }
            set
            {
                if (isZoomAnimated != value)
                {
                    isZoomAnimated = value;
                    MainChart.Panel.IsZoomAnimated = value;
                    indicatorGroup.IsZoomAnimated = value;
                }
            }
        }

        public Color BackgroundColor
        {
            get { return backGroundColor; }
            set
            {
                if (backGroundColor != value)
                {
                    backGroundColor = value;
                    Background = new SolidColorBrush(value);
                    MainChart.Panel.BackgroundColor = value;
                    indicatorGroup.BackgroundColor = value;
                    mainAxis.BackgroundColor = value;
                    mainSplitter.Background= new SolidColorBrush(value);
                }
            }
        }

        /// <summary>
        /// Unlike BackgroundColor, this always forwards the scheme to the main panel and the
        /// indicator group, even when the values are unchanged. The getters below only report what
        /// was last passed in here.
        /// </summary>
        public void SetGradientScheme(bool isEnabled, Color start, Color end, int angle)
        {
            MainChart.Panel.SetGradientScheme(isEnabled, start, end, angle);
            indicatorGroup.SetGradientScheme(isEnabled, start, end, angle);
            isGradientBackgroundEnabled = isEnabled;
            gradientBackgroundAngle = angle;
            gradientBackgroundColorEnd = end;
            gradientBackgroundColorStart = start;
        }

        public bool IsGradientBackgroundEnabled
        {
            get { return isGradientBackgroundEnabled; }
        }

        public Color GradientBackgroundColorStart
        {
            get { return gradientBackgroundColorStart; }
        }

        public Color GradientBackgroundColorEnd
        {
            get { return gradientBackgroundColorEnd; }
        }

        public int GradientBackgroundAngle
        {
            get { return gradientBackgroundAngle; }
        }

        public event EventHandler<UndoRedoEventArgs> UndoRedoChanged;

        /// <summary>
        /// Fraction of the combined main-chart and indicator rows that AddIndicator offers to the
        /// main chart when it adds a pane; the default is 0.6.
        /// </summary>
        public double DefaultHeightProportion
        {
            get { return (double) GetValue(DefaultHeightProportionProperty); }
            set { SetValue(DefaultHeightProportionProperty, value); }
        }

        public static readonly DependencyProperty DefaultHeightProportionProperty =
            DependencyProperty.Register("DefaultHeightProportionProperty", typeof (double), typeof (ChartGroup),
                new UIPropertyMetadata(0.6));

        #region OldDataCount Property

        [Category("Markers Settings")]
        public int OldDataCount
        {
            get { return (int) GetValue(OldDataCountProperty); }
            set { SetValue(OldDataCountProperty, value); }
        }

        public static readonly DependencyProperty OldDataCountProperty =
            DependencyProperty.Register("OldDataCount", typeof(int), typeof(ChartGroup));

        #endregion

        /// <summary>
        /// Becomes true after a successful OnRestoreFromAdapter, or through SetIsRestored or
        /// SetNewChartGroup. UpdateAdapter copies live state only while it is true, and
        /// OnActiveTickerChanged then uses the default data count.
        /// </summary>
        public bool IsRestored
        {
            get { return isRestored; }
        }

        public bool IsRestoreError
        {
            get { return isRestoreError; }
        }

        public bool IsActive
        {
            get { return isActive; }
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    mainAxis.IsActive = value;
                }
            }
        }

        public bool IsVisibleChart
        {
            get { return isVisibleChart; }
            set
            {
                if (isVisibleChart != value)
                {
                    isVisibleChart = value;
                    mainAxis.IsVisibleChart = value;
                }
            }
        }

        #region Strategy Property

        public static readonly DependencyProperty StrategyProperty =
            DependencyProperty.Register("Strategy", typeof (Strategy), typeof (ChartGroup),
                new UIPropertyMetadata(null));

        [Category("Markers Settings")]
        public Strategy Strategy
        {
            get { return (Strategy)GetValue(StrategyProperty); }
            set { SetValue(StrategyProperty, value); }
        }

        #endregion

        public bool IsLoadTreeView { get; set; }

        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }

        /// <summary>
        /// Every child event is wired to this group's handlers before any state is set. Current
        /// interval and visual settings are then pushed through the same setters used at run time.
        /// UndoRedo and Strategy are created last, so they exist before any ticker change can need
        /// them.
        /// </summary>
        public ChartGroup()
        {
            InitializeComponent();
            Adapter = new PersistencyAdapter();
            SizeChanged += ChartGroup_SizeChanged;

            mainAxis.AvailableViewportExceeded += MainAxis_AvailableViewportExceeded;
            mainAxis.MainAxisMouseDown += MainAxis_MainAxisMouseDown;
            mainAxis.Loaded += MainAxis_Loaded;
            mainAxis.AxisControlPanelButtonClick += MainAxis_AxisControlPanelButtonClick;
            mainAxis.ViewportChanged += mainAxis_ViewportChanged;

            MainChart.Panel.CurrentActionChanged += Panel_CurrentActionChanged;
            MainChart.Panel.ResetZooming += Panel_ResetZooming;
            MainChart.Panel.MouseMove += MouseMove;
            MainChart.Panel.ChartDrawingChanged += Panel_ChartDrawingChanged;
            mainAxis.MouseMove += MouseMove;
            indicatorGroup.MouseMove += MouseMove;
            indicatorGroup.RemovedIndicator += indicatorGroup_RemovedIndicator;
            indicatorGroup.ResetZooming += indicatorGroup_ResetZooming;
            indicatorGroup.ChartDrawingChanged += Panel_ChartDrawingChanged;

            // The dependency property callback does not run for the default value, so the default
            // interval is handed to the axis and panel directly here.
            mainAxis.CurrentInterval = CurrentInterval;
            MainChart.Panel.CurrentInterval = CurrentInterval;
            MainChart.Panel.CurrentIntervalName = CurrentInterval.FriendlyNameShort();

            var settings = DefaultSettings.Instance;

            IsZoomAnimated = settings.IsZoomAnimated;
            BackgroundColor = settings.ChartBackgroundColor.Color;
            DefaultHeightProportion = settings.DefaultHeightProportion;
            SetGradientScheme(settings.IsGradientBackgroundEnabled, settings.GradientBackgroundColorStart.Color,
                settings.GradientBackgroundColorEnd.Color, settings.GradientBackgroundAngle);

            undoRedo = new UndoRedo();
            Strategy = new Strategy(this);
            // The group starts visible; the axis (which starts hidden and only broadcasts to the
            // panels while visible) is told so, as IsVisibleChart hands on only changes.
            mainAxis.IsVisibleChart = isVisibleChart;
        }

        /// <summary>
        /// A percent-list change also records the old list, so undo can put the levels back. Every
        /// other operation stores only the drawing and the operation. The sender is cast to
        /// ChartPanel, and the undo step belongs to that panel.
        /// </summary>
        private void Panel_ChartDrawingChanged(object sender,
            ChartDrawingChangedEventArgs e)
        {
            if (e.Operation == ChartDrawingOperationType.PercentListChange)
            {
                undoRedo.AddChartDrawingUndo(e.ChartDrawing, e.Operation, (ChartPanel) sender, e.OldPercentList);
            }
            else
            {
                undoRedo.AddChartDrawingUndo(e.ChartDrawing, e.Operation, (ChartPanel) sender);
            }
            if (UndoRedoChanged != null)
            {
                UndoRedoChanged(this, undoRedo.GetUndoRedoEventArgs());
            }
        }

        /// <summary>
        /// This method and the three after it perform one undo or redo step and then announce the
        /// new UndoRedo state, so the host can enable or disable its buttons.
        /// </summary>
        public void ChartDrawingUndo()
        {
            undoRedo.ChartDrawingUndo();

            if (UndoRedoChanged != null)
            {
                UndoRedoChanged(this, undoRedo.GetUndoRedoEventArgs());
            }
        }

        public void ChartDrawingRedo()
        {
            undoRedo.ChartDrawingRedo();

            if (UndoRedoChanged != null)
            {
                UndoRedoChanged(this, undoRedo.GetUndoRedoEventArgs());
            }
        }

        public void InstrumentUndo()
        {
            undoRedo.InstrumentumUndo(this);

            if (UndoRedoChanged != null)
            {
                UndoRedoChanged(this, undoRedo.GetUndoRedoEventArgs());
            }
        }

        public void InstrumentRedo()
        {
            undoRedo.InstrumentumRedo(this);

            if (UndoRedoChanged != null)
            {
                UndoRedoChanged(this, undoRedo.GetUndoRedoEventArgs());
            }
        }

        /// <summary>
        /// Rebuilds the group from a stored snapshot. Drawings, overlays and indicator panes are
        /// removed first, then the ticker and adapter are swapped, and the adapter is restored.
        /// Setting isUndoRedo first keeps the ActiveTicker change below from pushing another undo
        /// step.
        /// </summary>
        internal void InstrumentumUndoRedo(PersistencyAdapter adapter, TickerItem ticker)
        {
            isUndoRedo = true;

            DeleteAllChartDrawing();
            MainChart.Panel.RemoveAllIndicator();

            // Panes are removed from the last index down, so each removal leaves the indices still
            // to visit unchanged. Each removed panel is unsubscribed from the axis and its
            // references are set to null.
            for (int i = indicatorGroup.HostedCharts.Count-1; i > -1; i--)
            {
                var ic = indicatorGroup.HostedCharts[i];
                indicatorGroup.RemoveIndicator(ic);
                if (ic.Panel != null && ic.Panel.MainAxis != null)
                {
                    ic.Panel.MainAxis.Unsubscribe(ic.Panel);
                    ic.Panel.MainAxis = null;
                    ic.Panel.Indicator = null;
                    ic.Panel = null;
                }
            }

            // The indicator row is collapsed and a layout pass is forced, so that the restore
            // below reads up-to-date ActualHeight values. OnRestoreFromAdapter stops early while
            // the image area height is 0, and SetHeights scales pane sizes from it.
            imageArea.RowDefinitions[2].Height = new GridLength(0);
            imageArea.RowDefinitions[2].MinHeight = 0;
            indicatorGroup.IndicatorGroupMinHeight = 0;
            imageArea.UpdateLayout();

            // This assignment runs OnActiveTickerChanged, which clears the viewport history and
            // raises a data request before the snapshot is applied.
            ActiveTicker = ticker;
            Adapter = adapter;
            RestoreFromAdapter();

            IsTickerSelected = ActiveTicker != null;
        }

        private void MainAxis_MainAxisMouseDown(object sender, EventArgs e)
        {
            MainChart.DeselectSelectedElements();
            indicatorGroup.DeselectSelectedElements();
        }

        private void MainAxis_AxisControlPanelButtonClick(object sender, EventArgs e)
        {
            MainChart.DeselectSelectedElements();
            indicatorGroup.DeselectSelectedElements();
        }

        /// <summary>
        /// The axis event is raised again as this group's own, with this group as sender and a
        /// fresh argument object that holds the same min and max.
        /// </summary>
        private void mainAxis_ViewportChanged(object sender, ViewportChangedEventArgs e)
        {
            if (MainAxisViewportChanged != null)
            {
                MainAxisViewportChanged(this, new ViewportChangedEventArgs(e.ViewportMin, e.ViewportMax));
            }
        }

        /// <summary>
        /// Only the main chart's axes are invalidated here, while a reset from the main panel goes
        /// through InvalidateAxes and also covers every indicator pane.
        /// </summary>
        private void indicatorGroup_ResetZooming(object sender, EventArgs e)
        {
                MainChart.InvalidateAxes();
        }

        void Panel_ResetZooming(object sender, EventArgs e)
        {
            InvalidateAxes();
        }

        /// <summary>
        /// While panes remain, row 2 is set to the sum of the indicator group's row heights. When
        /// the last pane is gone, the height and both minimums drop to 0, so the main chart gets
        /// the space back.
        /// </summary>
        private void indicatorGroup_RemovedIndicator(object sender, EventArgs e)
        {
            if (indicatorGroup.HasIndicators)
            {
                var totalheight = indicatorGroup.LayoutRoot.RowDefinitions.Sum(r => r.Height.Value);
                imageArea.RowDefinitions[2].Height = new GridLength(totalheight);
            }
            else
            {
                imageArea.RowDefinitions[2].Height = new GridLength(0);
                imageArea.RowDefinitions[2].MinHeight = 0;
                indicatorGroup.IndicatorGroupMinHeight = 0;
            }
        }

        /// <summary>
        /// Scales the indicator row by the change in height available to the charts, which leaves
        /// out the splitter and the axis. Example: previous 600, new 900, splitter 5, axis 45 gives
        /// f = 850 / 550 ≈ 1.545, so a 200 row becomes about 309. Nothing happens when no panes
        /// take up height or when there is no previous height to scale from.
        /// </summary>
        void ChartGroup_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (indicatorGroup.ActualHeight == 0)
            {
                return;
            }
            if (e.PreviousSize.Height == 0)
            {
                return;
            }

            double f = ((e.NewSize.Height - mainSplitter.ActualHeight - mainAxis.ActualHeight) /
                        (e.PreviousSize.Height - mainSplitter.ActualHeight - mainAxis.ActualHeight));
            double newSize = imageArea.RowDefinitions[2].Height.Value * f;
            int minMinHeightIndicators = indicatorGroup.GetMinHeightIndicatorGroup();
            // The minimum is one tenth of the image area, or the group's own minimum if that is
            // larger. Example: an area of 800 gives 80; with a group minimum of 100, the minimum
            // becomes 100.
            double newMin = imageArea.ActualHeight/10 < minMinHeightIndicators
                ? minMinHeightIndicators
                : imageArea.ActualHeight/10;
            imageArea.RowDefinitions[2].MinHeight = newMin;
            indicatorGroup.IndicatorGroupMinHeight = newMin;

            imageArea.RowDefinitions[2].Height = new GridLength(newSize);
            indicatorGroup.ResizeIndicatorsWhenResizeWindow(f, newSize);
        }

        #region Events

        void MouseMove(object sender, MouseEventArgs e)
        {
            OnChartMouseMove(sender, e);
        }

        private void Panel_CurrentActionChanged(object sender, EventArgs e)
        {
            if (ChartActionChanged != null)
            {
                ChartActionChanged(this, new ChartActionEventArgs(MainChart.Panel.CurrentAction));
            }
        }
        #endregion

        public bool IsInZoomingMode
        {
            get
            {
                return MainChart.Panel.CurrentAction == ChartPanelAction.Zooming || MainChart.Panel.CurrentAction == ChartPanelAction.ZoomingAnimation;
            }
        }

        #region methods
        /// <summary>
        /// The two-way binding is made once the axis has loaded, and from then on
        /// MainAxisPlanningAreaSize on this group tracks the axis's PlanningAreaSize in both
        /// directions.
        /// </summary>
        private void MainAxis_Loaded(object sender, RoutedEventArgs e)
        {
            var binding = new Binding();
            binding.Source = mainAxis;
            binding.Path = new PropertyPath(MainAxis.PlanningAreaSizeProperty.Name);
            binding.Mode = BindingMode.TwoWay;
            SetBinding(MainAxisPlanningAreaSizeProperty, binding);
        }

        private void MainAxis_AvailableViewportExceeded(object sender, ViewportExceededEventArgs e)
        {
            OnDataUpdateRequested(e);
        }

        private void OnDataUpdateRequested(ViewportExceededEventArgs e)
        {
            if (AdditionalDataRequested != null)
            {
                AdditionalDataRequested(this, e);
            }
        }

        private void OnChartMouseMove(object sender, MouseEventArgs e)
        {
            if (ChartMouseMove != null)
            {
                ChartMouseMove(sender, e);
            }
        }

        public void SetDrawing(DrawingType type)
        {
            MainChart.Panel.ActiveDrawing = type;
            indicatorGroup.SetDrawing(type);
        }

        public void SetPointer(PointerType type)
        {
            PointerType = type;
            if (MainChart != null)
            {
                MainChart.Panel.CenterPointer();
            }
        }

        /// <summary>
        /// Adds the indicator with the user's default settings for its type (the menus' form).
        /// </summary>
        public void AddIndicator(IndicatorType type)
        {
            AddIndicator(type, DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(c => c.Type == type));
        }

        /// <summary>
        /// Types with a numeric value below 101 are handed to the main panel and do not change the
        /// layout. Any other type gets its own pane in the indicator group. A pane is sized from
        /// the main rows' current heights, and row 2 is then grown to the sum of the group's rows.
        /// Settings may be null when no default exists for the type.
        /// </summary>
        public void AddIndicator(IndicatorType type, IndicatorDefaultSettings settings)
        {
            if ((int)type < 101)
            {
                MainChart.Panel.AddIndicator(type, settings);
                return;
            }
            bool shouldSize = !indicatorGroup.HasIndicators;
            // mHeight is the share of rows 0 and 2 offered to the main chart; for example, 400 + 0
            // with a proportion of 0.6 gives 240. otherHeight is what the image area leaves after
            // rows 0, 1 and 3.
            double mHeight = (imageArea.RowDefinitions[0].ActualHeight + imageArea.RowDefinitions[2].ActualHeight)
                             * DefaultHeightProportion;
            double otherHeight = imageArea.ActualHeight - imageArea.RowDefinitions[0].ActualHeight -
                                 imageArea.RowDefinitions[1].ActualHeight -
                                 imageArea.RowDefinitions[3].ActualHeight;
            indicatorGroup.AddIndicator(type, settings, MainChart.Panel.CurrentAction,
                                        MainChart.Panel.ActiveDrawing, otherHeight, mHeight, GetMainChartGrid());
            var totalheight = indicatorGroup.LayoutRoot.RowDefinitions.Sum(r => r.Height.Value);

            imageArea.RowDefinitions[2].Height = new GridLength(totalheight);

            // Only the first pane sets the row minimum. It uses the same larger-of rule as on
            // resize, but never more than the row's new height. Example: area 800 gives 80; if the
            // row is only 70 tall, the minimum becomes 70.
            if (shouldSize)
            {
                int minMinHeightIndicators = indicatorGroup.GetMinHeightIndicatorGroup();
                double newMin = imageArea.ActualHeight/10 < minMinHeightIndicators
                    ? minMinHeightIndicators
                    : imageArea.ActualHeight/10;
                if (imageArea.RowDefinitions[2].Height.Value < newMin)
                {
                    newMin = imageArea.RowDefinitions[2].Height.Value;
                }
                imageArea.RowDefinitions[2].MinHeight = newMin;
                indicatorGroup.IndicatorGroupMinHeight = newMin;
            }
            MainChart.Panel.UpdatePointerPosition();
        }
        #endregion

        /// <summary>
        /// The indicator panes are resized first from the drag distance and both rows' heights and
        /// minimums. Row 2 is then set to the total of the group's rows, so the grid row matches
        /// the panes.
        /// </summary>
        private void MainSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            indicatorGroup.ResizeIndicators(imageArea.RowDefinitions[2].ActualHeight,
                imageArea.RowDefinitions[2].MinHeight, imageArea.RowDefinitions[0].ActualHeight,
                imageArea.RowDefinitions[0].MinHeight,
                e.VerticalChange);
            // This tests whether an upward drag asked the main row for more height than it has
            // above its minimum.
            if (e.VerticalChange < 0 &&
                imageArea.RowDefinitions[0].ActualHeight - imageArea.RowDefinitions[0].MinHeight < -1*e.VerticalChange)
            {
                var newHeight = indicatorGroup.LayoutRoot.RowDefinitions.Sum(r => r.Height.Value);
                imageArea.RowDefinitions[2].Height = new GridLength(newHeight);
            }
            else
            {
                var newHeight = indicatorGroup.LayoutRoot.RowDefinitions.Sum(r => r.Height.Value);
                imageArea.RowDefinitions[2].Height = new GridLength(newHeight);
            }
        }

        /// <summary>
        /// Both a false and a null state turn zooming off. The chosen action is then copied to
        /// every indicator pane, so all panes respond to the mouse the same way.
        /// </summary>
        public void ToggleZooming(bool? isPressed)
        {
            MainChart.Panel.CurrentAction = isPressed == true
                ? ChartPanelAction.Zooming
                : ChartPanelAction.None;
            RefreshZoomingStatusOfIndicators();
        }

        public void SetZooming(bool isActive)
        {
            MainChart.Panel.CurrentAction = isActive
                ? ChartPanelAction.Zooming
                : ChartPanelAction.None;
            RefreshZoomingStatusOfIndicators();
        }

        private void RefreshZoomingStatusOfIndicators()
        {
            foreach (var ic in indicatorGroup.HostedCharts)
            {
                ic.Panel.CurrentAction = MainChart.Panel.CurrentAction;
            }
        }

        public void InvalidateAxes()
        {
            MainChart.InvalidateAxes();
            foreach (var ic in indicatorGroup.HostedCharts)
            {
                ic.InvalidateAxes();
            }
        }

        /// <summary>
        /// Children are suspended before the flag is set, and Restore releases them in the same
        /// order before clearing it.
        /// </summary>
        public void Suspend()
        {
            MainChart.Suspend();
            indicatorGroup.Suspend();
            mainAxis.Suspend();
            IsDrawingSuspended = true;
        }

        public void Restore()
        {
            MainChart.Restore();
            indicatorGroup.Restore();
            mainAxis.Restore();
            IsDrawingSuspended = false;
        }

        #region Persistence

        /// <summary>
        /// Before the group counts as restored, the adapter keeps the contents it was loaded with,
        /// and only its State is marked Unsaved. After that, grid, colours, heights, children,
        /// viewport history and strategy are written into the existing adapter.
        /// </summary>
        public void UpdateAdapter()
        {
            if (isRestored)
            {
                Adapter.BackgroundColorString = BackgroundColor.ToSerializableString();
                Adapter.PointerType = PointerType;

                var mainGrid = GetMainChartGrid();

                Adapter.GridLineWidth = (int) mainGrid.LineWidth;
                Adapter.IsChartGridEnabled = mainGrid.IsGridEnabled;
                Adapter.IsGridLanesEnabled = mainGrid.IsColorLanesEnabled;
                Adapter.GridColorString = mainGrid.Color.ToDrawingColorSerializableString();
                Adapter.GridDashStyle = (byte) mainGrid.DashStyle;
                Adapter.IsGradientGridLanesEnabled = mainGrid.IsColorTransitionEnabled;
                Adapter.GridLaneColorString = mainGrid.BackgroundColor.ToDrawingColorSerializableString();
                Adapter.GridLaneColorAltString = mainGrid.BackgroundColorAlt.ToDrawingColorSerializableString();

                Adapter.IsGradientBackgroundEnabled = IsGradientBackgroundEnabled;
                Adapter.GradientBackgroundColorStartString = GradientBackgroundColorStart.ToSerializableString();
                Adapter.GradientBackgroundColorEndString = GradientBackgroundColorEnd.ToSerializableString();
                Adapter.GradientBackgroundAngle = GradientBackgroundAngle;

                Adapter.ImageAreaHeight = imageArea.ActualHeight;
                Adapter.IndicatorGroupHeight = imageArea.RowDefinitions[2].ActualHeight;

                mainAxis.UpdateAdapter();
                MainChart.UpdateAdapter();
                indicatorGroup.UpdateAdapter();

                Adapter.MainAxis = mainAxis.Adapter;
                Adapter.MainChart = MainChart.Adapter;
                Adapter.IndicatorGroup = indicatorGroup.Adapter;

                Adapter.ViewportHistory = new List<HistoryEntry.PersistencyAdapter>();
                // Each history entry first copies its live values into its own adapter, and that
                // same adapter object is then added to the list.
                foreach (var entry in viewportHistory)
                {
                    entry.Value.UpdateAdapter();
                    Adapter.ViewportHistory.Add(entry.Value.Adapter);
                }

                // Strategy
                Strategy.UpdateAdapter();
                Adapter.Strategy = Strategy.Adapter;
            }
            Adapter.State = PersistencyState.Unsaved;
        }

        /// <summary>
        /// Builds a separate adapter without touching Adapter, which is how OnActiveTickerChanged
        /// takes an undo snapshot. Child state comes from each child's CreateAdapter. History
        /// entries are added as their existing Adapter objects, so the snapshot and the live
        /// entries share them.
        /// </summary>
        public PersistencyAdapter CreateAdapter()
        {
            var adapter = new PersistencyAdapter();
            adapter.BackgroundColorString = BackgroundColor.ToSerializableString();
            adapter.PointerType = PointerType;

            var mainGrid = GetMainChartGrid();

            adapter.GridLineWidth = (int) mainGrid.LineWidth;
            adapter.IsChartGridEnabled = mainGrid.IsGridEnabled;
            adapter.IsGridLanesEnabled = mainGrid.IsColorLanesEnabled;
            adapter.GridColorString = mainGrid.Color.ToDrawingColorSerializableString();
            adapter.GridDashStyle = (byte) mainGrid.DashStyle;
            adapter.IsGradientGridLanesEnabled = mainGrid.IsColorTransitionEnabled;
            adapter.GridLaneColorString = mainGrid.BackgroundColor.ToDrawingColorSerializableString();
            adapter.GridLaneColorAltString = mainGrid.BackgroundColorAlt.ToDrawingColorSerializableString();

            adapter.IsGradientBackgroundEnabled = IsGradientBackgroundEnabled;
            adapter.GradientBackgroundColorStartString = GradientBackgroundColorStart.ToSerializableString();
            adapter.GradientBackgroundColorEndString = GradientBackgroundColorEnd.ToSerializableString();
            adapter.GradientBackgroundAngle = GradientBackgroundAngle;

            adapter.ImageAreaHeight = imageArea.ActualHeight;
            adapter.IndicatorGroupHeight = imageArea.RowDefinitions[2].ActualHeight;

            adapter.MainAxis = mainAxis.CreateAdapter();
            adapter.MainChart = MainChart.CreateAdapter();
            adapter.IndicatorGroup = indicatorGroup.CreateAdapter();

            adapter.ViewportHistory = new List<HistoryEntry.PersistencyAdapter>();
            foreach (var entry in viewportHistory)
            {
                adapter.ViewportHistory.Add(entry.Value.Adapter);
            }

            adapter.State = PersistencyState.Unsaved;
            return adapter;
        }

        public void RestoreFromAdapter(bool isSave = false)
        {
            OnRestoreFromAdapter(isSave);
        }

        public void RestoreFromAdapter()
        {
            OnRestoreFromAdapter();
        }

        /// <summary>
        /// The order matters. Without a ticker nothing is restored. The strategy is restored before
        /// the height check so that it takes effect even during an early return. With no layout
        /// height the method returns and isRestored stays false, so a later call can try again.
        /// Children receive their adapters before each is restored, and SetHeights runs only after
        /// the indicator panes exist.
        /// </summary>
        private void OnRestoreFromAdapter(bool isSave = false)
        {
            var suspendedByRestore = false;
            try
            {
                if (ActiveTicker == null)
                {
                    return;
                }

                RestoreStrategyFromAdapter();

                if (imageArea.ActualHeight == 0)
                {
                    return;
                }

                // Drawing stays suspended while the axis, the charts and the grid are replaced
                // piece by piece. This stops each setter from triggering its own redraw. If an
                // exception occurs, the catch block resets it.
                IsDrawingSuspended = true;
                // This flag is set only after suspending, so an exception thrown earlier, for
                // example in the strategy restore, leaves the drawing state as it was.
                suspendedByRestore = true;

                if (Adapter.BackgroundColorString != null)
                {
                    BackgroundColor = Adapter.BackgroundColorString.ToColor();
                }

                mainAxis.Adapter = Adapter.MainAxis;
                MainChart.Adapter = Adapter.MainChart;

                indicatorGroup.Adapter = Adapter.IndicatorGroup;

                mainAxis.RestoreFromAdapter();
                SetPointer(Adapter.PointerType);
                MainChart.RestoreFromAdapter();
                indicatorGroup.RestoreFromAdapter();

                SetHeights();

                // With isSave set, the grid keeps its live settings and a failure does not raise
                // AdapterRestoreError. The live grid's settings are copied to every other panel's
                // grid through UpdateChartGrids only when this branch runs.
                if (!isSave)
                {
                    var mainGrid = GetMainChartGrid();
                    mainGrid.LineWidth = Adapter.GridLineWidth;
                    mainGrid.IsGridEnabled = Adapter.IsChartGridEnabled;
                    mainGrid.IsColorLanesEnabled = Adapter.IsGridLanesEnabled;
                    if (Adapter.GridColorString != null)
                    {
                        mainGrid.Color = Adapter.GridColorString.ToDrawingColor();
                    }
                    mainGrid.DashStyle = (System.Drawing.Drawing2D.DashStyle) Adapter.GridDashStyle;
                    mainGrid.IsColorTransitionEnabled = Adapter.IsGradientGridLanesEnabled;
                    if (Adapter.GridLaneColorString != null)
                    {
                        mainGrid.BackgroundColor = Adapter.GridLaneColorString.ToDrawingColor();
                    }
                    if (Adapter.GridLaneColorAltString != null)
                    {
                        mainGrid.BackgroundColorAlt = Adapter.GridLaneColorAltString.ToDrawingColor();
                    }

                    UpdateChartGrids(mainGrid);
                }

                // Only a stored start colour is checked, so an adapter with a start colour must
                // also hold an end colour.
                if (Adapter.GradientBackgroundColorStartString != null)
                {
                    SetGradientScheme(Adapter.IsGradientBackgroundEnabled,
                        Adapter.GradientBackgroundColorStartString.ToColor(),
                        Adapter.GradientBackgroundColorEndString.ToColor(), Adapter.GradientBackgroundAngle);
                }

                IsDrawingSuspended = false;

                MainChart.Panel.ActiveDrawing = DrawingType.Cursor;

                if (Adapter.ViewportHistory != null)
                {
                    // Entries are added, not merged: an interval already in viewportHistory, or
                    // one listed twice in the adapter, makes Add throw. The catch below then
                    // reports that as a restore error.
                    foreach (var item in Adapter.ViewportHistory)
                    {
                        var historyEntry = new HistoryEntry(item.Interval, item.Min, item.Size, item.IsPlanningAreaSize);
                        viewportHistory.Add(item.Interval, historyEntry);
                    }
                }

                isRestored = true;

                if (RestoreComleted != null)
                {
                    RestoreComleted(this, new EventArgs());
                }
            }
            catch (Exception e)
            {
                isRestoreError = true; 
                if (suspendedByRestore)
                {
                    IsDrawingSuspended = false;
                }
                if (!isSave && AdapterRestoreError != null)
                {
                    AdapterRestoreError(this, new ChartGroupAdapterRestoreErrorEventArgs(e));
                }
            }
        }

        public void RestoreStrategyFromAdapter()
        {
            if (Adapter.Strategy != null && !isStrategyRestored)
            {
                Strategy.Adapter = Adapter.Strategy;
                Strategy.RestoreFromAdapter();
                isStrategyRestored = true;
            }
        }

        public void ChartGroupClean()
        {
            MainChart.ChartClean();
            indicatorGroup.IndicatorGroupClean();
            Strategy.StraegyClean();
        }

        /// <summary>
        /// Row 2 is changed only when panes exist. The minimum follows the larger-of rule. If both
        /// saved heights are non-zero and the area's height differs from the saved one, the saved
        /// pane height is scaled; for example, saved 600 and 150 with a current 900 give a ratio of
        /// 1.5 and a row of 225. Otherwise the row takes the sum of the panes' rows.
        /// </summary>
        private void SetHeights()
        {
            if (indicatorGroup.HasIndicators)
            {
                var minMinHeightIndicators = indicatorGroup.GetMinHeightIndicatorGroup();
                var newMin = imageArea.ActualHeight/10 < minMinHeightIndicators
                    ? minMinHeightIndicators
                    : imageArea.ActualHeight/10;
                imageArea.RowDefinitions[2].MinHeight = newMin;
                indicatorGroup.IndicatorGroupMinHeight = newMin;
                
                if (imageArea.ActualHeight != Adapter.ImageAreaHeight && Adapter.IndicatorGroupHeight != 0 &&
                    Adapter.ImageAreaHeight != 0)
                {
                    var ratio = imageArea.ActualHeight/Adapter.ImageAreaHeight;
                    var newSize = Adapter.IndicatorGroupHeight*ratio;
                    indicatorGroup.ResizeIndicatorsWhenResizeWindow(ratio, newSize);
                    imageArea.RowDefinitions[2].Height = new GridLength(newSize);
                }
                else
                {
                    var totalheight = indicatorGroup.LayoutRoot.RowDefinitions.Sum(r => r.Height.Value);
                    imageArea.RowDefinitions[2].Height = new GridLength(totalheight);
                }
            }
        }

        public void SetIsRestored()
        {
            isRestored = true;
        }

        #endregion

        public ChartGrid GetMainChartGrid()
        {
            return MainChart.Panel.ChartGrid;
        }

        #region ChartGroup Dependency Properties

        public ComplexChart MainChart
        {
            get { return mainChart; }
        }

        #endregion ChartGroup Dependency Properties

        #region Get Active

        public ChartPanelAction GetActiveChartAction()
        {
            return MainChart.Panel.CurrentAction;
        }

        public DrawingType GetActiveDrawingType()
        {
            return MainChart.Panel.ActiveDrawing;
        }

        #endregion Get Active

        #region Chart Grids

        /// <summary>
        /// Copies the master's settings into the main grid and every indicator grid. The master
        /// itself is skipped, even when it is one of these grids. Only the master is asked to
        /// redraw here.
        /// </summary>
        public void UpdateChartGrids(ChartGrid master)
        {
            var affectedGrids = new List<ChartGrid>();
            if (MainChart.Panel.ChartGrid != master)
            {
                affectedGrids.Add(MainChart.Panel.ChartGrid);
            }

            if (indicatorGroup.HasIndicators)
            {
                indicatorGroup.HostedCharts.ForEach(i =>
                {
                    if (i.Panel.ChartGrid != master)
                    {
                        affectedGrids.Add(i.Panel.ChartGrid);
                    }
                });
            }

            affectedGrids.ForEach(g => g.Copy(master));
            master.RequestRedraw();
        }

        #endregion

        public LastPriceLevel GetLastPriceLevel()
        {
            return MainChart.Panel.LastPriceLevel;
        }

        public void DeleteAllChartDrawing()
        {
            MainChart.DeleteAllChartDrawing();
            indicatorGroup.DeleteAllChartDrawing();
        }

        /// <summary>
        /// Marks the group as restored, so later UpdateAdapter calls record live state, and then
        /// adds each configured default indicator in the order the settings list them.
        /// </summary>
        public void SetNewChartGroup()
        {
            isRestored = true;
            AddDefaultIndicators();
        }

        private void AddDefaultIndicators()
        {
            if (DefaultSettings.Instance.DefaultIndicatorsDefaultSettings != null)
            {
                foreach (var settings in DefaultSettings.Instance.DefaultIndicatorsDefaultSettings)
                {
                    AddIndicator(settings.Type, settings);
                }
            }
        }

        public void SetSeriesBadgeVisible(bool visible)
        {
            MainChart.SeriesBadge.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Every badge takes background, transparency and frame from the global settings. The
        /// last-price flag is applied only to series and indicator badges; selection badges do not
        /// have it set here.
        /// </summary>
        public void SetBadge()
        {
            MainChart.SeriesBadge.BadgeBackground = DefaultSettings.Instance.BadgeBgColor;
            MainChart.SeriesBadge.Transparency = DefaultSettings.Instance.BadgeTransparency;
            MainChart.SeriesBadge.IsVisibleFrame = DefaultSettings.Instance.BadgeIsVisibleFrame;
            MainChart.SeriesBadge.IsVisibleLastPrice = DefaultSettings.Instance.BadgeIsVisibleLastPrice;

            MainChart.SelectionBadge.BadgeBackground = DefaultSettings.Instance.BadgeBgColor;
            MainChart.SelectionBadge.Transparency = DefaultSettings.Instance.BadgeTransparency;
            MainChart.SelectionBadge.IsVisibleFrame =  DefaultSettings.Instance.BadgeIsVisibleFrame;

            foreach (var indicator in indicatorGroup.HostedCharts)
            {
                indicator.IndicatorBadge.BadgeBackground = DefaultSettings.Instance.BadgeBgColor;
                indicator.IndicatorBadge.Transparency = DefaultSettings.Instance.BadgeTransparency;
                indicator.IndicatorBadge.IsVisibleFrame = DefaultSettings.Instance.BadgeIsVisibleFrame;
                indicator.IndicatorBadge.IsVisibleLastPrice = DefaultSettings.Instance.BadgeIsVisibleLastPrice;

                indicator.SelectionBadge.BadgeBackground = DefaultSettings.Instance.BadgeBgColor;
                indicator.SelectionBadge.Transparency = DefaultSettings.Instance.BadgeTransparency;
                indicator.SelectionBadge.IsVisibleFrame =  DefaultSettings.Instance.BadgeIsVisibleFrame;
            }
        }

        public void SetOldViewportData(int planningAreaCount, float viewportSize)
        {
            mainAxis.OldPlanningAreaCount = planningAreaCount;
            mainAxis.OldViewportSize = viewportSize;
        }

        /// <summary>
        /// Once the control has loaded, the strategy creates its indicators and series through this
        /// group.
        /// </summary>
        private void ChartGroup_Loaded(object sender, RoutedEventArgs e)
        {
            Strategy.CreateIndicatorsAndSeries();
        }

        #region Persistency

        /// <summary>
        /// Serialised under the name ChartGroupAdapter. Colours are kept as strings made by the
        /// serialisable-string helpers, and GridDashStyle holds a
        /// System.Drawing.Drawing2D.DashStyle value narrowed to a byte.
        /// </summary>
        [XmlType(TypeName = "ChartGroupAdapter")]
        public class PersistencyAdapter : Markers.Persistency.PersistencyAdapter
        {
            [SerializationTarget]
            public string BackgroundColorString { get; set; }

            [SerializationTarget]
            public PointerType PointerType { get; set; }

            [SerializationTarget]
            public int GridLineWidth { get; set; }

            [SerializationTarget]
            public bool IsChartGridEnabled { get; set; }

            [SerializationTarget]
            public bool IsGridLanesEnabled { get; set; }

            [SerializationTarget]
            public string GridColorString { get; set; }

            [SerializationTarget]
            public byte GridDashStyle { get; set; }
            
            [SerializationTarget]
            public bool IsGradientGridLanesEnabled { get; set; }

            [SerializationTarget]
            public string GridLaneColorString { get; set; }

            [SerializationTarget]
            public string GridLaneColorAltString { get; set; }

            [SerializationTarget]
            public bool IsGradientBackgroundEnabled { get; set; }

            [SerializationTarget]
            public string GradientBackgroundColorStartString { get; set; }

            [SerializationTarget]
            public string GradientBackgroundColorEndString { get; set; }

            [SerializationTarget]
            public int GradientBackgroundAngle { get; set; }

            [SerializationTarget]
            public MainAxis.PersistencyAdapter MainAxis { get; set; }

            [SerializationTarget]
            public ComplexChart.PersistencyAdapter MainChart { get; set; }

            [SerializationTarget]
            public IndicatorGroup.PersistencyAdapter IndicatorGroup { get; set; }
            
            /// <summary>
            /// This and the next value let SetHeights scale the indicator row when the image area
            /// is restored at a different height.
            /// </summary>
            [SerializationTarget]
            public double ImageAreaHeight { get; set; }

            [SerializationTarget]
            public double IndicatorGroupHeight { get; set; }

            [SerializationTarget]
            public List<HistoryEntry.PersistencyAdapter> ViewportHistory { get; set; }

            [SerializationTarget]
            public Strategy.PersistencyAdapter Strategy { get; set; }
        }

        #endregion

        /// <summary>
        /// Overwrites any entry already stored for the interval, so each interval keeps only its
        /// most recent viewport.
        /// </summary>
        protected void UpdateHistory(Interval interval, DateTime min, float size, bool isPlanningAreaSize)
        {
            var entry = new HistoryEntry(interval, min, size, isPlanningAreaSize);
            if (viewportHistory.ContainsKey(interval))
            {
                viewportHistory[interval] = entry;
                return;
            }

            viewportHistory.Add(interval, entry);
        }

        protected void ClearHistory()
        {
            viewportHistory.Clear();
        }

        /// <summary>
        /// Returns null when the interval has no entry. OnCurrentIntervalChanged treats that as a
        /// signal to reload data instead of reusing a viewport.
        /// </summary>
        protected HistoryEntry TryGetHistoryEntry(Interval interval)
        {
            if (viewportHistory.ContainsKey(interval))
            {
                return viewportHistory[interval];
            }

            return null;
        }

        /// <summary>
        /// Keeps one interval's viewport in plain properties, with an adapter that mirrors them for
        /// saving. UpdateAdapter copies the properties into the adapter, and RestoreAdater copies
        /// them back. The constructor gives the adapter no values; they only arrive through
        /// UpdateAdapter.
        /// </summary>
        public class HistoryEntry
        {
            [XmlType(TypeName = "HistoryEntry")]
            public class PersistencyAdapter : Markers.Persistency.PersistencyAdapter
            {
                [SerializationTarget]
                public Interval Interval { get; set; }

                [SerializationTarget]
                public DateTime Min { get; set; }

                [SerializationTarget]
                public float Size { get; set; }

                [SerializationTarget]
                public bool IsPlanningAreaSize { get; set; }
            }

            public Interval Interval { get; set; }
            public DateTime Min { get; set; }
            public float Size { get; set; }
            public bool IsPlanningAreaSize { get; set; }

            [SerializationTarget]
            public PersistencyAdapter Adapter { get; set; }

            public HistoryEntry(Interval interval, DateTime min, float size, bool isPlanningAreaSize)
            {
                Adapter = new PersistencyAdapter();
                Interval = interval;
                Size = size;
                Min = min;
                IsPlanningAreaSize = isPlanningAreaSize;
            }

            public void UpdateAdapter()
            {
                Adapter.Interval = Interval;
                Adapter.Min = Min;
                Adapter.Size = Size;
                Adapter.IsPlanningAreaSize = IsPlanningAreaSize;
            }

            public void RestoreAdater()
            {
                Interval = Adapter.Interval;
                Min = Adapter.Min;
                Size = Adapter.Size;
                IsPlanningAreaSize = Adapter.IsPlanningAreaSize;
            }
        }

        
    }
}
