/*
 * Maps a time-ordered series of dates onto a horizontal index range, draws the chart's time axis,
 * and acts as the controller that keeps the subscribed chart panels in step. Dates from
 * ChartingSource are copied into values. The viewport is a fractional index window over them that
 * may run past the last date into a planning area, or below zero to ask for older data.
 * ResetValues reacts to each source change by reshaping the viewport and then calling
 * PublishUpdate, which has a ComplexChartPanel refresh its strategy and broadcasts the update to
 * the panels. Mouse drags, zoom buttons and date requests all end in ResizeViewport or
 * MoveViewport, which redraw and publish in turn. Drawing puts major date labels in the lower half
 * of the axis and minor ticks in the upper half, and records their x positions as grid lines for
 * the panels.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using System.Drawing.Imaging;
using System.ComponentModel;

using Markers.Compatibility.Charting;
using Markers.Persistency;
using Markers.Base;
using Drawing = System.Drawing;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.UserControls;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;
using Markers.View.Charting.Core.Axes;
using System.Xml.Serialization;

namespace Markers.View.Charting.Axes
{
    /// <summary>
    /// This is the main axis of the stockchart. It controls all panels, computes and draws the time and indepent text information.
    /// </summary>
    public class MainAxis : BasePanel, IAxis, IControllerAxis, IPersistencyAdapterProvider<MainAxis.PersistencyAdapter>
    {
        /// <summary>
        /// Set when a drag or zoom, or a forced date request, reaches left of the first date. The
        /// next ResetValues that sees earlier data uses it to keep the right end of the view in
        /// place, then clears it.
        /// </summary>
        protected bool keepViewportEnd;
        /// <summary>
        /// True while a request for older data raised by OnAvailableViewportExceeded is
        /// outstanding. IncreaseViewport does nothing while it is set; ResetValues or
        /// DecreaseViewport clear it.
        /// </summary>
        protected bool historicalUpdateInProgress;

        // Events
        public event EventHandler<ViewportExceededEventArgs> AvailableViewportExceeded;
        /// <summary>
        /// Raised on each left press on the axis, before the mouse is captured, with null event
        /// arguments.
        /// </summary>
        public event EventHandler MainAxisMouseDown;
        /// <summary>
        /// Relays the control panel's ButtonClick with this axis as the sender.
        /// </summary>
        public event EventHandler AxisControlPanelButtonClick;
        /// <summary>
        /// Raised by the ViewportMin and ViewportMax setters. A resize that changes both ends
        /// raises it twice, the first time with the new minimum and the old maximum.
        /// </summary>
        public event EventHandler<Markers.View.Charting.Core.Axes.ViewportChangedEventArgs> ViewportChanged;

        // Serialization
        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }

        #region View IControllerAxis Implementation
        /// <summary>
        /// Subscription order is the order of every broadcast; Subscribe keeps each consumer in the
        /// list at most once.
        /// </summary>
        protected List<IControllerAxisConsumer> subscribedPanels = new List<IControllerAxisConsumer>();         // List of all the ChartPanels that are subscribed with the IChartAxis interface
        /// <summary>
        /// Holds the panel demoted by RequestLeadChange so RequestLeadUndo can restore it. While it
        /// is set, further lead changes are ignored.
        /// </summary>
        private ChartPanel prevLead = null; // Used for managing the change of leader panel between ChartPanels
        /// <summary>
        /// Starts true and is cleared by ResetValues after the first historical load that the
        /// source reports as finished. While true, that load sets the initial viewport from
        /// DefaultStartingDataCount.
        /// </summary>
        public bool IsFirstDataLoad { get; set; }
        /// <summary>
        /// Starts true. While it is set, every historical load recomputes the viewport in
        /// ResetValues; it is turned off when a viewport width saved in OldViewportSize is
        /// restored.
        /// </summary>
        public bool AutoPlanningAreaSize { get; set; }

        /// <summary>
        /// Subscribe a panel to all the updates that comes from this IChartAxis
        /// </summary>
        /// <param name="panel">The panel to be subscribed</param>
        public void Subscribe(IControllerAxisConsumer panel)
        {
            // The Contains check keeps the list free of duplicates, so a panel that subscribes
            // twice is still updated once per broadcast.
            if (!subscribedPanels.Contains(panel))
                subscribedPanels.Add(panel);
        }

        /// <summary>
        /// Unsubscribe a panel from the list of consumers that will be updated by this IChartAxis
        /// </summary>
        /// <param name="panel">Panel to be removed</param>
        public void Unsubscribe(IControllerAxisConsumer panel)
        {
            // Removing a panel that was never subscribed does nothing.
            if (subscribedPanels.Contains(panel))
                subscribedPanels.Remove(panel);
        }

        /// <summary>
        /// A ChartPanel may want to issue an update to the entire IChartAxis control, the sender will not be updated, only the other panels
        /// </summary>
        /// <param name="sender">The ChartPanel that sends the message</param>
        /// <param name="action">The update action to send</param>
        public void RequestBroadcast(IControllerAxisConsumer sender, ChartPanelAction action)
        {
            // Every other consumer gets Follow with the same action object; Broadcast skips the
            // sender by reference.
            Broadcast(sender, delegate(IControllerAxisConsumer consumer) { consumer.Follow(action); });
        }

        /// <summary>
        /// A ChartPanel may want to issue an update to the entire IChartAxis control, the sender will not be updated, only the other panels
        /// </summary>
        /// <param name="sender">The ChartPanel that sends the message</param>
        /// <param name="mousePosition">The update action to send</param>
        public void RequestBroadcast(IControllerAxisConsumer sender, Point mousePosition)
        {
            // Other panels receive the raw pixel position, while the axis itself stores the
            // position in index units.
            Broadcast(sender, delegate(IControllerAxisConsumer consumer) { consumer.Follow(mousePosition); });
            // The pixel X is scaled to index units and shifted by ViewportMin, so it becomes an
            // absolute index into values; Y keeps its previous value. With ViewportMin 40 and a
            // pixel that converts to 12.3 units, the stored X is 52.3, which DrawInfoRect rounds
            // to date index 52.
            this.PointerPosition = new System.Drawing.PointF(ConvertToValue((float) mousePosition.X) + this.ViewportMin, this.PointerPosition.Y);
        }

        /// <summary>
        /// Broadcast an update to all the subscribed panels, the sender will not be updated, only the other panels
        /// </summary>
        /// <param name="reason">Reason for the broadcast</param>
        public void PublishUpdate(UpdateReason reason = UpdateReason.ViewportItemsChanged, bool isHistoricalUpdate = true)
        {
            // Only data changes or date-driven viewport changes make the strategy panel recompute.
            // Only the first ComplexChartPanel found in subscription order is told; the break ends
            // the search.
            if (reason == UpdateReason.ViewportChangedToDate || reason == UpdateReason.ViewportItemsChanged)
                foreach (IControllerAxisConsumer panel in subscribedPanels)
                {
                    if (panel is ComplexChartPanel)
                    {
                        ((ComplexChartPanel)panel).UpdateStrategy(isHistoricalUpdate);
                        break;
                    }
                }

            // With a null sender Broadcast excludes nobody, so every subscriber gets Update. While
            // the chart is hidden nothing is sent, and the IsVisibleChart setter republishes once
            // the visibility changes.
            if (IsVisibleChart)
                Broadcast(null, delegate(IControllerAxisConsumer consumer) { consumer.Update(reason, isHistoricalUpdate); });
        }

        internal void RequestUpdate()
        {
            // Shorthand for a full data refresh that is treated as historical.
            PublishUpdate(UpdateReason.ViewportItemsChanged, true);
        }

        /// <summary>
        /// Compares consumers by reference, so a null sender reaches every subscriber. A consumer
        /// must not change the subscription list during the loop, because enumerating a List that
        /// is modified throws InvalidOperationException.
        /// </summary>
        private void Broadcast(IControllerAxisConsumer sender, Action<IControllerAxisConsumer> action)
        {
            foreach (IControllerAxisConsumer panel in subscribedPanels)
            {
                if (panel != sender)
                    action.Invoke(panel);
            }
        }

        /// <summary>
        /// Set a new leader ChartPanel. If there was already a leader, it will become a simple follower
        /// </summary>
        /// <param name="sender">The new ChartPanel that wants to be the leader</param>
        public void RequestLeadChange(IControllerAxisConsumer sender)
        {
            // Only one demotion is remembered. While prevLead is set, another request is ignored
            // until RequestLeadUndo runs.
            if (prevLead == null)
            {
                // Only the first ChartPanel found with Lead status is demoted and saved; consumers
                // that are not ChartPanels are skipped. If no panel was leading, prevLead stays
                // null and the sender becomes lead with nothing to undo. The sender must be a
                // ChartPanel, because it is cast directly.
                foreach (IControllerAxisConsumer panel in subscribedPanels)
                {
                    ChartPanel aPanel = panel as ChartPanel;
                    if (aPanel != null && aPanel.StatusInGroup == ChartPanel.HierarchyStatus.Lead)
                    {
                        prevLead = aPanel;
                        aPanel.StatusInGroup = ChartPanel.HierarchyStatus.Follow;
                        break;
                    }
                }

                ((ChartPanel)sender).StatusInGroup = ChartPanel.HierarchyStatus.Lead;
            }
        }

        /// <summary>
        /// Undo the previous lead, restoring the status of the old leader to be a leader again
        /// </summary>
        /// <param name="sender">The panel that asks for the change</param>
        public void RequestLeadUndo(IControllerAxisConsumer sender)
        {
            // Does nothing unless a previous lead was saved. The sender is demoted, the saved
            // panel is promoted and the slot is cleared, so a new lead change can happen. The
            // sender must be a ChartPanel.
            if (prevLead != null)
            {
                ((ChartPanel)sender).StatusInGroup = ChartPanel.HierarchyStatus.Follow;
                prevLead.StatusInGroup = ChartPanel.HierarchyStatus.Lead;
                prevLead = null;
            }
        }
        #endregion

        #region Dependency Properties

        /// <summary>
        /// Defaults to None, which hides the yellow date box through IsInfoRectVisible and keeps
        /// pointer position changes from reaching the base class.
        /// </summary>
        public static readonly DependencyProperty CurrentPointerTypeProperty =
            DependencyProperty.Register("CurrentPointerType", typeof(PointerType), typeof(MainAxis), new UIPropertyMetadata(PointerType.None, OnCurrentPointerTypePropertyChanged));

        /// <summary>
        /// Get or set dependency property CurrentPointerType.
        /// </summary>
        [Category("Markers Settings")]
        public PointerType CurrentPointerType
        {
            get { return (PointerType)this.GetValue(CurrentPointerTypeProperty); }
            set { this.SetValue(CurrentPointerTypeProperty, value); }
        }

        private static void OnCurrentPointerTypePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as MainAxis).OnCurrentPointerTypeChanged((PointerType)e.NewValue);
        }
        /// <summary>
        /// Invoked when the PointerType property changes.
        /// </summary>
        /// <param name="newValue">The new PointerType value.</param>
        private void OnCurrentPointerTypeChanged(PointerType newValue)
        {
            // Redraws only the pointer layer, then tells the panels that the pointer type changed.
            this.DrawUpperLayer();
            this.PublishUpdate(UpdateReason.PointerTypeChanged);
        }

        /// <summary>
        /// The default of 1 matches the width the constructor gives Pen, so the callback does not
        /// need to run at construction.
        /// </summary>
        public static readonly DependencyProperty DrawingThicknessProperty =
            DependencyProperty.Register("DrawingThickness", typeof(int), typeof(MainAxis), new UIPropertyMetadata(1, OnDrawingThicknessPropertyChanged));

        /// <summary>
        /// Get or set dependency property DrawingThickness.
        /// </summary>
        [Category("Markers Settings")]
        public int DrawingThickness
        {
            get { return (int)this.GetValue(DrawingThicknessProperty); }
            set { this.SetValue(DrawingThicknessProperty, value); }
        }

        private static void OnDrawingThicknessPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as MainAxis).OnDrawingThicknessChanged((int)e.NewValue);
        }
        /// <summary>
        /// Invoked when the DrawingThickness property changes.
        /// </summary>
        /// <param name="value">The new DrawingThickness value.</param>
        private void OnDrawingThicknessChanged(int value)
        {
            // Pen is shared by every line and label the axis draws, so the whole default layer is
            // redrawn.
            this.Pen.Width = value;
            this.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
        }

        public static readonly DependencyProperty ForegroundColorProperty =
            DependencyProperty.Register("ForegroundColor", typeof(System.Windows.Media.Color), typeof(MainAxis), new UIPropertyMetadata(System.Windows.Media.Colors.Black, OnForegroundColorPropertyChanged));

        /// <summary>
        /// Get or set dependency property ForegroundColor.
        /// </summary>
        [Category("Markers Settings")]
        public System.Windows.Media.Color ForegroundColor
        {
            get { return (System.Windows.Media.Color)this.GetValue(ForegroundColorProperty); }
            set { this.SetValue(ForegroundColorProperty, value); }
        }

        private static void OnForegroundColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as MainAxis).OnForegroundColorChanged((System.Windows.Media.Color)e.NewValue);
        }
        /// <summary>
        /// Invoked when the ForegroundColor property changes.
        /// </summary>
        /// <param name="value">The new ForegroundColor value.</param>
        private void OnForegroundColorChanged(System.Windows.Media.Color value)
        {
            // A new System.Drawing brush replaces the pen's brush; ToDrawingColor converts the WPF
            // color.
            this.Pen.Brush = new Drawing.SolidBrush(value.ToDrawingColor());
            this.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// True when values no longer matches what is drawn. It is set at construction, on an
        /// interval change and for an empty source, and it is cleared only by the historical branch
        /// of ResetValues. While it is true, ResizeViewport and ResizeViewportWhenIntervalChanged
        /// publish ViewportItemsChanged instead of Follow.
        /// </summary>
        public bool IsSourceInvalidated { get; internal set; }
        public Interval CurrentInterval
        {
            get
            {
                return interval;
            }
            internal set
            {
                // Only a real change marks the source invalidated, so setting the same interval
                // again keeps publishing Follow updates.
                if (interval != value)
                {
                    interval = value;
                    IsSourceInvalidated = true;
                }
            }
        }

        protected override void OnPointerPositionChanged()
        {
            // Pointer position changes propagate only while a pointer type is active.
            if (IsInfoRectVisible)
                base.OnPointerPositionChanged();
        }

        /// <summary>
        /// Get or set dependency property PlanningAreaSize.
        /// </summary>
        [Category("Markers Settings")]
        public double PlanningAreaSize
        {
            get { return (double)this.GetValue(PlanningAreaSizeProperty); }
            set { this.SetValue(PlanningAreaSizeProperty, value); }
        }

        /// <summary>
        /// Multiplier of the data count that gives how far a recomputed viewport may extend past
        /// the last date. With the default 1.1 and 500 dates, it can end at index 550. The
        /// constructor replaces this default with the value from DefaultSettings.
        /// </summary>
        public static readonly DependencyProperty PlanningAreaSizeProperty =
            DependencyProperty.Register("PlanningAreaSize", typeof(double), typeof(MainAxis), new UIPropertyMetadata((double)1.1));

        /// <summary>
        /// Get or set dependency propertyChartingSource.
        /// </summary>
        [Category("Markers Settings")]
        public OrderedStockDataCollection ChartingSource
        {
            get { return (OrderedStockDataCollection)this.GetValue(ChartingSourceProperty); }
            set { this.SetValue(ChartingSourceProperty, value); }
        }
        public static readonly DependencyProperty ChartingSourceProperty =
            DependencyProperty.Register("ChartingSource", typeof(OrderedStockDataCollection), typeof(MainAxis), new UIPropertyMetadata(null, OnChartingSourcePropertyChanged));

        private static void OnChartingSourcePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as MainAxis).OnChartingSourceChanged((OrderedStockDataCollection)e.OldValue, (OrderedStockDataCollection)e.NewValue);
        }
        private void OnChartingSourceChanged(OrderedStockDataCollection oldList, OrderedStockDataCollection newList)
        {
            // Unhooking the old collection first means only the current source drives ResetValues.
            if (oldList != null) oldList.CollectionChanged -= OnCollectionChanged;
            if (newList != null) newList.CollectionChanged += OnCollectionChanged;
            // An empty new source leaves values and the viewport as they were.
            if (newList != null && newList.Count > 0) ResetValues(newList);
        }
        /// <summary>
        /// Rebuilds values from the source and decides how the viewport reacts by comparing the old
        /// and new date ranges. A pending interval change wins. Otherwise, historical loads
        /// recompute the viewport on the first load or while AutoPlanningAreaSize is set, and other
        /// loads follow appended dates or adjust for prepended ones. Every path ends in
        /// PublishUpdate.
        /// </summary>
        private void ResetValues(OrderedStockDataCollection osd)
        {
            // Captured before osd's flag is cleared further down, so the published update still
            // reports the load as historical.
            bool isHistoricalUpdate = osd.LastUpdateHistorical;
            // Count before the refresh; compared with newCount to find how many items arrived.
            int previousCount = values.Count;
            int newCount = -1;

            // Width before any resize; used to cap the viewport after older data is prepended.
            float oldViewportSize = ViewportSize;
            if (osd != null)
            {
                newCount = osd.Count;
            }
            bool anyNewDatasAfter = false;
            bool anyNewDatasBefore = false;
            int newDatasAfter = 0;
            int newDatasBefore = 0;
            #region Check for new values
            if (newCount > 0)
            {
                // Nullable bounds let the first call, when values is empty, count only as new data
                // before the old range.
                DateTime? last = previousCount > 0 ? values.Last() : (DateTime?)null;
                DateTime? first = previousCount > 0 ? values.First() : (DateTime?)null;

                // Appended data: counts the source items later than the old last date. With 100
                // old dates and 10 newer ones, newDatasAfter is 10.
                if (last != null && last < osd.Last().Date)
                {
                    anyNewDatasAfter = true;
                    newDatasAfter = osd.Count(i => i.Date > last);
                }
                // When first is null, the lambda compares each date with a null DateTime?, which
                // is always false. newDatasBefore therefore stays 0 while anyNewDatasBefore is
                // still set.
                if(first == null || first > osd.First().Date)
                {
                    anyNewDatasBefore = true;
                    newDatasBefore = osd.Count(i => i.Date < first);
                }
            }
            else
            {
                IsSourceInvalidated = true; // in this case there are no values to display, the graph will be cleared
            }
            #endregion

            // values is replaced in source order, and every BinarySearch on it depends on that
            // order being ascending by date. From here on MaxViewPortDistance equals newCount.
            values.Clear();
            foreach (StockDataItem sd in osd)
                values.Add(sd.Date);

            if (intervalChangeStartDate.HasValue && intervalChangeAmount.HasValue)
            {
                // Applies a pending request from ResizeViewportWhenIntervalChanged. The start
                // index is the number of dates before the start date: if 40 dates precede it and
                // the amount is 60, the viewport becomes 40 to 100. Both fields are cleared so the
                // request applies only once.
                int startPos = values.Count(v => v < intervalChangeStartDate.Value);
                ResizeViewport(startPos, startPos + intervalChangeAmount.Value);
                intervalChangeStartDate = null;
                intervalChangeAmount = null;
            }
            else
            {
                if (osd.LastUpdateHistorical)
                {
                    /*
                     * This part of the code is executed after the first historical download and after any
                     * other historical download if the visualization started from the first value.
                     */
                    if ((IsFirstDataLoad && !osd.FirstLoadNotFinished) || AutoPlanningAreaSize)
                    {
                        // Default window runs from index 0 to the count scaled by
                        // PlanningAreaSize, for example 0 to 550 for 500 dates at 1.1.
                        int minViewport = 0;
                        int maxViewport = (int)(newCount * PlanningAreaSize);
                        // The first historical pass restores a saved viewport once.
                        // isFirstIntraDataLoadAfterRestore makes the next appended batch reapply
                        // that layout.
                        if (!isRestored)
                        {
                            isRestored = true;
                            isFirstIntraDataLoadAfterRestore = true;
                            if (OldViewportSize != 0)
                            {
                                // Restoring keeps the saved planning area past the last date and
                                // the saved width. With 500 dates, OldPlanningAreaCount 10 and
                                // OldViewportSize 80, the viewport becomes 430 to 510; a width
                                // larger than the range starts it at 0. AutoPlanningAreaSize is
                                // then turned off, so later loads keep this layout.
                                maxViewport = osd.Count + OldPlanningAreaCount;

                                if ((int)(maxViewport - OldViewportSize) > 0)
                                    minViewport = (int)(maxViewport - OldViewportSize);
                                AutoPlanningAreaSize = false;
                            }
                            else
                            {
                                if (IsFirstDataLoad && !osd.FirstLoadNotFinished)
                                {
                                    // Starting window for a finished first load that has more
                                    // dates than DefaultStartingDataCount: that many dates are
                                    // shown, plus the planning fraction of them. If the setting
                                    // were 100, 500 dates with PlanningAreaSize 1.1 give 400 to
                                    // 510. With fewer dates the default window stays.
                                    if (newCount > DefaultSettings.Instance.DefaultStartingDataCount)
                                    {
                                        minViewport = newCount - DefaultSettings.Instance.DefaultStartingDataCount;
                                        maxViewport = newCount + (int)(DefaultSettings.Instance.DefaultStartingDataCount * (PlanningAreaSize - 1));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Same starting window as above, for passes after the restore step has
                            // already run.
                            if (IsFirstDataLoad && !osd.FirstLoadNotFinished)
                            {
                                if (newCount > DefaultSettings.Instance.DefaultStartingDataCount)
                                {
                                    minViewport = newCount - DefaultSettings.Instance.DefaultStartingDataCount;
                                    maxViewport = newCount + (int)(DefaultSettings.Instance.DefaultStartingDataCount * (PlanningAreaSize - 1));
                                }
                            }
                        }

                        // On the first load, or while active, the computed window is applied.
                        // Otherwise the view is shifted by the number of added items: with 20
                        // older items prepended, a window of 40 to 90 moves to 60 to 110 and keeps
                        // the same dates on screen.
                        if (IsFirstDataLoad)
                        {
                            ResizeViewport(minViewport, maxViewport);
                        }
                        else if (IsActive)
                        {
                            ResizeViewport(minViewport, maxViewport);
                        }
                        else
                        {
                            float diff = (newCount - previousCount);
                            ResizeViewport(ViewportMin + diff, ViewportMax + diff);
                        }

                        if (IsFirstDataLoad && !osd.FirstLoadNotFinished)
                        {
                            // IsFirstDataLoad drops only once the source reports the first load
                            // finished, so partial first loads keep using the starting-window
                            // logic.
                            IsFirstDataLoad = false;
                        }
                        // Clearing these flags means the next change counts as historical only if
                        // the source sets the flag again.
                        osd.LastUpdateHistorical = false;
                        IsSourceInvalidated = false;
                        historicalUpdateInProgress = false;
                        PublishUpdate(UpdateReason.ViewportItemsChanged, isHistoricalUpdate);
                        // Returns early because the append and prepend handling below does not
                        // apply to a recomputed viewport.
                        return;
                    }
                }
                // Nothing new arrived while the view reaches left of the data, for example after a
                // request for older data that returned none. The view is pinned at 0, with its
                // width capped at newCount times PlanningAreaSize: a width of 100 with 50 dates at
                // 1.1 becomes 0 to 55.
                if (previousCount == newCount && ViewportMin < 0)
                {
                    float size = ViewportSize;
                    double width = newCount * PlanningAreaSize;

                    ResizeViewport(0, size > width ? (float)width : size);
                }

                if (anyNewDatasAfter)
                {
                    if (isFirstIntraDataLoadAfterRestore)
                    {
                        isFirstIntraDataLoadAfterRestore = false; // No matter what

                        #region Restore structure
                        if (newDatasAfter > 1) // download started in past
                        {
                            // With a saved width, the restore layout of the historical branch is
                            // reapplied to the longer data. Without one, the view slides right by
                            // the number of new items.
                            if (OldViewportSize != 0)
                            {
                                int minViewport = 0;
                                int maxViewport = osd.Count + OldPlanningAreaCount;

                                if ((int)(maxViewport - OldViewportSize) > 0)
                                    minViewport = (int)(maxViewport - OldViewportSize);
                                ResizeViewport(minViewport, maxViewport);
                            }
                            else
                            {
                                MoveViewport(newDatasAfter);
                            }
                        }
                        else // download started in present
                        {
                            if (ViewportMax + newDatasAfter >= MaxViewPortDistance) // viewport is all at the right end
                            {
                                MoveViewport(newDatasAfter);
                            }
                        }
                        #endregion

                    }
                    else if (ViewportMax + newDatasAfter >= MaxViewPortDistance) // viewport is all at the right end
                    {
                        // The view follows the data end only if its right edge would reach the new
                        // count. With 110 dates after 10 arrived and ViewportMax 105, 105 + 10 >=
                        // 110, so it moves right by 10. A view parked in older data stays where it
                        // is.
                        MoveViewport(newDatasAfter);
                    }
                }
                if (anyNewDatasBefore)
                {
                    // keepViewportEnd was set when the view was dragged or zoomed past the first
                    // date. The older items now fill the left, and the view is rebuilt from 0 so
                    // its right part keeps its place relative to the data end.
                    if (keepViewportEnd)
                    {
                        #region fix weird movement while resizing

                        // screenDistance is how far the view reaches past the old last date;
                        // dOverS is that distance as a share of the view width.
                        float screenDistance = ViewportMax - previousCount;
                        float dOverS = screenDistance / ViewportSize;

                        // tMax is the old data end in the new indexing; tMin is how many indices
                        // the view had reached below zero.
                        int tMax = previousCount + newDatasBefore;
                        int tMin = (int)Math.Abs(ViewportMin);

                        if (screenDistance < 0)
                            screenDistance = 0;
                        // Example: 100 old dates, view -20 to 110, and 20 older items arrive.
                        // screenDistance is 10, tMax 120, tMin 20, value 130 and lessSize 1, so
                        // the view becomes 0 to 130: the same width, ending 10 past the data.
                        float value = tMax + screenDistance;

                        float lessSize = 0;
                        if (tMin != 0)
                        {
                            // A lessSize below 1 means fewer items arrived than the view had
                            // reached below zero. With 15 items instead of 20, tMax is 115 and
                            // shortfall is 5. value becomes 125 minus 5 times 10/130, about 124.6,
                            // trimming the right end by a share of the missing items.
                            lessSize = (float)(tMax - previousCount) / tMin;
                        }
                        if (lessSize < 1)
                        {
                            int shortfall = (tMin + previousCount) - tMax;
                            value -= shortfall * dOverS;
                        }

                        ResizeViewport(0, value);
                        #endregion

                        keepViewportEnd = false;
                    }
                    else
                    {
                        #region fix too large vieport after downloading new data

                        // Without keepViewportEnd, an active view restarts at 0 with its previous
                        // width, capped at the data count times PlanningAreaSize. An inactive view
                        // is shifted by the added count, as in the historical branch.
                        int width = (int)(MaxViewPortDistance * PlanningAreaSize);
                        if (IsActive)
                        {
                            ResizeViewport(0, oldViewportSize > width ? width : oldViewportSize);
                        }
                        else
                        {
                            float diff = (newCount - previousCount);
                            ResizeViewport(ViewportMin + diff, ViewportMax + diff);
                        }
                        #endregion
                    }

                    // Clears the pending flag once the count did not drop, which lets
                    // IncreaseViewport work again.
                    if (newCount >= previousCount)
                        historicalUpdateInProgress = false;
                }
            }

            // A non-historical update that appended more than one item is published as historical,
            // so the panels treat it like a bulk load.
            if (!isHistoricalUpdate && newDatasAfter > 1)
                isHistoricalUpdate = true;

            PublishUpdate(UpdateReason.ViewportItemsChanged, isHistoricalUpdate);
        }
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The data store fills the source on a worker thread; the axis and its panels are read
            // and drawn on the axis's own thread, which the worker waits for.
            if (!CheckAccess())
            {
                // Invoke blocks until the re-entered call finishes on the dispatcher thread, and
                // the return keeps the worker-thread call away from values.
                Dispatcher.Invoke(new Action(() => OnCollectionChanged(sender, e)));
                return;
            }
            // An emptied source does not reach ResetValues, so the old dates stay drawn.
            if (ChartingSource != null && ChartingSource.Count > 0) ResetValues(ChartingSource);
        }

        /// <summary>
        /// Get or set dependency property ControlPanelMargin.
        /// </summary>
        [Category("Markers Settings")]
        public Thickness ControlPanelMargin
        {
            get { return (Thickness)this.GetValue(ControlPanelMarginProperty); }
            set { this.SetValue(ControlPanelMarginProperty, value); }
        }

        /// <summary>
        /// The default is an empty Thickness. The constructor then sets a different margin, so the
        /// callback places the control panel at construction.
        /// </summary>
        public static readonly DependencyProperty ControlPanelMarginProperty =
            DependencyProperty.Register("ControlPanelMargin", typeof(Thickness), typeof(MainAxis), new UIPropertyMetadata(new Thickness(), OnControlPanelMarginPropertyChanged));

        private static void OnControlPanelMarginPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as MainAxis).OnControlPanelMarginChanged((Thickness)e.NewValue);
        }
        /// <summary>
        /// Invoked when the ControlPanelMargin property changes.
        /// </summary>
        /// <param name="value">The new ControlPanelMargin value.</param>
        private void OnControlPanelMarginChanged(Thickness value)
        {
            // Only Right and Top are used: the control panel is pinned to the top-right corner of
            // the canvas, with ZIndex 1.
            Panel.SetZIndex(AxisControlPanel, 1);
            Canvas.SetRight(AxisControlPanel, value.Right);
            Canvas.SetTop(AxisControlPanel, value.Top);
        }
        #endregion

        #region Protected Properties
        /// <summary>
        /// Major label regions for the current draw, rebuilt by each CreateLabelSpace call. The
        /// minor-label methods read it and compare against its last entry to know when they are
        /// handling the rightmost region.
        /// </summary>
        private List<AxisLabelRegion> majorTickLabelRectList = new List<AxisLabelRegion>();
        public IEnumerable<GridLine> GridlinePositions { get { return gridlinePositions; } } 
        /// <summary>
        /// Cleared at the start of DrawAxisBase and filled during the same draw with major label
        /// boundaries and minor tick x positions, in pixels of the scaled drawing surface.
        /// </summary>
        protected List<GridLine> gridlinePositions = new List<GridLine>();

        // Date list
        protected List<DateTime> values = new List<DateTime>();

        protected internal MainAxisControlPanel AxisControlPanel { get; private set; }

        /// <summary>
        /// Viewport values are indices into values, so the number of dates is the length of the
        /// data in index units. ViewportMax may go past it into the planning area, and ViewportMin
        /// may go below zero.
        /// </summary>
        public int MaxViewPortDistance { get { return values.Count; } }
        /// <summary>
        /// Minimum number of indices kept between ViewportMin and the data end; the constructor
        /// sets it to 2.
        /// </summary>
        public int ViewportThreshold { get; set; }
        public float ViewportMin
        {
            get
            {
                return viewportMin;
            }
            protected set
            {
                // Assigning an equal value raises no ViewportChanged.
                if (viewportMin != value)
                {
                    viewportMin = value;
                    if (ViewportChanged != null)
                    {
                        ViewportChanged(this, new Markers.View.Charting.Core.Axes.ViewportChangedEventArgs(ViewportMin, ViewportMax));
                    }
                }
            }
        }

        public float ViewportMax
        {
            get
            {
                return viewportMax;
            }
            protected set
            {
                if (viewportMax != value)
                {
                    viewportMax = value;
                    if (ViewportChanged != null)
                    {
                        ViewportChanged(this, new Markers.View.Charting.Core.Axes.ViewportChangedEventArgs(ViewportMin, ViewportMax));
                    }
                }
            }
        }
        /// <summary>
        /// Width in indices; a viewport from -20 to 110 has size 130.
        /// </summary>
        public float ViewportSize { get { return ViewportMax - ViewportMin; } }

        public void MoveViewport(float difference)
        {
            // Slides both ends by difference, in indices, unless the new minimum would come within
            // ViewportThreshold of the data end. With 100 dates and threshold 2, the move is
            // allowed while ViewportMin + difference stays below 98. The panels get Follow even
            // when nothing moved.
            int maxViewport = MaxViewPortDistance - ViewportThreshold;
            if (ViewportMin + difference < maxViewport)
            {
                ViewportMin += difference;
                ViewportMax += difference;
                DrawAll();
            }

            PublishUpdate(UpdateReason.Follow);
        }

        /// <summary>
        /// Resizes and then runs MeasureViewport, so a minimum below -1 immediately asks for older
        /// data; keepViewportEnd is left untouched.
        /// </summary>
        internal void ForceResizeViewport(float min, float max)
        {
            ResizeViewport(min, max);
            MeasureViewport();
        }
        /// <summary>
        /// Resize the ViewPort but the values sometime are not certain
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public void ResizeViewport(float min, float max)
        {
            ResizeViewport(min, max, false);
        }

        public void ResizeViewport(float min, float max, bool isSilent)
        {
            // The window is accepted only if the new minimum plus half an index stays below the
            // data count minus ViewportThreshold, or if fewer than 3 dates exist, and only if min
            // is below max. With 100 dates and threshold 2, min 97.4 passes (97.9 < 98) but 97.5
            // does not. A rejected window still redraws and publishes unless isSilent is set.
            int maxViewport = MaxViewPortDistance - ViewportThreshold;
            if (min + .5 < maxViewport || MaxViewPortDistance < 3)
            {
                if (min < max)
                {
                    ViewportMin = min;
                    ViewportMax = max;
                }
            }
            if (!isSilent)
            {
                DrawAll();

                // Follow lets panels just scroll, while ViewportItemsChanged, used while the
                // source is invalidated, makes them reload their items.
                if (!IsSourceInvalidated)
                    PublishUpdate(UpdateReason.Follow);
                else
                    PublishUpdate(UpdateReason.ViewportItemsChanged);
            }
        }

        public void ResizeViewportWhenIntervalChanged(DateTime startDate, float amount)
        {
            // The requested window is only stored here. Once the request for data from startDate
            // reaches the source, ResetValues turns the date into an index and applies the window.
            intervalChangeStartDate = startDate;
            intervalChangeAmount = amount;

            OnAvailableViewportExceeded(ViewportExceededEventArgs.RequestType.StartDate, startDate);

            DrawAll();

            if (!IsSourceInvalidated)
                PublishUpdate(UpdateReason.Follow);
            else
                PublishUpdate(UpdateReason.ViewportItemsChanged);
        }

        internal void ResetViewportMin(DateTime min, bool forceDownload = false)
        {
            // Moves the left edge to the given date. BinarySearch yields the exact index, or the
            // complement of the insertion point: for a date between indices 1 and 2 it returns -3,
            // and ~(-3) is 2. The edge moves only if more than 2 indices stay visible.
            if (values.Count == 0) return;
            int idxLeft = values.BinarySearch(min); // index of first element
            if (idxLeft != (int)ViewportMin)
            {
                // -1 is the complement of insertion point 0, meaning the date lies before the
                // first date. The view is then pinned at index 0. With forceDownload, older data
                // from that date up to the first date is requested, and keepViewportEnd is set so
                // the current right end survives the reload.
                if (idxLeft != -1)
                {
                    if (idxLeft >= 0)
                    {
                        if (ViewportMax - idxLeft > 2f)
                            ViewportMin = idxLeft;
                        else
                            return;
                    }
                    else
                    {
                        if (ViewportMax - ~idxLeft > 2f)
                            ViewportMin = ~idxLeft;
                        else
                            return;
                    }

                    DrawAll();
                    PublishUpdate(UpdateReason.ViewportChangedToDate);
                }
                else
                {
                    if (forceDownload)
                    {
                        OnAvailableViewportExceeded(ViewportExceededEventArgs.RequestType.DateRange, min, values[0].Date);
                        keepViewportEnd = true;
                    }
                    ViewportMin = 0;
                    DrawAll();
                    PublishUpdate(UpdateReason.ViewportChangedToDate);
                }
            }
        }

        internal void ResetViewportMax(DateTime max)
        {
            // Mirror of ResetViewportMin for the right edge: an exact or insertion index becomes
            // ViewportMax if more than 2 indices remain visible. A date before every date sets it
            // to the data count.
            int idxRight = values.BinarySearch(max);
            // ViewportMax - 1 is the last index in view, so an unchanged end date redraws nothing.
            if (idxRight != (int)ViewportMax - 1)
            {
                if (idxRight != -1)
                {
                    if (idxRight >= 0)
                    {
                        if (idxRight - ViewportMin > 2f)
                            ViewportMax = idxRight;
                        else
                            return;
                    }
                    else
                    {
                        if (~idxRight - ViewportMin > 2f)
                            ViewportMax = ~idxRight;
                        else
                            return;
                    }
                }
                else
                {
                    ViewportMax = MaxViewPortDistance;
                }

                DrawAll();
                PublishUpdate(UpdateReason.ViewportChangedToDate);
            }
        }

        internal void MeasureViewport(bool isAxisResizeEvent = false)
        {
            // A view more than one index left of the data raises a request for the missing amount.
            // With ViewportMin -30.6, the request asks for 30 items and gives the current count as
            // the total.
            if (ViewportMin < -1f)
            {
                // Only resizes made by the user set the flag that keeps the right end in place
                // after the data arrives.
                if (isAxisResizeEvent) keepViewportEnd = true;
                OnAvailableViewportExceeded(ViewportExceededEventArgs.RequestType.Amount);
            }
        }
        #endregion

        #region Registered Managed Properties
        /// <summary>
        /// Chooses, in ResetValues, between recomputing the window and shifting it by the number of
        /// added items.
        /// </summary>
        public bool IsActive { get; set; }
        public bool IsVisibleChart
        {
            get { return isVisibleChart; }
            set
            {
                if (isVisibleChart != value)
                {
                    isVisibleChart = value;
                    this.PublishUpdate(); // Restore coherence
                }
            }
        }

        #endregion

        #region Private/Protected members
        /// <summary>
        /// Starts as Daily. The CurrentInterval setter changes it and invalidates the source.
        /// </summary>
        protected Interval interval = Interval.Daily;

        protected bool IsInfoRectVisible { get { return CurrentPointerType != PointerType.None; } }

        /// <summary>
        /// Shared pen for the axis lines, ticks and labels; its width and brush follow
        /// DrawingThickness and ForegroundColor.
        /// </summary>
        public Drawing.Pen Pen { get; private set; }
        private float viewportMin;
        private float viewportMax;
        /// <summary>
        /// Pending window set by ResizeViewportWhenIntervalChanged and consumed once by
        /// ResetValues. Both fields are set together and cleared together.
        /// </summary>
        private DateTime? intervalChangeStartDate;
        private float? intervalChangeAmount;
        #region fonts
        private Drawing.Font labelFont;
        #endregion
        #region rects
        /// <summary>
        /// Plot area whose width leaves out a strip on the right (see DrawAxisBase). topRect holds
        /// the minor ticks and labels, bottomRect the major labels.
        /// </summary>
        private Drawing.Rectangle drawingArea;
        private Drawing.Rectangle topRect;
        private Drawing.Rectangle bottomRect;
        #endregion

        private bool isVisibleChart;
        /// <summary>
        /// Last mouse position during a drag, updated on each move so every difference is measured
        /// from the previous move.
        /// </summary>
        private Drawing.PointF startPoint;
        /// <summary>
        /// Set by the first historical ResetValues pass, so the saved viewport is applied only
        /// once.
        /// </summary>
        private bool isRestored;
        /// <summary>
        /// Set together with isRestored and consumed by the next ResetValues that appends dates,
        /// which reapplies the saved layout to the longer data.
        /// </summary>
        private bool isFirstIntraDataLoadAfterRestore;
        /// <summary>
        /// Saved layout: the number of indices past the last date, and the viewport width. An
        /// OldViewportSize of 0 means there is nothing to restore.
        /// </summary>
        public int OldPlanningAreaCount { get; set; }
        public float OldViewportSize { get; set; }

        /// <summary>
        /// Declaration order matters. CreateLabelSpace compares against Year and steps to the next
        /// value to get a coarser major resolution: LongDay, LongMonth, Month, then Year.
        /// </summary>
        protected enum Resolution : short
        {
            MinorHours,
            MinorDays,
            MinorMonths,
            MinorShortMonths,
            LongDay,
            LongMonth,
            Month,
            Year
        }
        #endregion

        #region Constructor

        public MainAxis()
        {
            // Order matters here. AxisControlPanel must exist before ControlPanelMargin is
            // assigned, because the margin callback positions that panel.
            this.Adapter = new PersistencyAdapter();

            this.AxisControlPanel = new MainAxisControlPanel();

            this.IsSourceInvalidated = true;
            this.AutoPlanningAreaSize = true;
            this.IsFirstDataLoad = true;

            this.Cursor = Cursors.SizeWE;
            // The backing fields already hold 0, so no ViewportChanged is raised here.
            this.ViewportMin = this.ViewportMax = 0;
            this.ViewportThreshold = 2;
            // Reads the dependency-property defaults, black and width 1.
            this.Pen = new Drawing.Pen(new Drawing.SolidBrush(ForegroundColor.ToDrawingColor()), DrawingThickness);

            this.SetFonts();

            this.drawingArea = new Drawing.Rectangle(0, 0, 0, 0);
            this.topRect = new Drawing.Rectangle(0, 0, 0, 0);
            this.bottomRect = new Drawing.Rectangle(0, 0, 0, 0);

            this.MouseMove += new MouseEventHandler(AxisPanel_MouseMove);
            this.MouseDown += new MouseButtonEventHandler(AxisPanel_MouseDown);
            this.MouseUp += new MouseButtonEventHandler(AxisPanel_MouseUp);

            // This margin differs from the default Thickness, so the callback places the control
            // panel.
            this.ControlPanelMargin = new Thickness(0, 5, 3, 0);
            this.AxisControlPanel.XAxisResolutionChanged += new MainAxisControlPanel.AxisResolutionChangedEventHandler(XAxisResolutionChanged);
            this.AxisControlPanel.ButtonClick += new EventHandler(AxisControlPanel_ButtonClick);
            // The control panel lives on the axis canvas and is not drawn by the layer methods.
            this.Canvas.Children.Add(this.AxisControlPanel);

            // Replaces the 1.1 registration default with the configured size.
            this.PlanningAreaSize = DefaultSettings.Instance.MainAxisPlanningAreaSize;
        }

        private void SetFonts()
        {
            double fontsize;
            string fontStyle;

            // Design mode has no application resources, so a fixed font is used; at run time the
            // size and family come from the application's resources.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                fontStyle = "Verdana";
                fontsize = 11;
            }
            else
            {
                fontsize = (double)Application.Current.TryFindResource(UILabelFormats.AxesInfoFontSize);
                fontStyle = (string)Application.Current.TryFindResource(UILabelFormats.FontFamily);
            }

            // The font size is given in pixels of the drawing surface rather than in points.
            labelFont = new Drawing.Font(fontStyle, (float)fontsize, Drawing.GraphicsUnit.Pixel);
        }

        private void XAxisResolutionChanged(MainAxisControlPanel.ResolutionChange resolution, object sender, RoutedEventArgs e)
        {
            // Zoom buttons of the control panel: Increased shows more dates, Decreased fewer;
            // other values are ignored.
            switch (resolution)
            {
                case MainAxisControlPanel.ResolutionChange.Increased:
                    this.IncreaseViewport();
                    break;
                case MainAxisControlPanel.ResolutionChange.Decreased:
                    this.DecreaseViewport();
                    break;
            }
        }
        private void AxisControlPanel_ButtonClick(object sender, EventArgs e)
        {
            if (AxisControlPanelButtonClick != null)
                AxisControlPanelButtonClick(this, e);
        }
        #endregion

        #region Axis methods

        internal void DecreaseViewport()
        {
            float tempMin = this.ViewportMin;
            float tempMax = this.ViewportMax;
            // Zooms in around an anchor: the data count, or ViewportMax if that is smaller. Both
            // distances to the anchor shrink by a third. With view 0 to 110 and 100 dates, the
            // anchor is 100, so max becomes 106.67 and min 33.33. Views narrower than 3 indices
            // are left as they are.
            if (tempMax - tempMin < 3)
                return;

            int count = ChartingSource.Count;

            if (count >= tempMax)
                count = (int)tempMax;

            tempMax -= (float)(1f / 3f) * (tempMax - count);
            tempMin += (float)(1f / 3f) * (count - tempMin);

            // The new minimum must stay below the data count minus ViewportThreshold, and an
            // unchanged minimum skips the resize.
            int maxViewport = values.Count - ViewportThreshold;

            if (tempMin < maxViewport && this.ViewportMin != tempMin)
            {
                // Zooming in cancels the wait for older data, so IncreaseViewport works again.
                historicalUpdateInProgress = false;
                ResizeViewport(tempMin, tempMax);
            }
        }

        internal void IncreaseViewport(bool isWheel = false)
        {
            // Zooms out around the same anchor, with each distance growing by half; blocked while
            // older data is being fetched. With view 40 to 110 and 100 dates the result is 10 to
            // 115. From there the next step gives -35 to 122.5, and MeasureViewport then requests
            // 35 older items and keeps the right end.
            if (!historicalUpdateInProgress)
            {
                float tempMin = this.ViewportMin;
                float tempMax = this.ViewportMax;

                int viewportCount = ChartingSource.Count;

                if (viewportCount >= tempMax)
                    viewportCount = (int)tempMax;

                tempMax += (float)(1f / 2f) * (tempMax - viewportCount);
                tempMin -= (float)(1f / 2f) * (viewportCount - tempMin);

                // The mouse wheel never goes left of the data: a negative minimum is clamped to 0
                // and the right end is kept, so the wheel only widens the view up to the first
                // date.
                if (isWheel && tempMin < 0)
                {
                    tempMin = 0;
                    tempMax = this.ViewportMax;
                }

                if (this.ViewportMin != tempMin)
                {
                    ResizeViewport(tempMin, tempMax);
                    MeasureViewport(true);
                }
            }
        }

        private void AxisPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends a drag. A left release checks whether the drag went left of the data, asks for
            // older data if so, and keeps the view's right end.
            this.ReleaseMouseCapture();
            if (e.ChangedButton == MouseButton.Left)
            {
                MeasureViewport(true);
            }
        }

        private void AxisPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // The position is taken through the layer's scale transform, so it is in the same
                // pixel space as drawingArea.
                startPoint = new Drawing.PointF((float)e.GetPositionScaleTransform(this, DefaultLayer.ScaleTransform).X, (float)e.GetPositionScaleTransform(this, DefaultLayer.ScaleTransform).Y);

                if (MainAxisMouseDown != null)
                    MainAxisMouseDown(this, null);

                // Capture keeps MouseMove and MouseUp arriving while the pointer is outside the
                // axis.
                CaptureMouse();
            }
        }

        private void AxisPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Drawing.PointF endPoint = new Drawing.PointF((float)e.GetPositionScaleTransform(this, DefaultLayer.ScaleTransform).X, (float)e.GetPositionScaleTransform(this, DefaultLayer.ScaleTransform).Y);

                // Pixel positions are turned into index units for the current view width, so diff
                // is the drag distance in indices since the previous move.
                float valueStart = ChartConversions.ConvertToValueX(startPoint.X, ViewportSize, drawingArea.Width);
                float valueEnd = ChartConversions.ConvertToValueX(endPoint.X, ViewportSize, drawingArea.Width);

                float diff = valueEnd - valueStart;

                // Dragging right lowers ViewportMin while ViewportMax stays, so the drag stretches
                // or shrinks the view from the left rather than scrolling it. The minimum must
                // stay below the data count minus ViewportThreshold and leave more than
                // ViewportThreshold indices visible; otherwise the move is dropped.
                float newViewportMin = ViewportMin - diff;
                int maxViewport = values.Count - ViewportThreshold;
                if (newViewportMin < maxViewport && ViewportMax - newViewportMin > ViewportThreshold)
                    ResizeViewport(newViewportMin, ViewportMax);
                // startPoint advances even when the move was rejected, so the next difference is
                // measured from here.
                startPoint.X = endPoint.X;
                startPoint.Y = endPoint.Y;
            }
        }
        #endregion

        #region Layers drawing methods

        public override void DrawAll(UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            DrawDefaultLayer(reason);
            DrawUpperLayer();
        }

        internal override void DrawDefaultLayer(UpdateReason reason)
        {
            // The Graphics taken from the layer is disposed after drawing, and Write then pushes
            // the layer out. A null Graphics skips both.
            using (Drawing.Graphics g = DefaultLayer.Graphics)
            {
                if (g == null) return;
                DefaultLayer.Clear(g, bgColor);
                DrawAxisBase(g);
            }
            DefaultLayer.Write();
        }
        public override void DrawUpperLayer()
        {
            // The pointer layer is cleared to transparent so the default layer shows through; the
            // yellow box is drawn only when there is data and a pointer type is active.
            using (Drawing.Graphics g = PointerLayer.Graphics)
            {
                if (g == null) return;

                PointerLayer.Clear(g, Drawing.Color.Transparent);
                if (values.Count > 0 && IsInfoRectVisible)
                    DrawInfoRect(g);
            }
            PointerLayer.Write();
        }
        #endregion

        #region Drawing methods

        private void DrawAxisBase(Drawing.Graphics graphics)
        {
            // The total area is the control size scaled by the layer's transform. The right 55
            // pixels are left out of the plot width, and the height is split in half: top for
            // minor ticks, bottom for major labels.
            Drawing.Rectangle totalArea = new Drawing.Rectangle(0, 0, (int)(this.ActualWidth * DefaultLayer.ScaleTransform), (int)(this.ActualHeight * DefaultLayer.ScaleTransform));

            drawingArea.Size = new Drawing.Size(totalArea.Width - 55, totalArea.Height);
            Int32 halfHeight = drawingArea.Height / 2;

            topRect.Size = new Drawing.Size(drawingArea.Width, halfHeight);
            bottomRect.Y = drawingArea.Top + halfHeight;
            bottomRect.Size = new Drawing.Size(drawingArea.Width, halfHeight);

            DrawBorderLines(graphics);

            // In the designer only the frame is drawn.
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            // Grid lines are rebuilt from scratch on each draw.
            gridlinePositions.Clear();

            if (values.Count > 0)
                DrawAxisContent(graphics);
        }

        private void DrawInfoRect(Drawing.Graphics g)
        {
            // PointerPosition.X is an absolute index, and adding .5 before truncating rounds it:
            // 12.6 shows the date at index 13.
            int idx = (int)(PointerPosition.X + .5);

            string str = GetValueXToString(idx, false);

            Drawing.SizeF measure = g.MeasureString(str, labelFont);

            // The screen x comes from the position relative to ViewportMin. The box is centred on
            // it, fills the top half and is 4 pixels wider than the text.
            float pX = ChartConversions.ConvertToScreenX(PointerPosition.X - ViewportMin, ViewportSize, drawingArea.Width) + 1;

            int w = (int)measure.Width + 4;
            Drawing.Rectangle infoRect = new Drawing.Rectangle((int)(pX - w / 2), topRect.Top, w, topRect.Bottom - topRect.Top);
            // Yellow rect
            if (infoRect.X == int.MinValue)
                return;
            g.FillRectangle(Drawing.Brushes.Yellow, infoRect);
            g.DrawRectangle(new Drawing.Pen(Drawing.Color.Black, 1), infoRect);

            float h = measure.Height;

            // The text is indented 2 pixels and centred vertically in the box.
            g.DrawString(str, labelFont, Drawing.Brushes.Black, infoRect.Left + 2, infoRect.Top + (infoRect.Height - h) / 2);
        }

        public string GetValueXToString(int valueX, bool legend)
        {
            string res;
            // Indices outside values return UnknownValueToString. Intervals ordered at or after
            // Daily show only the date; shorter intervals show the time, or the date and time when
            // legend is set.
            if (valueX > -1 && valueX < values.Count && values.Count > 0)
            {
                if (CurrentInterval >= Interval.Daily)
                {
                    res = values[valueX].ToShortDateString();
                }
                else
                {
                    if (legend)
                        res = string.Format("{0} {1}", values[valueX].ToShortDateString(), values[valueX].ToShortTimeString());
                    else
                        res = values[valueX].ToShortTimeString();
                }
            }
            else
                res = UILabelFormats.UnknownValueToString;

            return res;
        }

        public DateTime? GetViewportStartDate()
        {
            // Returns null when the view starts left of the data. The index is rounded, so an edge
            // above Count - 0.5 also gives null.
            int idx = (int)Math.Round(ViewportMin);
            // With ViewportMin 3.6 the index is 4.
            if (values == null || values.Count == 0 || idx < 0 || idx >= values.Count) return null;
            return values[idx];
        }

        #region Drawing the axes

        protected void DrawAxisContent(Drawing.Graphics g)
        {
            // Major labels are laid out first, because the minor ticks are split inside the major
            // regions that CreateLabelSpace stores; the resolution it returns may be coarser than
            // the one requested.
            Resolution res = CreateLabelSpace(g, SetDestResolution());
            DrawMinorTick(g, res);
        }

        private Resolution SetDestResolution()
        {
            Resolution res;
            // Starting major resolution per interval: intraday intervals label days, Daily and
            // Weekly label months, Monthly labels years, and any other interval falls back to
            // days.
            switch (this.CurrentInterval)
            {
                case Interval.Intra1:
                case Interval.Intra5:
                case Interval.Intra10:
                case Interval.Intra15:
                case Interval.Intra30:
                case Interval.Intra60:
                case Interval.Intra2H:
                case Interval.Intra4H:
                case Interval.Intra6H:
                case Interval.Intra8H:
                    res = Resolution.LongDay;
                    break;
                /*-------------------------------------------------------------------------*/
                case Interval.Daily:
                case Interval.Weekly:
                    res = Resolution.LongMonth;
                    break;
                /*-------------------------------------------------------------------------*/
                case Interval.Monthly:
                    res = Resolution.Year;
                    break;
                default:
                    res = Resolution.LongDay;
                    break;
            }
            return res;
        }

        private void DrawMajorTick(Drawing.Graphics g, List<AxisLabel> labels)
        {
            // Draws each major label, with a full-height line marking its right end except for the
            // last label. All ends, the last one included, are recorded as major grid lines.
            List<float> positions = new List<float>();
            AxisLabel lastLabel = labels.LastOrDefault();
            foreach (var label in labels)
            {
                Drawing.PointF startPointTickLine = new Drawing.PointF(label.LabelRect.PixelEndPos, drawingArea.Top);
                positions.Add(label.LabelRect.PixelEndPos);
                label.Draw();
                if (label != lastLabel)
                    g.DrawLine(this.Pen, startPointTickLine, new Drawing.PointF(label.LabelRect.PixelEndPos, drawingArea.Bottom));
            }

            UpdateGridLinePositions(positions, true);
        }

        private Resolution CreateLabelSpace(Drawing.Graphics g, Resolution res)
        {
            GetFormatResolution(res);

            majorTickLabelRectList.Clear();
            // Covers the whole indices inside the view, from the first after ViewportMin up to
            // ViewportMax or the data end. With view 3.4 to 80 and 60 dates, indices 4 to 59 are
            // scanned; a negative minimum starts at 0.
            int fistIdx = Math.Max(0, (int)ViewportMin + 1);
            int lastIdx = Math.Min(values.Count, (int)ViewportMax);
     
            // With no date inside the view there are no labels, and the resolution is returned
            // unchanged.
            if (values.Count <= fistIdx) return res;
            int temp = GetValueForResolution(values[fistIdx], res);
            int lastLabelEndPos = fistIdx;

            for (int i = fistIdx; i < lastIdx; i++)
            {
                int temp2 = GetValueForResolution(values[i], res);
                // Consecutive indices with the same key at this resolution form one region,
                // labelled with its first date; a key change closes the region at the previous
                // index. The last region runs to ViewportMax - 1, so it covers the planning area.
                // A key change at index 22 while scanning 10 to 40 gives regions 10 to 21 and 22
                // to ViewportMax - 1.
                if (temp != temp2)
                {
                    temp = temp2;
                    majorTickLabelRectList.Add(new AxisLabelRegion(values[lastLabelEndPos], lastLabelEndPos, i - 1, ViewportSize, drawingArea.Width, ViewportMin));
                    lastLabelEndPos = i;
                }
                if (i + 1 == lastIdx)
                    majorTickLabelRectList.Add(new AxisLabelRegion(values[lastLabelEndPos], lastLabelEndPos, ViewportMax - 1, ViewportSize, drawingArea.Width, ViewportMin));
            }
            List<AxisLabel> majorLabels;
            // Below Year, labels that do not fit their regions force a coarser resolution: the
            // recursive call receives the next Resolution value and rebuilds the regions for it.
            // Year labels are drawn even when too wide, which ends the recursion.
            if (res < Resolution.Year)
            {
                majorLabels = TryCreateLabels(g, res);
                if (majorLabels == null)
                {
                    majorLabels = TryCreateLabels(g, res++);
                    if (majorLabels == null) return this.CreateLabelSpace(g, res++);
                }
            }
            else
            {
                // difficult to have a too width year label
                majorLabels = TryCreateLabels(g, res, true);
            }
            DrawMajorTick(g, majorLabels);
            return res;
        }

        private List<AxisLabel> TryCreateLabels(Drawing.Graphics g, Resolution res, bool ignoreSpace = false)
        {
            string unit = GetFormatResolution(res);
            List<AxisLabel> labelList = new List<AxisLabel>();

            // Builds one label per major region and returns null at the first label wider than its
            // region, unless ignoreSpace is set.
            bool spaceError = false;
            foreach (AxisLabelRegion currentLabel in majorTickLabelRectList)
            {
                // Major labels are placed in the bottom half of the axis.
                AxisLabel label = new AxisLabel(g, currentLabel, unit, this.Pen, bottomRect.Height, bottomRect.Top);
                labelList.Add(label);
                if (!ignoreSpace && label.Width > currentLabel.PixelWidth)
                {
                    spaceError = true;
                    break;
                }
            }

            if (!spaceError)
                return labelList;
            return null;
        }

        private void DrawMinorTick(Drawing.Graphics g, Resolution res)
        {
            // Minor resolution for each major one: hours inside days, days inside months, months
            // inside years. Any other value draws no minor ticks.
            switch (res)
            {
                case Resolution.LongDay:
                    CreateMinorLabelSpace(g, Resolution.MinorHours, res);
                    break;
                case Resolution.LongMonth:
                case Resolution.Month:
                    CreateMinorLabelSpace(g, Resolution.MinorDays, res);
                    break;
                case Resolution.Year:

                    CreateMinorLabelSpace(g, Resolution.MinorMonths, res);
                    break;
                default:
                    break;
            }
        }

        private void CreateMinorLabelSpace(Drawing.Graphics g, Resolution minorResolution, Resolution majorResolution)
        {
            // For every major region, the dates are split by the minor key into minor regions, a
            // label set that fits them is built, and all sets are drawn together at the end.
            // lastLabelRectEndPos and step are written by the label builders for the last major
            // region and tell DrawTickLines where plain ticks continue.
            List<AxisLabelRegion> minorTickLabelRectList = new List<AxisLabelRegion>();
            List<List<AxisLabel>> minorLabelsTotalSpace = new List<List<AxisLabel>>();
            int lastLabelRectEndPos = 0;
            int step = 1;

            string format = string.Empty;
            string tickFormat = string.Empty;
            foreach (AxisLabelRegion majorLabelRect in majorTickLabelRectList)
            {
                minorTickLabelRectList.Clear();
                int temp = GetValueForResolution(values[majorLabelRect.StartPos], minorResolution);
                int lastEndPos = majorLabelRect.StartPos;
                for (int i = majorLabelRect.StartPos; i < majorLabelRect.EndPos + 1; i++)
                {
                    #region create minorLabelRectList for each major labelrect
                    // The last major region runs into the planning area beyond the data, so
                    // scanning stops at the data end and closes the open region, except for hour
                    // ticks.
                    if (i >= values.Count)
                    {
                        if (minorResolution != Resolution.MinorHours)
                            minorTickLabelRectList.Add(new AxisLabelRegion(values[lastEndPos], lastEndPos, i - 1, ViewportSize, drawingArea.Width, ViewportMin));
                        break;
                    }
                    int temp2 = GetValueForResolution(values[i], minorResolution);
                    if (temp != temp2)
                    {
                        temp = temp2;
                        minorTickLabelRectList.Add(new AxisLabelRegion(values[lastEndPos], lastEndPos, i - 1, ViewportSize, drawingArea.Width, ViewportMin));
                        lastEndPos = i;
                    }
                    // Reaching the end of the major region closes the final minor region there.
                    if (i >= majorLabelRect.EndPos)
                    {
                        minorTickLabelRectList.Add(new AxisLabelRegion(values[lastEndPos], lastEndPos, majorLabelRect.EndPos, ViewportSize, drawingArea.Width, ViewportMin));
                    }
                    #endregion
                }

                List<AxisLabel> currentLabelGroup = new List<AxisLabel>();
                switch (minorResolution)
                {
                    case Resolution.MinorHours:
                        currentLabelGroup = CreateMinorHoursLabels(out format, majorLabelRect, minorTickLabelRectList, g, ref lastLabelRectEndPos, ref step);
                        // One or no hour label in a day region means the days are too narrow for
                        // hour ticks. DrawBorderLines clears the surface, the axis is redrawn with
                        // months as major labels and days as minor ticks, and this pass ends.
                        if (currentLabelGroup.Count <= 1)
                        {
                            DrawBorderLines(g);
                            Resolution lowerResolution = this.CreateLabelSpace(g, Resolution.LongMonth);
                            this.DrawMinorTick(g, lowerResolution);
                            return;
                        }
                        break;
                    case Resolution.MinorDays:
                        currentLabelGroup = CreateMinorDaysLabels(out format, majorLabelRect, minorTickLabelRectList, g, ref lastLabelRectEndPos, ref step);
                        break;
                    case Resolution.MinorMonths:
                    case Resolution.MinorShortMonths:
                        currentLabelGroup = CreateMinorMonthsLabels(out format, majorLabelRect, minorTickLabelRectList, g, ref lastLabelRectEndPos, ref step);
                        break;
                    default:
                        format = GetFormatResolution(minorResolution);
                        break;
                }
                // The last non-empty format wins and is applied to every minor label in
                // DrawTickLines.
                if (format != string.Empty)
                    tickFormat = format;
                minorLabelsTotalSpace.Add(currentLabelGroup);
            }
            DrawTickLines(tickFormat, minorLabelsTotalSpace, g, ref step, ref lastLabelRectEndPos);
        }

        private List<AxisLabel> CreateMinorMonthsLabels(out string format, AxisLabelRegion majorLabelRect, List<AxisLabelRegion> minorTickLabelRectList, Drawing.Graphics g, ref int lastEndPos, ref int lastWidth)
        {
            // First tries one long month name per minor region. If any name does not fit, it
            // switches to short names and merges step neighbouring months into one label, raising
            // step until every merged label fits or step exceeds the region count.
            List<AxisLabel> labels = new List<AxisLabel>();
            format = UILabelFormats.LongMonth;

            bool spaceError = false;
            foreach (AxisLabelRegion minorLabelRect in minorTickLabelRectList)
            {
                AxisLabel label = new AxisLabel(g, minorLabelRect, format, Pen, topRect.Height, topRect.Top);
                labels.Add(label);
                if (label.Width > minorLabelRect.PixelWidth)
                {
                    labels.Clear();
                    spaceError = true;
                    break;
                }
                else
                {
                    // For the rightmost major region the end of each fitting label is remembered.
                    // After the loop it holds the last label's end plus one, and its width in
                    // indices minus one, for DrawTickLines.
                    if (majorTickLabelRectList[majorTickLabelRectList.Count - 1] == majorLabelRect)
                    {
                        lastWidth = (int)(minorLabelRect.EndPos - minorLabelRect.StartPos - 1);
                        lastEndPos = (int)minorLabelRect.EndPos + 1;
                    }
                }
            }
            if (spaceError)
            {
                format = UILabelFormats.ShortMonth;

                int step = 1;
                bool spaceError2 = false;
                int count = minorTickLabelRectList.Count;
                while (step <= count && !spaceError2)
                {
                    spaceError2 = true;

                    for (int j = step - 1; j < count; j += step)
                    {
                        AxisLabelRegion tickRange = null;

                        // Label j covers the step regions ending at j, merged through
                        // AxisLabelRegion's addition starting from null. With 7 regions and step
                        // 3, the labels cover regions 0 to 2 and 3 to 5.
                        for (int k = j - step + 1; k < (j + 1); k++)
                        {
                            tickRange += minorTickLabelRectList[k];
                        }

                        AxisLabel minorMonth = new AxisLabel(g, tickRange, format, Pen, topRect.Height, topRect.Top);
                        labels.Add(minorMonth);
                        if (majorTickLabelRectList[majorTickLabelRectList.Count - 1] == majorLabelRect && j + step >= count)
                        {
                            lastWidth = (int)(tickRange.EndPos - tickRange.StartPos - 1);
                            lastEndPos = (int)tickRange.EndPos + 1;
                        }
                        if (minorMonth.Width > tickRange.PixelWidth)
                        {
                            labels.Clear();
                            step++;
                            spaceError2 = false;
                            break;
                        }
                    }
                }
            }

            return labels;
        }

        private List<AxisLabel> CreateMinorDaysLabels(out string format, AxisLabelRegion majorLabelRect, List<AxisLabelRegion> minorTickLabelRectList, Drawing.Graphics g, ref int lastLabelRectEndPos, ref int lastWidth)
        {
            List<AxisLabel> labels = new List<AxisLabel>();
            format = UILabelFormats.Day;

            // Day labels merge step consecutive day regions per label, and step grows by one until
            // all merged labels fit or step exceeds the region count.
            int step = 1;
            bool spaceError = false;
            int count = minorTickLabelRectList.Count;
            while (step <= count && !spaceError)
            {
                spaceError = true;
                for (int j = step - 1; j < count; j += step)
                {
                    AxisLabelRegion tickRange = null;

                    for (int k = j - step + 1; k < (j + 1); k++)
                    {
                        tickRange += minorTickLabelRectList[k];
                    }

                    AxisLabel minorDay = new AxisLabel(g, tickRange, format, Pen, topRect.Height, topRect.Top);
                    labels.Add(minorDay);
                    // For the last group of the rightmost major region, records its end index plus
                    // one and its width in indices for DrawTickLines.
                    if (majorTickLabelRectList[majorTickLabelRectList.Count - 1] == majorLabelRect && j + step >= count && tickRange != null)
                    {
                        lastLabelRectEndPos = (int)tickRange.EndPos + 1;
                        lastWidth = (int)(tickRange.EndPos - tickRange.StartPos);
                    }
                    if (tickRange != null && minorDay.Width > tickRange.PixelWidth)
                    {
                        labels.Clear();
                        step++;
                        spaceError = false;
                        break;
                    }
                    else if (majorTickLabelRectList[majorTickLabelRectList.Count - 1] != majorLabelRect && j + step >= count)
                    {
                        tickRange = null;
                        for (int k = j + 1; k < count; k++)
                        {
                            tickRange += minorTickLabelRectList[k];
                        }
                        if (tickRange != null)
                            labels.Add(new AxisLabel(g, tickRange, format, Pen, topRect.Height, topRect.Top));
                    }
                }
            }
            return labels;
        }

        private List<AxisLabel> CreateMinorHoursLabels(out string format, AxisLabelRegion majorLabelRect, List<AxisLabelRegion> minorTickLabelRectList, Drawing.Graphics g, ref int lastLabelRectEndPos, ref int lastWidth)
        {
            // Same grouping as the day labels, but step doubles on each failure (1, 2, 4 and so
            // on), so hour labels skip in powers of two.
            int step = 1;
            bool spaceError = false;
            int count = minorTickLabelRectList.Count;
            format = UILabelFormats.HourMinute;

            List<AxisLabel> hours = new List<AxisLabel>();

            while (step <= count && !spaceError)
            {
                spaceError = true;

                for (int j = step - 1; j < count; j += step)
                {
                    AxisLabelRegion tickRange = null;

                    for (int k = j - step + 1; k < (j + 1); k++)
                    {
                        tickRange += minorTickLabelRectList[k];
                    }

                    AxisLabel hour = new AxisLabel(g, tickRange, format, Pen, topRect.Height, topRect.Top);
                    hours.Add(hour);
                    if (majorTickLabelRectList[majorTickLabelRectList.Count - 1] == majorLabelRect && j + step >= count && tickRange != null)
                    {
                        lastLabelRectEndPos = (int)tickRange.EndPos + 1;
                        lastWidth = (int)(tickRange.EndPos - tickRange.StartPos);
                    }
                    if (hour.Width > tickRange.PixelWidth)
                    {
                        hours.Clear();
                        step *= 2;
                        spaceError = false;
                        break;
                    }
                    else if (majorTickLabelRectList[majorTickLabelRectList.Count - 1] != majorLabelRect && j + step >= count)
                    {
                        tickRange = null;
                        for (int k = j + 1; k < count; k++)
                        {
                            tickRange += minorTickLabelRectList[k];
                        }
                        if (tickRange != null)
                            hours.Add(new AxisLabel(g, tickRange, format, Pen, topRect.Height, topRect.Top));
                    }
                }
            }
            return hours;
        }

        private void DrawTickLines(string format, List<List<AxisLabel>> labelGroups, Drawing.Graphics g, ref int step, ref int lastLabelRectEndPos)
        {
            // Nothing is drawn without label groups.
            if (labelGroups.Count == 0)
                return;

            List<float> positions = new List<float>();
            float pX1;
            List<AxisLabel> temp;
            // Unless the only group is empty, each label gets a tick at its right end, the common
            // format and its text; the very first label also gets a tick at its start when it
            // begins at index 0 or 1. Otherwise step becomes the number of indices spanning 20
            // pixels.
            if (labelGroups.Count != 1 || (labelGroups[labelGroups.Count - 1]).Count != 0)
            {
                temp = labelGroups.First();
                AxisLabel firstLabel = temp.FirstOrDefault();

                foreach (var labelGroup in labelGroups)
                {
                    foreach (var label in labelGroup)
                    {
                        if (label == firstLabel && label.LabelRect.StartPos <= 1)
                        {
                            Drawing.PointF startPointTickLine = new Drawing.PointF(label.LabelRect.PixelPos, topRect.Top);
                            Drawing.PointF endPointTickLine = new Drawing.PointF(label.LabelRect.PixelPos, topRect.Bottom);
                            g.DrawLine(this.Pen, startPointTickLine, endPointTickLine);
                            positions.Add(label.LabelRect.PixelPos);
                        }
                        Drawing.PointF startPointTickLine2 = new Drawing.PointF(label.LabelRect.PixelEndPos, topRect.Top);
                        Drawing.PointF endPointTickLine2 = new Drawing.PointF(label.LabelRect.PixelEndPos, topRect.Bottom);
                        g.DrawLine(this.Pen, startPointTickLine2, endPointTickLine2);

                        label.Format = format;
                        label.Draw();
                        positions.Add(label.LabelRect.PixelEndPos);
                    }
                }
            }
            else
            {
                step = (int)ChartConversions.ConvertToValueX(20f, ViewportSize, drawingArea.Width);
            }

            float pX2 = ConvertToScreen(step);
            pX1 = ConvertToScreen(0);
            // Ticks closer than 15 pixels are spaced out to about 20 pixels, and step never drops
            // below 1.
            if (pX2 - pX1 < 15)
            {
                step = (int)ChartConversions.ConvertToValueX(20f, ViewportSize, drawingArea.Width);
            }

            if (step < 1) step = 1;

            // Plain ticks continue every step indices from the last labelled position up to the
            // view's right end, covering the planning area where there are no dates. All of these
            // positions become minor grid lines.
            for (int i = lastLabelRectEndPos + step; i < ViewportMax; i += step)
            {
                float position = ConvertToScreen(i);
                Drawing.PointF startPointTickLine = new Drawing.PointF(position, topRect.Top);
                g.DrawLine(this.Pen, startPointTickLine, new Drawing.PointF(position, topRect.Bottom));
                positions.Add(position);
            }

            UpdateGridLinePositions(positions, false);
        }

        #endregion

        #region Helper methods

        private string GetFormatResolution(Resolution res)
        {
            // Maps each resolution to a label format from UILabelFormats; any other value falls
            // back to the year format.
            switch (res)
            {
                case Resolution.LongDay:
                    return UILabelFormats.LongDay;
                case Resolution.LongMonth:
                    return UILabelFormats.YearLongMonth;
                case Resolution.Month:
                    return UILabelFormats.YearShortMonth;
                case Resolution.Year:
                    return UILabelFormats.Year;
                case Resolution.MinorHours:
                    return UILabelFormats.HourMinute;
                case Resolution.MinorDays:
                    return UILabelFormats.HourMinute;
                case Resolution.MinorMonths:
                    return UILabelFormats.LongMonth;
                case Resolution.MinorShortMonths:
                    return UILabelFormats.ShortMonth;
                default:
                    return UILabelFormats.Year;
            }
        }

        private int GetValueForResolution(DateTime data, Resolution res)
        {
            // Key whose change between neighbouring dates marks a region boundary, so it only
            // needs to differ across a boundary, not be unique over the whole range.
            switch (res)
            {
                case Resolution.MinorHours:
                    // The minute keys come from the extension methods. Intra1 uses the minute of
                    // day, Intra10 uses SixthHourOfDay, and every other interval uses quarter
                    // hours.
                    if (interval == Interval.Intra1) return data.MinuteOfDay();
                    else if (interval == Interval.Intra10) return data.SixthHourOfDay();
                    else return data.QuarterHourOfDay();
                case Resolution.LongDay:
                    return data.Day;
                case Resolution.MinorDays:
                    return data.Day;
                case Resolution.MinorMonths:
                case Resolution.MinorShortMonths:
                case Resolution.LongMonth:
                case Resolution.Month:
                    return data.Month;
                case Resolution.Year:
                    return data.Year;
                default:
                    return data.QuarterHourOfDay();
            }
        }

        private void DrawBorderLines(Drawing.Graphics g)
        {
            // Clears the whole surface, then draws the vertical line just right of the plot width
            // and the horizontal line that splits the top and bottom halves.
            g.Clear(bgColor);

            int xPos = drawingArea.Width + 1;
            g.DrawLine(this.Pen, xPos, 0, xPos, drawingArea.Height);
            g.DrawLine(this.Pen, new Drawing.Point(drawingArea.Left, drawingArea.Bottom - drawingArea.Height / 2), new Drawing.Point(drawingArea.Right, drawingArea.Bottom - drawingArea.Height / 2));
        }

        protected void UpdateGridLinePositions(List<float> positions, bool isMajor)
        {
            foreach (float position in positions)
            {
                this.gridlinePositions.Add(new GridLine(position, isMajor));
            }
        }
        #endregion

        #endregion

        private void OnAvailableViewportExceeded(ViewportExceededEventArgs.RequestType type = ViewportExceededEventArgs.RequestType.Amount, DateTime? start = null, DateTime? end = null)
        {
            // Only Amount requests carry a size: the whole indices left of the data, and the
            // current count. Date requests send -1 for both. historicalUpdateInProgress is set
            // only when a handler exists and the amount is positive, so a request that nobody
            // handles does not block zooming out.
            int amount = -1;
            int total = -1;
            if (type == ViewportExceededEventArgs.RequestType.Amount)
            {
                amount = Math.Abs((int)ViewportMin);
                total = MaxViewPortDistance;
            }
            if (AvailableViewportExceeded != null)
            {
                if (amount > 0) historicalUpdateInProgress = true;
                AvailableViewportExceeded(this, new ViewportExceededEventArgs(type, amount, total, start, end));
            }
        }

        public float ConvertToScreen(float value)
        {
            // Maps an absolute index to pixels relative to ViewportMin. ConvertToValue below
            // converts a pixel distance to an index distance without that offset, so callers add
            // ViewportMin themselves, as RequestBroadcast does.
            return ChartConversions.ConvertToScreenX((value - ViewportMin), ViewportSize, drawingArea.Width);
        }
        public float ConvertToValue(float value)
        {
            return ChartConversions.ConvertToValueX(value, ViewportSize, drawingArea.Width);
        }

        internal int GetIndexOfValue(DateTime key)
        {
            // Returns the exact index, or the complement of the insertion point when the date is
            // absent.
            return values.BinarySearch(key);
        }
        internal DateTime GetFirstValue()
        {
            // Without data it returns DateTime.MaxValue, so every date compares earlier.
            if (MaxViewPortDistance == 0)
                return DateTime.MaxValue;

            return values[0];
        }

        internal float Adjust(DateTime value)
        {
            // Maps a date to a pixel x. An exact match uses its index. A date between two points
            // snaps to the earlier one: between indices 4 and 5 the search gives ~5, drawn at 4. A
            // date after the last is projected past the data by the number of intervals
            // SuggestFutureValue estimates. Without data it returns the x of index 0.
            if (MaxViewPortDistance > 0)
            {
                int index = this.GetIndexOfValue(value);

                if (index < 0 && ~index != 0)
                {
                    if (~index == MaxViewPortDistance)
                    {
                        #region The value is possibly at the end
                        DateTime last = values.Last();
                        TimeSpan difference = value - last;
                        return ConvertToScreen(MaxViewPortDistance - 1 + SuggestFutureValue(difference));
                        #endregion
                    }
                    else
                    {
                        return ConvertToScreen(~index - 1);
                    }
                }

                return ConvertToScreen(index);
            }
            return ConvertToScreen(0);
        }

        internal DateTime Adjust(int value)
        {
            // Maps an index to a date: inside the data it is the stored date, past the end the
            // last date plus the index distance in intervals, and for negative indices the first
            // date. With 100 daily dates, index 105 gives the last date plus 6 days.
            int upper = MaxViewPortDistance - 1;
            int lower = 0;

            if (value >= lower && value < upper + 1)
            {
                return values[value];
            }
            else if (value >= upper + 1)
            {
                int diff = value - (upper);

                DateTime last = values.Last();

                return SuggestFutureDateTime(last, diff);
            }

            return values.First();
        }

        private int SuggestFutureValue(TimeSpan difference)
        {
            // Truncates the time gap into whole intervals. A 50-minute gap at Intra15 gives 3, and
            // 5.9 hours at Intra2H gives 5 / 2 = 2 through integer division. Any other interval
            // gives 0.
            switch (CurrentInterval)
            {
                case Interval.Intra1:
                    return (int)difference.TotalMinutes;
                case Interval.Intra5:
                    return (int)(difference.TotalMinutes / 5);
                case Interval.Intra10:
                    return (int)(difference.TotalMinutes / 10);
                case Interval.Intra15:
                    return (int)(difference.TotalMinutes / 15);
                case Interval.Intra30:
                    return (int)(difference.TotalMinutes / 30);
                case Interval.Intra60:
                    return (int)difference.TotalHours;
                case Interval.Intra2H:
                    return (int)(difference.TotalHours) / 2;
                case Interval.Intra4H:
                    return (int)(difference.TotalHours) / 4;
                case Interval.Intra6H:
                    return (int)(difference.TotalHours) / 6;
                case Interval.Intra8H:
                    return (int)(difference.TotalHours) / 8;
                case Interval.Daily:
                    return (int)(difference.TotalDays);
                case Interval.Weekly:
                    return (int)(difference.TotalDays / 5);
                case Interval.Monthly:
                    return (int)(difference.TotalDays / 21);
                default: // never here
                    return 0;
            }
        }
        private DateTime SuggestFutureDateTime(DateTime last, int diff)
        {
            // Works the other way from SuggestFutureValue by adding diff intervals to the last
            // date; the intraday, Daily and Weekly steps match the divisors there, and Monthly
            // adds calendar months.
            switch (CurrentInterval)
            {
                case Interval.Intra1:
                    return last.AddMinutes(diff);
                case Interval.Intra5:
                    return last.AddMinutes(diff * 5);
                case Interval.Intra10:
                    return last.AddMinutes(diff * 10);
                case Interval.Intra15:
                    return last.AddMinutes(diff * 15);
                case Interval.Intra30:
                    return last.AddMinutes(diff * 30);
                case Interval.Intra60:
                    return last.AddHours(diff);
                case Interval.Intra2H:
                    return last.AddHours(diff * 2);
                case Interval.Intra4H:
                    return last.AddHours(diff * 4);
                case Interval.Intra6H:
                    return last.AddHours(diff * 6);
                case Interval.Intra8H:
                    return last.AddHours(diff * 8);
                case Interval.Daily:
                    return last.AddDays(diff);
                case Interval.Weekly:
                    return last.AddDays(diff * 5);
                case Interval.Monthly:
                    return last.AddMonths(diff);
                default: // never here
                    return new DateTime();
            }
        }

        /// <summary>
        /// Check if the given index is inside the current viewport
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public bool IsInViewport(float idx)
        {
            // Both ends are inclusive.
            return (ViewportMin <= idx && ViewportMax >= idx);
        }

        #region Persistency of the object
        /// <summary>
        /// The colors are stored as strings inside the adapter class.
        /// </summary>
        public override void UpdateAdapter()
        {
            // Copies only the thickness, the color and the planning size; the color is stored in
            // string form so the adapter can be serialised.
            if (Adapter == null) Adapter = new PersistencyAdapter();
            
            Adapter.DrawingThickness = this.DrawingThickness;
            Adapter.ForegroundColorString = this.ForegroundColor.ToSerializableString();
            Adapter.PlanningAreaSize = this.PlanningAreaSize;
        }

        public PersistencyAdapter CreateAdapter()
        {
            // Returns a new adapter with the same three values and leaves Adapter untouched.
            return new PersistencyAdapter()
            {
                DrawingThickness = this.DrawingThickness,
                ForegroundColorString = this.ForegroundColor.ToSerializableString(),
                PlanningAreaSize = this.PlanningAreaSize
            };
        }

        public override void RestoreFromAdapter()
        {
            // Assigning the properties runs their change callbacks, so the thickness and the color
            // redraw the default layer at once.
            if (Adapter != null)
            {
                this.DrawingThickness = Adapter.DrawingThickness;
                this.ForegroundColor = Adapter.ForegroundColorString.ToColor();
                this.PlanningAreaSize = Adapter.PlanningAreaSize;
            }
        }
        #endregion

        internal void ClearValues()
        {
            // Empties only the dates; the viewport and the drawn layers keep their state until the
            // next draw or ResetValues.
            this.values.Clear();
        }

        /// <summary>
        /// Serialised under the XML type name MainAxisAdapter, extending the base panel adapter
        /// with the axis settings.
        /// </summary>
        [XmlType(TypeName = "MainAxisAdapter")]
        public class PersistencyAdapter : BasePanel.PersistencyAdapter
        {
            [SerializationTarget]
            public int DrawingThickness { get; set; }

            [SerializationTarget]
            public string ForegroundColorString { get; set; }

            [SerializationTarget]
            public int DefaultViewportSize { get; set; }

            [SerializationTarget]
            public double PlanningAreaSize { get; set; }
        }
    }
}
