using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using Markers.Base;
using Markers.Persistency;
using Markers.View.Charting.Axes;
using Markers.View.Charting.Drawings;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Resources;
using Markers.View.Charting.Series;
using Graphics = System.Drawing.Graphics;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;

namespace Markers.View.Charting.Panels
{
    /// <summary>
    /// A plot panel of a chart group. It holds the chart elements (series, indicators, marker lines
    /// and drawings) with their selection, hover and grab, converts between anchor points and
    /// screen points through the main axis (x, shared by the group) and its own secondary axis (y),
    /// and draws two layers: the default layer with the grid, the elements and the value axis, and
    /// the upper layer with whatever moves with the mouse (the grabbed element, a group selection,
    /// hover highlights, the zoom rectangle and the pointer). The mouse selects and moves elements,
    /// creates drawings in drawing mode and zooms in zooming mode.
    /// </summary>
    public abstract class ChartPanel : BasePanel, IControllerAxisConsumer
    {
        /// <summary>
        /// The width of the value axis strip on the right; the main axis keeps the same margin, so
        /// the x positions of the panel and the axis match.
        /// </summary>
        private const int SecondaryAxisWidth = 55;

        protected List<ChartElement> chartElements = new List<ChartElement>();

        private readonly Zoomer zoomer;
        private ChartElement selectedElement;
        private ChartPanelAction currentAction = ChartPanelAction.Default;
        private DrawingType activeDrawing = DrawingType.Cursor;
        // The drawing being placed in drawing mode, and whether it has already reported itself as
        // created (symbols do so on their placing click).
        private ChartDrawing creatingDrawing;
        private bool isCreationReported;
        // Changes made by undo or redo are not reported again as drawing changes.
        private bool isUndoRedoInProgress;
        private PointF? zoomStart;
        private PointF groupMovePoint;
        private Point lastMousePosition;
        private bool isGradientEnabled;
        private System.Drawing.Color gradientStart;
        private System.Drawing.Color gradientEnd;
        private int gradientAngle;

        public event EventHandler<EventArgs> ResetZooming;
        public event EventHandler<ChartDrawingChangedEventArgs> ChartDrawingChanged;
        public event EventHandler<EventArgs> CurrentActionChanged;

        protected ChartPanel()
        {
            Focusable = true;
            SelectedChartDrawings = new ObservableCollection<ChartDrawing>();
            SelectedChartDrawings.CollectionChanged += (s, e) => UpdateSelectionBadge();
            MarkerLines = new List<MarkerLine>();
            StatusInGroup = HierarchyStatus.Follow;
            SecondaryAxis = new SecondaryAxis(this);
            ChartGrid = new ChartGrid(this);
            zoomer = new Zoomer(this);
        }

        #region Dependency properties

        public static readonly DependencyProperty MainAxisProperty =
            DependencyProperty.Register("MainAxis", typeof(MainAxis), typeof(ChartPanel),
                                        new UIPropertyMetadata(null, OnMainAxisPropertyChanged));

        [Category("Markers Settings")]
        public MainAxis MainAxis
        {
            get { return (MainAxis)GetValue(MainAxisProperty); }
            set { SetValue(MainAxisProperty, value); }
        }

        private static void OnMainAxisPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as ChartPanel).OnMainAxisChanged((MainAxis)e.OldValue, (MainAxis)e.NewValue);
        }

        /// <summary>
        /// The panel follows the axis it is given: it leaves the old axis's consumers and joins the
        /// new one as a follower.
        /// </summary>
        private void OnMainAxisChanged(MainAxis oldValue, MainAxis newValue)
        {
            if (oldValue != null)
                oldValue.Unsubscribe(this);

            // No redraw here: a panel gets its axis before its content (an indicator panel before
            // its indicator); the axis's next update or the next resize draws it.
            if (newValue != null)
            {
                newValue.Subscribe(this);
                StatusInGroup = HierarchyStatus.Follow;
            }
        }

        public static readonly DependencyProperty LegendProperty =
            DependencyProperty.Register("Legend", typeof(Legend), typeof(ChartPanel),
                                        new UIPropertyMetadata(null, OnLegendPropertyChanged));

        [Category("Markers Settings")]
        public Legend Legend
        {
            get { return (Legend)GetValue(LegendProperty); }
            set { SetValue(LegendProperty, value); }
        }

        private static void OnLegendPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as ChartPanel).OnLegendChanged((Legend)e.OldValue, (Legend)e.NewValue);
        }

        /// <summary>
        /// Invoked when the legend changes; a panel that lists its series in the legend moves them
        /// to the new one.
        /// </summary>
        protected virtual void OnLegendChanged(Legend oldValue, Legend newValue)
        {
        }

        /// <summary>
        /// The DataContext of the selection badge: the selected element and the drawings selected
        /// with it; null while nothing is selected.
        /// </summary>
        public static readonly DependencyProperty MultiBadgeContextProperty =
            DependencyProperty.Register("MultiBadgeContext", typeof(MultiBadgeContext), typeof(ChartPanel),
                                        new UIPropertyMetadata(null));

        public MultiBadgeContext MultiBadgeContext
        {
            get { return (MultiBadgeContext)GetValue(MultiBadgeContextProperty); }
            private set { SetValue(MultiBadgeContextProperty, value); }
        }

        public static readonly DependencyProperty IsSelectionBadgeVisibleProperty =
            DependencyProperty.Register("IsSelectionBadgeVisible", typeof(bool), typeof(ChartPanel),
                                        new UIPropertyMetadata(false));

        public bool IsSelectionBadgeVisible
        {
            get { return (bool)GetValue(IsSelectionBadgeVisibleProperty); }
            private set { SetValue(IsSelectionBadgeVisibleProperty, value); }
        }

        #endregion

        #region Properties

        public SecondaryAxis SecondaryAxis { get; private set; }

        public ChartGrid ChartGrid { get; private set; }

        /// <summary>
        /// The plot area in layer pixels: the whole panel but the value axis strip on the right.
        /// </summary>
        public RectangleF PlotRect
        {
            get
            {
                return new RectangleF(0, 0, (float)(ActualWidth * ScaleTransform) - SecondaryAxisWidth,
                                      (float)(ActualHeight * ScaleTransform));
            }
        }

        /// <summary>
        /// Layer pixels per device-independent pixel (bitmap DPI / 96); mouse positions are
        /// multiplied by it.
        /// </summary>
        public float ScaleTransform
        {
            get { return DefaultLayer.ScaleTransform; }
        }

        public List<ChartElement> ChartElements
        {
            get { return chartElements; }
        }

        public List<MarkerLine> MarkerLines { get; private set; }

        public bool HasChartingSource
        {
            get { return MainAxis != null && MainAxis.ChartingSource != null && MainAxis.ChartingSource.Count > 0; }
        }

        /// <summary>
        /// Lead while the mouse is over this panel (its pointer drives the group), Follow
        /// otherwise. The main axis hands the lead over.
        /// </summary>
        public HierarchyStatus StatusInGroup { get; set; }

        /// <summary>
        /// The selected element; while several drawings are selected and the last selected one is
        /// deselected, the last remaining drawing stands for the selection.
        /// </summary>
        public ChartElement SelectedElement
        {
            get { return selectedElement ?? SelectedChartDrawings.LastOrDefault(); }
            set
            {
                selectedElement = value;
                var drawing = value as ChartDrawing;
                if (drawing != null && !SelectedChartDrawings.Contains(drawing))
                    SelectedChartDrawings.Add(drawing);
                else
                    UpdateSelectionBadge();
            }
        }

        public ObservableCollection<ChartDrawing> SelectedChartDrawings { get; private set; }

        /// <summary>
        /// The element held by the mouse (being moved, resized or placed); it is drawn on the upper
        /// layer until it is released.
        /// </summary>
        public ChartElement GrabbedElement { get; private set; }

        /// <summary>
        /// The element under the mouse, which got OnMouseEnter and gets OnMouseLeave.
        /// </summary>
        public ChartElement HoveredElement { get; set; }

        public bool IsZoomAnimated { get; set; }

        public ChartPanelAction CurrentAction
        {
            get { return currentAction; }
            set
            {
                if (currentAction != value)
                {
                    // Leaving drawing mode drops a drawing still being placed; leaving zooming
                    // drops a started zoom rectangle.
                    if (currentAction == ChartPanelAction.Drawing)
                        CancelCreation();
                    zoomStart = null;
                    currentAction = value;
                    RestoreCursor();
                    DrawUpperLayer();

                    if (CurrentActionChanged != null)
                        CurrentActionChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The drawing type placed by the next click. A drawing type turns drawing mode on; Cursor
        /// (or any other non-drawing type) turns it off.
        /// </summary>
        public DrawingType ActiveDrawing
        {
            get { return activeDrawing; }
            set
            {
                activeDrawing = value;
                CancelCreation();
                if (value > DrawingType.Cursor)
                    CurrentAction = ChartPanelAction.Drawing;
                else if (CurrentAction == ChartPanelAction.Drawing)
                    CurrentAction = ChartPanelAction.Default;
            }
        }

        #endregion

        #region Coordinates

        /// <summary>
        /// The screen point of an anchor point.
        /// </summary>
        public PointF Adjust(AnchorPoint point)
        {
            return GetScreenPoint(point.X, point.Y);
        }

        /// <summary>
        /// The anchor point of a screen point: x snaps to the nearest bar (extrapolated past the
        /// last one), y is the value at that height.
        /// </summary>
        public AnchorPoint Adjust(PointF point)
        {
            var value = GetValuePoint(point.X, point.Y);
            var index = (int)Math.Floor(value.X + 0.5f);
            var date = MainAxis.MaxViewPortDistance == 0 ? default(DateTime) : MainAxis.Adjust(index);
            return new AnchorPoint(date, value.Y);
        }

        public PointF GetScreenPoint(DateTime date, float value)
        {
            return new PointF(MainAxis.Adjust(date), SecondaryAxis.Adjust(value));
        }

        /// <summary>
        /// The axis values at a screen point: the (fractional) bar index and the value.
        /// </summary>
        public PointF GetValuePoint(float x, float y)
        {
            return new PointF(MainAxis.ConvertToValue(x) + MainAxis.ViewportMin,
                              SecondaryAxis.ConvertToValue(y) + SecondaryAxis.ViewportMin);
        }

        public StockDataSeries.CandlePosition GetScreenPointForCandle(DateTime date, float open, float close, float low, float high)
        {
            return new StockDataSeries.CandlePosition
                {
                    X = MainAxis.Adjust(date),
                    Open = SecondaryAxis.Adjust(open),
                    Close = SecondaryAxis.Adjust(close),
                    Low = SecondaryAxis.Adjust(low),
                    High = SecondaryAxis.Adjust(high)
                };
        }

        #endregion

        #region Chart elements

        /// <summary>
        /// Adds the element on top of the others; an element already on the panel stays where it
        /// is.
        /// </summary>
        public void AddChartElement(ChartElement element)
        {
            if (!chartElements.Contains(element))
                chartElements.Add(element);
        }

        public void InsertChartElement(int index, ChartElement element)
        {
            if (!chartElements.Contains(element))
                chartElements.Insert(index, element);
        }

        /// <summary>
        /// Takes the element off the panel, with its selection, hover and grab.
        /// </summary>
        public void RemoveChartElement(ChartElement element)
        {
            if (!chartElements.Contains(element))
                return;

            if (element == creatingDrawing)
                creatingDrawing = null;
            // Deselecting hands the element back through AddChartElement, so it comes before the
            // removal.
            if (element.IsSelected)
                element.IsSelected = false;
            if (HoveredElement == element)
                HoveredElement = null;
            if (GrabbedElement == element)
                GrabbedElement = null;

            chartElements.Remove(element);
            DrawAll(UpdateReason.PlotAreaInvalidated);
        }

        /// <summary>
        /// Replaces the marker lines of the panel.
        /// </summary>
        public void SetMarkerLines(MarkerLine[] markerLines)
        {
            foreach (var line in MarkerLines)
                chartElements.Remove(line);

            MarkerLines = new List<MarkerLine>(markerLines);
            foreach (var line in MarkerLines)
                AddChartElement(line);

            DrawAll(UpdateReason.PlotAreaInvalidated);
        }

        public void DeselectSelectedElements()
        {
            if (creatingDrawing != null)
                CancelCreation();

            foreach (var drawing in SelectedChartDrawings.ToList())
                drawing.IsSelected = false;

            if (SelectedElement != null)
                SelectedElement.IsSelected = false;
        }

        /// <summary>
        /// Removes every drawing from the panel (used when the instrument changes).
        /// </summary>
        public void RemoveChartDrawings()
        {
            DeselectSelectedElements();
            if (HoveredElement is ChartDrawing)
                HoveredElement = null;
            if (GrabbedElement is ChartDrawing)
                GrabbedElement = null;
            chartElements.RemoveAll(element => element is ChartDrawing);

            DrawAll(UpdateReason.PlotAreaInvalidated);
        }

        public void DeleteAllChartDrawing()
        {
            RemoveChartDrawings();
        }

        private void UpdateSelectionBadge()
        {
            var element = SelectedElement;
            MultiBadgeContext = element == null
                ? null
                : new MultiBadgeContext { ChartElement = element, ChartDrawings = SelectedChartDrawings.ToList() };
            IsSelectionBadgeVisible = element != null;
        }

        #endregion

        #region Drawing changes, undo and redo

        /// <summary>
        /// Called by a drawing before it changes (or once it is created); reported to the group,
        /// which records it for undo.
        /// </summary>
        public void ChartElementChanged(ChartDrawing drawing, ChartDrawingOperationType operation)
        {
            if (isUndoRedoInProgress)
                return;

            if (operation == ChartDrawingOperationType.Create && drawing == creatingDrawing)
                isCreationReported = true;

            if (ChartDrawingChanged != null)
                ChartDrawingChanged(this, new ChartDrawingChangedEventArgs(drawing, operation));
        }

        /// <summary>
        /// Called by a Fibonacci drawing after its levels changed, with the levels before the
        /// change.
        /// </summary>
        public void FibonacciPercentListChanged(Fibonacci fibonacci, List<float> oldPercentList)
        {
            if (isUndoRedoInProgress)
                return;

            if (ChartDrawingChanged != null)
                ChartDrawingChanged(this, new ChartDrawingChangedEventArgs(fibonacci, ChartDrawingOperationType.PercentListChange, oldPercentList));
        }

        public ChartDrawing GetChartDarwing(Guid undoId)
        {
            return chartElements.OfType<ChartDrawing>().FirstOrDefault(d => d.UndoId == undoId);
        }

        /// <summary>
        /// Undoes a step: a created drawing is removed, any other change is reverted to the saved
        /// state. Returns the drawing, or null when it is no longer on the panel.
        /// </summary>
        public ChartDrawing UndoChartDrawing(ChartDrawingUndoRedo item)
        {
            var drawing = GetChartDarwing(item.ChartDrawingUndoId);
            if (drawing == null)
                return null;

            isUndoRedoInProgress = true;
            try
            {
                if (item.Operation == ChartDrawingOperationType.Create)
                    RemoveChartElement(drawing);
                else
                    RestoreChartDrawing(drawing, item.Adapter);
            }
            finally
            {
                isUndoRedoInProgress = false;
            }

            DrawAll(UpdateReason.PlotAreaInvalidated);
            return drawing;
        }

        /// <summary>
        /// Redoes a step: a created drawing is built again from its saved state, any other change
        /// is applied again. Returns the drawing, or null when it cannot be found or built.
        /// </summary>
        public ChartDrawing RedoChartDrawing(ChartDrawingUndoRedo item)
        {
            var drawing = item.Operation == ChartDrawingOperationType.Create
                ? item.Adapter.Type.ToChartDrawing(this)
                : GetChartDarwing(item.ChartDrawingUndoId);
            if (drawing == null)
                return null;

            isUndoRedoInProgress = true;
            try
            {
                drawing.UndoId = item.ChartDrawingUndoId;
                RestoreChartDrawing(drawing, item.Adapter);
                AddChartElement(drawing);
            }
            finally
            {
                isUndoRedoInProgress = false;
            }

            RestoreCursor();
            DrawAll(UpdateReason.PlotAreaInvalidated);
            return drawing;
        }

        /// <summary>
        /// The drawings with an adapter of their own hide ChartDrawing.Adapter, so the saved state
        /// goes to the adapter their RestoreFromAdapter reads.
        /// </summary>
        private static void RestoreChartDrawing(ChartDrawing drawing, ChartDrawing.PersistencyAdapter adapter)
        {
            if (drawing is Fibonacci)
                (drawing as Fibonacci).Adapter = (Fibonacci.PersistencyAdapter)adapter;
            else if (drawing is FibonacciVertical)
                (drawing as FibonacciVertical).Adapter = (Fibonacci.PersistencyAdapter)adapter;
            else if (drawing is Text)
                (drawing as Text).Adapter = (Text.PersistencyAdapter)adapter;
            else if (drawing is HorizontalLine)
                (drawing as HorizontalLine).Adapter = (HorizontalLine.PersistencyAdapter)adapter;
            else if (drawing is HorizontalParallel)
                (drawing as HorizontalParallel).Adapter = (HorizontalParallel.PersistencyAdapter)adapter;
            else
                drawing.Adapter = adapter;

            drawing.RestoreFromAdapter();
        }

        #endregion

        #region Group settings

        // A setting changed on one drawing of a multiple selection is applied to the other
        // selected drawings of the same kind.

        public void SetColorOnGroup(SolidColorBrush color, ChartElement element)
        {
            ApplyOnGroup<ChartDrawing>(element, d => d.Color = color);
        }

        public void SetBaseLineWidthOnGroup(float width, ChartElement element)
        {
            ApplyOnGroup<ChartDrawing>(element, d => d.BaseLineWidth = width);
        }

        public void SetIsItalicOnGroup(bool isItalic, ChartElement element)
        {
            ApplyOnGroup<Text>(element, t => t.IsItalic = isItalic);
        }

        public void SetIsBoldOnGroup(bool isBold, ChartElement element)
        {
            ApplyOnGroup<Text>(element, t => t.IsBold = isBold);
        }

        public void SetFontFamilyOnGroup(FontFamily fontFamily, ChartElement element)
        {
            ApplyOnGroup<Text>(element, t => t.FontFamily = fontFamily);
        }

        public void SetSquareRootLevelOnGroup(int level, ChartElement element)
        {
            ApplyOnGroup<HVTA>(element, h => h.SquareRootLevel = level);
        }

        private void ApplyOnGroup<T>(ChartElement element, Action<T> apply) where T : ChartDrawing
        {
            var drawing = element as ChartDrawing;
            if (drawing == null || SelectedChartDrawings.Count < 2 || !SelectedChartDrawings.Contains(drawing))
                return;

            // Each member's own change callback runs this again; it stops because the values
            // are then equal.
            foreach (var other in SelectedChartDrawings.OfType<T>().ToList())
            {
                if (other != drawing)
                    apply(other);
            }
        }

        #endregion

        #region Axes and pointer

        /// <summary>
        /// The value axis fits the data again; with resetViewport the main axis shows all bars and
        /// the planning area again. Silent leaves the redraw to the caller.
        /// </summary>
        public void InvalidateAxesWithoutDataLoad(bool resetViewport, bool isSilent)
        {
            SecondaryAxis.IsAutoFocusEnabled = true;
            SecondaryAxis.IsSourceInvalidated = true;

            if (resetViewport && MainAxis != null && MainAxis.MaxViewPortDistance > 0)
                MainAxis.ResizeViewport(0, (float)(MainAxis.MaxViewPortDistance * MainAxis.PlanningAreaSize), isSilent);

            if (!isSilent)
                DrawAll(UpdateReason.ViewportItemsChanged);
        }

        /// <summary>
        /// As InvalidateAxesWithoutDataLoad, then asks for the bars missing left of the data when
        /// the viewport reaches past them.
        /// </summary>
        public void InvalidateAxes(bool resetViewport, bool isSilent)
        {
            InvalidateAxesWithoutDataLoad(resetViewport, isSilent);
            if (MainAxis != null)
                MainAxis.MeasureViewport();
        }

        /// <summary>
        /// Puts the pointer in the middle of the plot, for the whole group.
        /// </summary>
        public void CenterPointer()
        {
            if (MainAxis == null)
                return;

            var center = new Point(PlotRect.Width / 2, PlotRect.Height / 2);
            UpdatePointerPosition(center);
            MainAxis.RequestBroadcast(this, center);
        }

        /// <summary>
        /// The pointer position in axis values: the fractional bar index and the value; a NaN y
        /// (a follower's pointer) has no value.
        /// </summary>
        protected virtual void UpdatePointerPosition(Point p)
        {
            lastMousePosition = p;
            var value = GetValuePoint((float)p.X, (float)p.Y);
            PointerPosition = new PointF(value.X, double.IsNaN(p.Y) ? float.NaN : value.Y);
        }

        public void SetGradientScheme(bool isEnabled, Color start, Color end, int angle)
        {
            isGradientEnabled = isEnabled;
            gradientStart = start.ToDrawingColor();
            gradientEnd = end.ToDrawingColor();
            gradientAngle = angle;
            DrawAll(UpdateReason.PlotAreaInvalidated);
        }

        public void UpdateCursor(Cursor cursor)
        {
            Cursor = cursor ?? ActionCursor;
        }

        /// <summary>
        /// Back to the cursor of the current action.
        /// </summary>
        public void RestoreCursor()
        {
            UpdateCursor(null);
        }

        private Cursor ActionCursor
        {
            get
            {
                switch (CurrentAction)
                {
                    case ChartPanelAction.Drawing:
                        return Cursors.Cross;
                    case ChartPanelAction.Zooming:
                        return ChartCursors.Magnifier;
                    default:
                        return null;
                }
            }
        }

        #endregion

        #region IControllerAxisConsumer

        /// <summary>
        /// Another panel of the group changed its action (a drawing was placed, a zoom ended).
        /// </summary>
        public void Follow(ChartPanelAction action)
        {
            CurrentAction = action;
        }

        /// <summary>
        /// The lead panel's pointer moved: this panel shows it at the same bar, without a value.
        /// </summary>
        public void Follow(Point mousePosition)
        {
            UpdatePointerPosition(new Point(mousePosition.X, double.NaN));
        }

        /// <summary>
        /// The main axis changed: new items recalculate the indicators, everything else repaints.
        /// </summary>
        public void Update(UpdateReason reason, bool isHistoricalUpdate)
        {
            if (reason == UpdateReason.PointerTypeChanged)
            {
                DrawUpperLayer();
                return;
            }

            if (reason == UpdateReason.ViewportItemsChanged)
                UpdateIndicators(isHistoricalUpdate);

            DrawAll(reason);
        }

        #endregion

        #region Drawing

        public abstract PointF GetMinMaxSeriesValues();

        public abstract void UpdateIndicators(bool isHistoricalUpdate = true);

        protected abstract void DrawContent(Graphics g, UpdateReason reason);

        /// <summary>
        /// Draws the last price line over the content; panels without one draw nothing.
        /// </summary>
        protected virtual void DrawLastPriceLevel(Graphics g)
        {
        }

        public override void DrawAll(UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            DrawDefaultLayer(reason);
            DrawUpperLayer();
        }

        /// <summary>
        /// Background, grid, elements, last price and the value axis. Any reason but a plain
        /// repaint lets the value axis fit the data again.
        /// </summary>
        internal override void DrawDefaultLayer(UpdateReason reason)
        {
            if (IsDrawingSuspended)
                return;

            using (Graphics g = DefaultLayer.Graphics)
            {
                if (g == null)
                    return;

                DefaultLayer.Clear(g, bgColor);
                if (isGradientEnabled)
                {
                    var rect = PlotRect;
                    if (rect.Width > 0 && rect.Height > 0)
                    {
                        using (var brush = new System.Drawing.Drawing2D.LinearGradientBrush(rect, gradientStart, gradientEnd, gradientAngle))
                            g.FillRectangle(brush, rect);
                    }
                }

                if (MainAxis != null && SecondaryAxis != null && chartElements.Count > 0)
                {
                    // The value axis takes the plot height when it draws, and its scale depends on
                    // it, so after a resize it draws once before the scale is computed.
                    if (reason == UpdateReason.PlotAreaResized)
                        SecondaryAxis.Draw(g, reason);
                    if (reason != UpdateReason.PlotAreaInvalidated)
                        SecondaryAxis.IsSourceInvalidated = true;
                    SecondaryAxis.PrepareForDrawing();
                    SecondaryAxis.IsSourceInvalidated = false;

                    ChartGrid.Draw(g);
                    DrawContent(g, reason);
                    DrawLastPriceLevel(g);
                    SecondaryAxis.Draw(g, reason);
                }
            }

            DefaultLayer.Write();
        }

        /// <summary>
        /// The grabbed element, a group selection, hover highlights, the zoom rectangle and the
        /// pointer.
        /// </summary>
        public override void DrawUpperLayer()
        {
            if (IsDrawingSuspended)
                return;

            using (Graphics g = PointerLayer.Graphics)
            {
                if (g == null)
                    return;

                PointerLayer.Clear(g, System.Drawing.Color.Transparent);

                if (MainAxis != null && SecondaryAxis != null && HasChartingSource)
                {
                    bool isGroup = SelectedChartDrawings.Count > 1;
                    if (GrabbedElement != null && chartElements.Contains(GrabbedElement) &&
                        !(isGroup && SelectedChartDrawings.Contains(GrabbedElement as ChartDrawing)))
                        GrabbedElement.Draw(g, UpdateReason.PlotAreaInvalidated);

                    if (isGroup)
                    {
                        foreach (var drawing in SelectedChartDrawings)
                        {
                            drawing.Draw(g, UpdateReason.PlotAreaInvalidated);
                            drawing.DrawGroupSelection(g);
                        }
                    }

                    foreach (var element in chartElements)
                        element.DrawHitTest(g);

                    if (zoomStart.HasValue)
                        zoomer.Draw(g, UpdateReason.PlotAreaInvalidated);

                    DrawPointer(g);
                }
            }

            PointerLayer.Write();
        }

        /// <summary>
        /// The vertical pointer line, and on the lead panel the value box on the value axis.
        /// </summary>
        private void DrawPointer(Graphics g)
        {
            if (MainAxis.CurrentPointerType < PointerType.VLine)
                return;

            float x = MainAxis.ConvertToScreen(PointerPosition.X);
            if (float.IsNaN(x) || float.IsInfinity(x))
                return;

            var rect = PlotRect;
            g.DrawLine(MainAxis.Pen, x, rect.Top, x, rect.Bottom);
            SecondaryAxis.DrawInfoRect(g);
        }

        #endregion

        #region Mouse and keyboard

        private PointF GetMousePoint(MouseEventArgs e)
        {
            var p = e.GetPositionScaleTransform(this, ScaleTransform);
            return new PointF((float)p.X, (float)p.Y);
        }

        private ChartElement HitTestElement(PointF p)
        {
            if (SecondaryAxis.HitTest(p))
                return SecondaryAxis;

            // The topmost (last drawn) element wins.
            for (int i = chartElements.Count - 1; i >= 0; i--)
            {
                if (chartElements[i].HitTest(p))
                    return chartElements[i];
            }

            return null;
        }

        private bool IsGroupGrabbed
        {
            get
            {
                return SelectedChartDrawings.Count > 1 && SelectedChartDrawings.Contains(GrabbedElement as ChartDrawing);
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (MainAxis != null)
                MainAxis.RequestLeadChange(this);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (HoveredElement != null)
            {
                HoveredElement.OnMouseLeave(e);
                HoveredElement = null;
            }

            if (MainAxis != null)
            {
                MainAxis.RequestLeadUndo(this);
                // The pointer stays at its bar, but without the value of a mouse that left.
                UpdatePointerPosition(new Point(lastMousePosition.X, double.NaN));
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (MainAxis == null || !HasChartingSource)
                return;

            var p = GetMousePoint(e);

            if (e.ChangedButton != MouseButton.Left)
            {
                // The right button in zooming mode resets the zoom.
                if (e.ChangedButton == MouseButton.Right && CurrentAction == ChartPanelAction.Zooming && ResetZooming != null)
                    ResetZooming(this, EventArgs.Empty);
                return;
            }

            switch (CurrentAction)
            {
                case ChartPanelAction.ZoomingAnimation:
                    return;
                case ChartPanelAction.Zooming:
                    zoomStart = p;
                    zoomer.ShowZoomingRegion(p, p);
                    CaptureMouse();
                    return;
                case ChartPanelAction.Drawing:
                    if (creatingDrawing == null && !StartCreation(p))
                        return;
                    creatingDrawing.OnMouseDown(e);
                    CaptureMouse();
                    return;
            }

            var hit = HitTestElement(p);
            if (e.ClickCount == 2)
            {
                if (hit != null)
                    hit.OnDoubleClick(e);
                return;
            }

            if (hit == null)
            {
                DeselectSelectedElements();
                return;
            }

            // The element is held before it is selected, so the redraws of the selection already
            // leave it to the upper layer. Ctrl adds a drawing to the selected drawings; any other
            // click starts a new selection.
            GrabbedElement = hit;
            if (hit != SecondaryAxis && !hit.IsSelected)
            {
                bool addToGroup = Keyboard.Modifiers == ModifierKeys.Control && hit is ChartDrawing && SelectedElement is ChartDrawing;
                if (!addToGroup)
                    DeselectSelectedElements();
                hit.IsSelected = true;
            }

            groupMovePoint = p;
            hit.OnMouseDown(e);
            CaptureMouse();
            DrawAll(UpdateReason.PlotAreaInvalidated);
        }

        /// <summary>
        /// Creates the active drawing at the point; it is selected and held until it is placed.
        /// </summary>
        private bool StartCreation(PointF p)
        {
            var drawing = ActiveDrawing.ToChartDrawing(this, Adjust(p));
            if (drawing == null)
                return false;

            DeselectSelectedElements();
            drawing.UndoId = Guid.NewGuid();
            drawing.IsCreating = true;
            creatingDrawing = drawing;
            isCreationReported = false;
            GrabbedElement = drawing;
            AddChartElement(drawing);
            drawing.IsSelected = true;
            return true;
        }

        /// <summary>
        /// The placed drawing is reported as created (unless it did so itself), released, and the
        /// group goes back to the default action.
        /// </summary>
        private void FinishCreation()
        {
            var drawing = creatingDrawing;
            creatingDrawing = null;
            GrabbedElement = null;
            if (!isCreationReported)
                ChartElementChanged(drawing, ChartDrawingOperationType.Create);

            ActiveDrawing = DrawingType.Cursor;
            if (MainAxis != null)
                MainAxis.RequestBroadcast(this, CurrentAction);
            DrawAll(UpdateReason.PlotAreaInvalidated);
        }

        /// <summary>
        /// Drops a drawing that is not placed yet.
        /// </summary>
        private void CancelCreation()
        {
            var drawing = creatingDrawing;
            if (drawing == null)
                return;

            creatingDrawing = null;
            RemoveChartElement(drawing);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (MainAxis == null)
                return;

            var p = GetMousePoint(e);
            var mouse = new Point(p.X, p.Y);
            UpdatePointerPosition(mouse);
            MainAxis.RequestBroadcast(this, mouse);

            if (!HasChartingSource)
                return;

            if (zoomStart.HasValue)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                    zoomer.ShowZoomingRegion(zoomStart.Value, p);
                return;
            }

            if (creatingDrawing != null)
            {
                creatingDrawing.OnMouseMove(e);
                return;
            }

            if (GrabbedElement != null && e.LeftButton == MouseButtonState.Pressed)
            {
                if (IsGroupGrabbed)
                {
                    foreach (var drawing in SelectedChartDrawings.ToList())
                        drawing.GruopMove(e, groupMovePoint);
                    groupMovePoint = p;
                }
                else
                {
                    GrabbedElement.OnMouseMove(e);
                }
                return;
            }

            var hit = HitTestElement(p);
            if (hit != HoveredElement)
            {
                if (HoveredElement != null)
                    HoveredElement.OnMouseLeave(e);
                HoveredElement = hit;
                if (hit != null)
                    hit.OnMouseEnter(e);
                else
                    RestoreCursor();
            }

            if (HoveredElement != null)
                HoveredElement.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.ChangedButton != MouseButton.Left)
                return;
            if (IsMouseCaptured)
                ReleaseMouseCapture();
            if (MainAxis == null)
                return;

            if (zoomStart.HasValue)
            {
                var start = zoomStart.Value;
                zoomStart = null;
                Zoom(start, GetMousePoint(e));
                return;
            }

            if (creatingDrawing != null)
            {
                creatingDrawing.OnMouseUp(e);
                // A drawing that needs more clicks stays held.
                if (creatingDrawing != null && !creatingDrawing.IsUnfinished)
                    FinishCreation();
                return;
            }

            if (GrabbedElement != null)
            {
                if (IsGroupGrabbed)
                {
                    foreach (var drawing in SelectedChartDrawings.ToList())
                        drawing.OnMouseUp(e);
                }
                else
                {
                    GrabbedElement.OnMouseUp(e);
                }

                GrabbedElement = null;
                DrawAll(UpdateReason.PlotAreaInvalidated);
            }
        }

        /// <summary>
        /// Zooms both axes to the dragged rectangle, animated when IsZoomAnimated; a click without
        /// a rectangle does nothing. The group then goes back to the default action.
        /// </summary>
        private void Zoom(PointF start, PointF end)
        {
            if (Math.Abs(end.X - start.X) < 2 || Math.Abs(end.Y - start.Y) < 2)
            {
                DrawUpperLayer();
                return;
            }

            var v1 = GetValuePoint(start.X, start.Y);
            var v2 = GetValuePoint(end.X, end.Y);
            var target = new Rect(Math.Min(v1.X, v2.X), Math.Min(v1.Y, v2.Y), Math.Abs(v2.X - v1.X), Math.Abs(v2.Y - v1.Y));

            // A zoomed value axis no longer fits itself to the data.
            SecondaryAxis.IsAutoFocusEnabled = false;

            if (IsZoomAnimated)
            {
                CurrentAction = ChartPanelAction.ZoomingAnimation;
                var from = new Rect(MainAxis.ViewportMin, SecondaryAxis.ViewportMin,
                                    Math.Max(0, MainAxis.ViewportSize), Math.Max(0, SecondaryAxis.ViewportSize));
                var animation = new RectAnimation(from, target, new Duration(TimeSpan.FromMilliseconds(400)));
                animation.Completed += (s, a) => EndZooming();
                zoomer.ZoomAnimatable.BeginAnimation(ZoomAnimatable.RectProperty, animation);
            }
            else
            {
                SecondaryAxis.ResizeViewport((float)target.Top, (float)target.Bottom);
                MainAxis.ResizeViewport((float)target.Left, (float)target.Right);
                EndZooming();
            }
        }

        private void EndZooming()
        {
            CurrentAction = ChartPanelAction.Default;
            if (MainAxis != null)
                MainAxis.RequestBroadcast(this, CurrentAction);
            DrawAll(UpdateReason.PlotAreaInvalidated);
        }

        /// <summary>
        /// The wheel zooms the main axis: forward in, backward out (not past the loaded data).
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (MainAxis == null || !HasChartingSource)
                return;

            if (e.Delta > 0)
                MainAxis.DecreaseViewport();
            else
                MainAxis.IncreaseViewport(true);
        }

        /// <summary>
        /// Delete removes the selected drawings (not while a text is typed into a drawing).
        /// </summary>
        public override void BasePanelKeyUp(KeyEventArgs e)
        {
            base.BasePanelKeyUp(e);
            if (e.Key == Key.Delete && !(e.OriginalSource is System.Windows.Controls.TextBox))
            {
                foreach (var drawing in SelectedChartDrawings.ToList())
                    RemoveChartElement(drawing);
            }
        }

        #endregion

        /// <summary>
        /// Lead: the mouse is over this panel and its pointer drives the group; Follow: the panel
        /// shows the pointer of the lead panel.
        /// </summary>
        public enum HierarchyStatus
        {
            Lead,
            Follow
        }

        [XmlType(TypeName = "ChartPanelAdapter")]
        public new class PersistencyAdapter : BasePanel.PersistencyAdapter
        {
            [SerializationTarget]
            public List<ChartDrawing.PersistencyAdapter> Drawings { get; set; }

            [SerializationTarget]
            public List<Fibonacci.PersistencyAdapter> Fibonaccis { get; set; }

            [SerializationTarget]
            public List<Text.PersistencyAdapter> Texts { get; set; }

            [SerializationTarget]
            public List<HorizontalLine.PersistencyAdapter> HorizontalLines { get; set; }

            [SerializationTarget]
            public List<HorizontalParallel.PersistencyAdapter> HorizontalParallels { get; set; }

            public PersistencyAdapter() { }
        }
    }
}
