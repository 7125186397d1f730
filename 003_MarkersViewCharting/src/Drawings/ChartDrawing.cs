/*
 * Base for user-placed chart drawings, which keep their anchors in chart coordinates and convert
 * them to and from screen points through Host.Adjust. Mouse handlers drive a small state machine:
 * Setup while anchors are being placed, Resizing while a grip is dragged, Moving while the body is
 * dragged, and Default otherwise. Along the way the handlers ask the host to redraw and notify it
 * when a drawing is created or starts to change. Helpers draw or hit-test circular grips and
 * polylines for subclasses, and UpdateAdapter and RestoreFromAdapter copy colour, width and
 * anchors to and from a serialisable adapter.
 */
using Markers.Base;
using Markers.Persistency;
using Markers.View.Charting.Axes;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;
using Markers.View.Charting.Series;
using static Markers.View.Charting.Series.StockDataSeries;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using Point = System.Windows.Point;

namespace Markers.View.Charting.Drawings
{
    public abstract class ChartDrawing : ChartElement, IMultiBadgeSource, IPersistencyAdapterProvider<ChartDrawing.PersistencyAdapter>
    {
        public static readonly DependencyProperty BadgeNameProperty = DependencyProperty.Register("BadgeName", typeof(string), typeof(ChartDrawing), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Semi-transparent orange, used by the 4-pixel pen that outlines drawings in a group
        /// selection.
        /// </summary>
        protected static readonly System.Drawing.Color GroupSelectionColor = System.Drawing.Color.FromArgb(100, 255, 165, 0);
        protected System.Drawing.Pen groupSelectionPen = new System.Drawing.Pen(GroupSelectionColor, 4);

        public System.Drawing.Pen GroupSelectionPen
        {
            get { return this.groupSelectionPen; }
            protected set
            {
                // The whole host is redrawn only when a different pen object is assigned.
                if (this.groupSelectionPen != value)
                {
                    this.groupSelectionPen = value;
                    this.Host.DrawAll();
                }
            }
        }

        /// <summary>
        /// Anchors in chart coordinates; every draw, grip and hit-test helper converts them to
        /// screen points with Host.Adjust on each call.
        /// </summary>
        protected List<AnchorPoint> points = new List<AnchorPoint>();
        protected readonly Cursor ResizeCursor = ChartCursors.Resize;
        protected readonly Cursor EnteredCursor = ChartCursors.Entered;
        protected readonly Cursor GrabCursor = ChartCursors.Grab;
        /// <summary>
        /// Index of the grip being dragged or, during setup, of the anchor slot that is next to be
        /// set; null when no grip is held.
        /// </summary>
        protected int? gripHolderIndex;
        /// <summary>
        /// Horizontal screen distance that Move holds back while each step is too small to shift
        /// the anchors by more than one unit on the main axis.
        /// </summary>
        protected float pendingDeltaX;
        /// <summary>
        /// Number of anchors fixed so far while the drawing is in Setup.
        /// </summary>
        protected int definedAnchorPoints;
        protected bool resizeStart;
        /// <summary>
        /// Set on the first Move of a drag so the host gets only one change notification per drag;
        /// OnMouseUp clears it.
        /// </summary>
        protected bool moveStart;
        /// <summary>
        /// A subclass that needs more anchors must set this in its own constructor, because the
        /// base constructor resets it to 1.
        /// </summary>
        protected int requiredAnchorPoints = 1;
        private Cursor defaultCursor = Cursors.Arrow;

        /// <summary>
        /// Dependency property for BadgeName
        /// </summary>
        [Category("Markers Settings")]
        public string BadgeName
        {
            get { return (string)GetValue(BadgeNameProperty); }
            set { SetValue(BadgeNameProperty, value); }
        }

        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }
        public Guid UndoId { get; set; }
        internal PointF ClickTargetPoint { get; set; }
        internal DrawingStatus CurrentStatus { get; set; }
        
        internal bool IsUnfinished
        {
            get
            {
                return this.CurrentStatus == DrawingStatus.Setup;
            }
        }

        public bool IsCreating { get; set; }

        protected Cursor DefaultCursor
        {
            get
            {
                return this.defaultCursor;
            }
            set
            {
                // Sets both the active cursor and the remembered default, and shows the new cursor
                // on the host immediately.
                this.Cursor = this.defaultCursor = value;
                this.Host.UpdateCursor(value);
            }
        }

        /// <summary>
        /// Called with an anchor derived from the pointer: during the setup preview, while a grip
        /// is dragged, and when a released grip snaps to a price.
        /// </summary>
        public abstract void Resize(AnchorPoint ap);

        public ChartDrawing(ChartPanel host, AnchorPoint startPoint = null, System.Windows.Input.Cursor defaultCursor = null)
            : base(host)
        {
            this.Adapter = new PersistencyAdapter();
            this.CurrentStatus = DrawingStatus.Setup;
            // The default colour comes from an application resource, with blue as the fallback
            // when the resource is missing.
            var rs = Application.Current.TryFindResource(UILabelFormats.DrawingsDefaultColor);
            Color = new SolidColorBrush(rs == null ? System.Windows.Media.Colors.Blue : (System.Windows.Media.Color)rs);

            if (startPoint != null )
            {
                this.points.Add(startPoint);
            }

            this.requiredAnchorPoints = 1;
            this.SetHeaders();

            if (defaultCursor != null)
            {
                this.DefaultCursor = defaultCursor;
            }
        }

        protected int SetAnchorPoint(AnchorPoint point)
        {
            if (this.IsUnfinished)
            {
                // Overwrites the slot at definedAnchorPoints, so the list must already hold that
                // slot. If the list is longer than required, the count jumps to the last index;
                // otherwise it grows by one. Example with two required anchors and two slots:
                // successive calls set index 0 and then index 1, returning 1 and then 2. Outside
                // Setup nothing changes and the current count is returned.
                this.points[this.definedAnchorPoints] = point;
                this.definedAnchorPoints = this.points.Count > this.requiredAnchorPoints
                    ? this.points.Count - 1
                    : this.definedAnchorPoints + 1;
            }

            return this.definedAnchorPoints;
        }

        protected virtual void SetHeaders()
        {
            this.Name = this.GetHeaders();
            this.BadgeName = this.Name;
        }

        protected string GetHeaders()
        {
            var labelMask = UILabelFormats.DrawingsFriendlyNameMask;
            var typeName = this.GetType().Name;
            string friendlyName = null;

            // Resource keys are built from the mask using the bull type for BullSymbol and the
            // class name for every other drawing. NumericSymbol's text is then formatted with its
            // value, and the class name is used when no non-empty text is found.
            if (this is BullSymbol)
            {
                friendlyName = (string)Application.Current.TryFindResource(string.Format(labelMask, (this as BullSymbol).BullType));
            }
            else
            {
                friendlyName = (string)Application.Current.TryFindResource(string.Format(labelMask, typeName));
            }

            if (this is NumericSymbol && friendlyName != null)
            {
                friendlyName = string.Format(friendlyName, (this as NumericSymbol).NumericValue);
            }

            if (!string.IsNullOrEmpty(friendlyName))
            {
                return friendlyName;
            }

            return typeName;
        }

        protected virtual void Move(float deltaX, float deltaY)
        {
            // A zero delta does nothing, and so does an axis whose MaxViewPortDistance is 0, even
            // for vertical movement.
            if (deltaX != 0 || deltaY != 0)
            {
                if (!this.moveStart)
                {
                    this.Host.ChartElementChanged(this, ChartDrawingOperationType.Change);
                    this.moveStart = !this.moveStart;
                }

                var axis = this.Host.MainAxis;
                if (axis.MaxViewPortDistance != 0)
                {
                    // Horizontal shifts are applied only when this step or the held-back distance
                    // converts to more than one axis unit; otherwise the step is added to
                    // pendingDeltaX. If 6 px converted to 1 unit, three 3 px steps would be held
                    // back, reaching 9 px, and a fourth step would move the anchors 12 px and
                    // reset the total to 0.
                    var secondValue = axis.ConvertToValue(deltaX);
                    var firstValue = axis.ConvertToValue(pendingDeltaX);
                    var move = (secondValue > 1 || secondValue < -1) ||
                        (firstValue > 1 || firstValue < -1);

                    for (int i = 0; i < this.points.Count; i++)
                    {
                        var s = this.points[i];
                        var adjusted1 = this.Host.Adjust(s);
                        // Each anchor goes to screen space, is offset there and is converted back
                        // to chart coordinates; vertical movement is never held back.
                        var adjusted2 = this.Host.Adjust(new PointF(move ? adjusted1.X + deltaX + this.pendingDeltaX : adjusted1.X, adjusted1.Y + deltaY));

                        // An anchor that would land on the axis's first index stops the move:
                        // anchors already shifted in this call are shifted back by the same
                        // offset, and later anchors stay where they were.
                        if (axis.GetIndexOfValue(adjusted2.X) == 0)
                        {
                            var pos = points.IndexOf(s);

                            for (int o = 0; o < pos; o++)
                            {
                                var w = this.Host.Adjust(this.points[o]);
                                var recoil = this.Host.Adjust(new PointF(move ? w.X - deltaX - this.pendingDeltaX : w.X, w.Y - deltaY));
                                this.points[o] = recoil;
                            }

                            break;
                        }

                        this.points[i] = adjusted2;
                    }

                    this.pendingDeltaX = move ? 0 : this.pendingDeltaX + deltaX;
                }
            }
        }

        public virtual void CopyPaste(ChartDrawing originalChartDrawing, PointF originalPoint, PointF newPoint)
        {
            // SetAnchorPoint writes only while the new drawing is still in Setup, so the anchors
            // must be copied before CurrentStatus changes to Default.
            foreach (var p in originalChartDrawing.points)
            {
                this.SetAnchorPoint(p);
            }

            Color = originalChartDrawing.Color;
            this.BaseLineWidth = originalChartDrawing.BaseLineWidth;
            this.CurrentStatus = DrawingStatus.Default;
            // The copy is then shifted by originalPoint minus newPoint.
            this.Move(originalPoint.X - newPoint.X, originalPoint.Y - newPoint.Y);
        }

        protected void DrawGripElement(Graphics g)
        {
            // Grips are 8 px circles centred on each anchor. They appear only on a selected
            // drawing whose anchors all lie at or after the axis's first value, and the same rule
            // holds for the hit-test and group-selection variants.
            if (!this.IsSelected || !this.IsAnchorable())
            {
                return;
            }

            DrawGripBase(p => g.DrawEllipse(Pen, p.X - 4, p.Y - 4, 8, 8));
        }

        protected void DrawGripElementHitTest(Graphics g)
        {
            if (!this.IsSelected || !this.IsAnchorable())
            {
                return;
            }

            this.DrawGripBase(
                p =>
                {
                    if (this.IsHitTested)
                    {
                        g.DrawEllipse(this.HitTestPen, p.X - 4, p.Y - 4, 8, 8);
                    }
                });
        }

        protected void DrawGripElementGroupSelection(Graphics g)
        {
            if (!this.IsSelected || !this.IsAnchorable())
            {
                return;
            }

            DrawGripBase(p => g.DrawEllipse(this.GroupSelectionPen, p.X - 4, p.Y - 4, 8, 8));
        }

        protected void AddGripElement()
        {
            // Unlike the drawing variants, this one does not check whether the anchors are
            // anchorable.
            if (!this.IsSelected)
            {
                return;
            }

            if (this.AreaPath != null)
            {
                this.DrawGripBase(p => this.AreaPath.AddEllipse(p.X - 4, p.Y - 4, 8, 8));
            }
        }

        protected virtual RectangleF GetGripRect(int id)
        {
            var temp = this.Host.Adjust(this.points[id]);
            // The grab area is 10 px square, slightly larger than the 8 px circle that is drawn.
            return new RectangleF(temp.X - 5, temp.Y - 5, 10, 10);
        }

        protected virtual void DrawGripBase(Action<PointF> action)
        {
            foreach (var d in this.points)
            {
                var p = this.Host.Adjust(d);
                action.Invoke(p);
            }
        }

        protected void DrawPolyLine(Graphics g, System.Drawing.Pen drawPen, List<PointF> list)
        {
            DrawPolyLineBase(list, () => g.DrawLines(drawPen, list.ToArray()));
        }

        protected void AddPolyLineElement()
        {
            if (this.AreaPath == null)
            {
                return;
            }

            var list = new List<PointF>();
            this.DrawPolyLineBase(
                list,
                () =>
                {
                    // A polyline whose points all coincide is left out of the hit area path.
                    if (this.ContainsDistinctPoints(list))
                    {
                        this.AreaPath.AddLines(list.ToArray());
                        this.AreaPath.CloseFigure();
                    }
                });
        }

        private void DrawPolyLineBase(List<PointF> list, Action action)
        {
            foreach (var d in this.points)
            {
                var p = this.Host.Adjust(d);
                list.Add(p);
            }

            // With no anchors the callback is skipped, so nothing is drawn or added.
            if (list.Count == 0)
            {
                return;
            }

            action.Invoke();
        }

        public override void OnMouseLeave(MouseEventArgs e)
        {
            this.Host.UpdateCursor(null);
            this.IsHitTested = false;
        }

        public override void OnMouseEnter(MouseEventArgs e)
        {
            // During a drawing action the current cursor is kept instead of switching to the hover
            // cursor.
            if (this.Host.CurrentAction != ChartPanelAction.Drawing)
            {
                this.Cursor = this.EnteredCursor;
            }

            this.Host.UpdateCursor(this.Cursor);
            this.IsHitTested = true;
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            var lp = e.GetPositionScaleTransform(this.Host, this.Host.ScaleTransform);
            var p = new PointF((float)lp.X, (float)lp.Y);
            // Right-button releases never snap. Snapping runs before the status reset below, so it
            // still sees Moving and leaves a moved drawing unsnapped.
            if (e.ChangedButton != MouseButton.Right)
            {
                this.SnapGrip(p);
            }

            // Setup is kept so multi-click creation can continue after a release; any other state
            // returns to Default and drops the held grip.
            if (this.CurrentStatus != DrawingStatus.Setup)
            {
                this.CurrentStatus = DrawingStatus.Default;
                this.gripHolderIndex = null;
            }
            // Clearing moveStart lets the next drag send its change notification again.
            this.moveStart = false;
            this.resizeStart = false;
            if (this.IsCreating)
            {
                this.IsCreating = false;
            }
        }

        private void SnapGrip(PointF p)
        {
            // Snapping needs candle data from a ComplexChartPanel, and it is skipped while the
            // drawing is being moved.
            if (this.Host is ComplexChartPanel && this.CurrentStatus != DrawingStatus.Moving)
            {
                var point = (this.Host as ComplexChartPanel).GetScreenPointForCandle(this.Host.Adjust(p).X);

                if (point.HasValue)
                {
                    float temp = float.MaxValue;
                    float newY = float.NaN;
                    // The pointer Y is compared with the candle's close, high, low and open screen
                    // positions, and the nearest one within 10 px wins; on a tie the earlier price
                    // is kept. Example: a pointer at 105 with close 112, high 100, low 130 and
                    // open 108 snaps to the open, 3 px away.
                    float diff = Math.Abs(p.Y - point.Value.Close);

                    if (diff < 10)
                    {
                        temp = diff;
                        newY = point.Value.Close;
                    }

                    diff = Math.Abs(p.Y - point.Value.High);
                    if (diff < 10 && temp > diff)
                    {
                        temp = diff;
                        newY = point.Value.High;
                    }

                    diff = Math.Abs(p.Y - point.Value.Low);
                    if (diff < 10 && temp > diff)
                    {
                        temp = diff;
                        newY = point.Value.Low;
                    }

                    diff = Math.Abs(p.Y - point.Value.Open);
                    if (diff < 10 && temp > diff)
                    {
                        newY = point.Value.Open;
                    }

                    if (!float.IsNaN(newY))
                    {
                        var pf = new PointF(p.X, newY);
                        var anp = this.Host.Adjust(pf);

                        // While creating, every anchor is set to the snapped point. While still in
                        // Setup, only the last fixed anchor is replaced; otherwise the snapped
                        // point goes through Resize.
                        if (this.IsCreating)
                        {
                            for (int i = 0; i < this.points.Count; i++)
                            {
                                this.points[i] = anp;
                            }
                        }
                        else if ((this.IsUnfinished))
                        {
                            this.points[this.definedAnchorPoints - 1] = anp;
                        }
                        else
                        {
                            this.Resize(this.Host.Adjust(pf));
                        }
                    }
                }
            }
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            var lp = e.GetPositionScaleTransform(this.Host, this.Host.ScaleTransform);
            var p = new PointF((float)lp.X, (float)lp.Y);

            if (e.LeftButton == MouseButtonState.Pressed && this.IsSelected)
            {
                switch (this.CurrentStatus)
                {
                    case DrawingStatus.Resizing:
                        this.Resize(this.Host.Adjust(p));
                        this.Host.DrawUpperLayer();
                        return;
                    case DrawingStatus.Moving:
                        // The delta is measured from the previous pointer position, and
                        // ClickTargetPoint is then updated, so each move event applies only its
                        // own increment.
                        var lastDelta = new PointF(p.X - this.ClickTargetPoint.X, p.Y - this.ClickTargetPoint.Y);
                        this.Move(lastDelta.X, lastDelta.Y);
                        this.ClickTargetPoint = p;
                        this.Host.DrawUpperLayer();
                        return;
                    default:
                        this.Host.DrawUpperLayer();
                        return;
                }
            }
            else
            {
                // With no button pressed during setup, the pending anchor follows the pointer
                // through Resize.
                if (this.CurrentStatus == DrawingStatus.Setup)
                {
                    this.Resize(this.Host.Adjust(p));
                    this.Host.DrawUpperLayer();
                }

                // Grip hover is checked only when there is more than one anchor, so single-anchor
                // drawings never show the resize cursor.
                var hit = this.points.Count > 1
                    ? points.Exists(d => this.GetGripRect(this.points.IndexOf(d)).Contains(p))
                    : false;
                this.SetMouseMoveCursor(hit);
            }
        }

        /// <summary>
        /// Unlike OnMouseMove, this measures the delta from the originalPoint supplied by the
        /// caller, not from ClickTargetPoint.
        /// </summary>
        public virtual void GruopMove(MouseEventArgs e, PointF originalPoint)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var lp = e.GetPositionScaleTransform(this.Host, this.Host.ScaleTransform);
                var p = new PointF((float)lp.X, (float)lp.Y);
                var delta = new PointF(p.X - originalPoint.X, p.Y - originalPoint.Y);

                this.Move(delta.X, delta.Y);
                this.ClickTargetPoint = p;
                this.Host.DrawUpperLayer();
            }
        }

        protected virtual void SetMouseMoveCursor(bool isGripHovered)
        {
            Cursor = isGripHovered ? ResizeCursor : EnteredCursor;
            Host.UpdateCursor(Cursor);
        }

        public override void OnMouseDown(MouseEventArgs e)
        {
            this.gripHolderIndex = null;
            var lp = e.GetPositionScaleTransform(this.Host, this.Host.ScaleTransform);
            var p = new PointF((float)lp.X, (float)lp.Y);
            this.ClickTargetPoint = p;

            if (this.IsSelected)
            {
                // A symbol needs only one click: the click that places it ends setup and reports
                // its creation.
                if ((this is Symbol) && this.CurrentStatus == DrawingStatus.Setup)
                {
                    this.CurrentStatus = DrawingStatus.Default;
                    this.Host.ChartElementChanged(this, ChartDrawingOperationType.Create);
                    return;
                }

                switch (this.CurrentStatus)
                {
                    case DrawingStatus.Default:
                        // The first grip whose rectangle contains the pointer starts a resize.
                        for (int i = 0; i < points.Count; i++)
                        {
                            if (this.GetGripRect(i).Contains(p))
                            {
                                this.gripHolderIndex = i;
                                this.CurrentStatus = DrawingStatus.Resizing;
                                this.Host.DrawUpperLayer();
                                break;
                            }
                        }

                        // Clicking outside every grip starts a move, and a SingleClickDrawing
                        // always moves, even when a grip was hit.
                        if (!this.gripHolderIndex.HasValue || (this is SingleClickDrawing))
                        {
                            this.Cursor = this.GrabCursor;
                            Host.UpdateCursor(this.Cursor);
                            this.CurrentStatus = DrawingStatus.Moving;
                        }

                        break;
                    case DrawingStatus.Setup:
                        this.DrawingStatusSetup(p);
                        break;
                }
            }
        }

        protected virtual void DrawingStatusSetup(PointF p)
        {
            // Example with three required anchors and a list no longer than that: the clicks
            // return 1, 2 and 3. After the first two, the held grip is the next slot; the third
            // click holds the last anchor and ends setup.
            if (this.definedAnchorPoints < this.requiredAnchorPoints)
            {
                int index = this.SetAnchorPoint(this.Host.Adjust(p));
                if (index == this.requiredAnchorPoints)
                {
                    this.gripHolderIndex = index - 1;
                    this.CurrentStatus = DrawingStatus.Default;
                }
                else
                {
                    this.gripHolderIndex = index;
                }

                this.Host.DrawUpperLayer();
            }
            else
            {
                // Once enough anchors exist, a further setup click ends setup and reports creation
                // to the host.
                this.CurrentStatus = DrawingStatus.Default;
                this.Host.ChartElementChanged(this, ChartDrawingOperationType.Create);
            }
        }

        protected bool IsInSecondaryViewport(float value)
        {
            return this.Host.SecondaryAxis.IsInViewport(value);
        }

        protected bool IsInPrimaryViewport(float x)
        {
            // Inclusive at both the left and right edges of the plot rectangle.
            return this.Host.PlotRect.Left <= x && this.Host.PlotRect.Right >= x;
        }

        protected bool IsInViewport(PointF point)
        {
            return this.IsInSecondaryViewport(point.Y) && this.IsInPrimaryViewport(point.X);
        }

        protected bool IsAnchorable(DateTime date)
        {
            return this.Host.MainAxis.GetFirstValue() <= date;
        }

        protected bool IsAnchorable()
        {
            // Returns true when the list is empty.
            foreach (var p in this.points)
            {
                if (!this.IsAnchorable(p.X))
                {
                    return false;
                }
            }

            return true;
        }

        protected bool ContainsDistinctPoints(List<PointF> points)
        {
            // Returns false only when there are at least two points and all of them are equal;
            // fewer than two points count as distinct.
            var count = points.Count;
            if (count < 2)
            {
                return true;
            }

            for (int i = 0; i < count; i++)
            {
                for (int j = i + 1; j < count; j++)
                {
                    if (!points[i].Equals(points[j]))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override void UpdateAdapter()
        {
            this.Adapter.Type = this.ToDrawingType();
            this.Adapter.ColorString = this.Color.Color.ToSerializableString();
            // BullSymbol's own BaseLineWidth is read through a cast; RestoreFromAdapter mirrors
            // this when writing it back.
            this.Adapter.BaseLineWidth = this is BullSymbol ? (this as BullSymbol).BaseLineWidth : this.BaseLineWidth;
            // A new list is built each time, so the adapter never shares the drawing's list.
            this.Adapter.Points = new List<AnchorPoint>();
            this.Adapter.Points.Clear();
            this.points.ForEach(p => this.Adapter.Points.Add(p));
        }

        public override void RestoreFromAdapter()
        {
            this.Color = new SolidColorBrush(this.Adapter.ColorString.ToColor());
            if (this is BullSymbol)
            {
                (this as BullSymbol).BaseLineWidth = this.Adapter.BaseLineWidth;
            }
            else
            {
                this.BaseLineWidth = this.Adapter.BaseLineWidth;
            }

            this.points.Clear();
            this.points.AddRange(this.Adapter.Points);
            // A restored drawing counts every anchor as defined and leaves Setup.
            this.definedAnchorPoints = this.points.Count;
            this.CurrentStatus = DrawingStatus.Default;
        }

        [XmlType(TypeName = "ChartDrawingAdapter")]
        public class PersistencyAdapter : ChartElement.PersistencyAdapter, ICloneable
        {
            /// <summary>
            /// List of Anchor Points.
            /// </summary>
            [SerializationTarget]
            public List<AnchorPoint> Points { get; set; }

            /// <summary>
            /// Drawing type of current serialization instance.
            /// </summary>
            [SerializationTarget]
            public DrawingType Type { get; set; }

            /// <summary>
            /// Creates a new clone instance from the current.
            /// </summary>
            public object Clone()
            {
                var x = new PersistencyAdapter();

                x.BaseLineWidth = this.BaseLineWidth;
                x.ColorString = this.ColorString;
                x.State = this.State;
                x.Type = this.Type;
                x.Points = new List<AnchorPoint>();

                // Each anchor is copied into a new AnchorPoint carrying its X and Y, and a null
                // list clones to an empty one.
                if (this.Points != null)
                {
                    foreach (var p in this.Points)
                    {
                        x.Points.Add(new AnchorPoint
                            {
                                X = p.X,
                                Y = p.Y
                            });
                    }
                }

                return x;
            }
        }

        /// <summary>
        /// Setup while anchors are being placed, Resizing while a grip is dragged, Moving while the
        /// body is dragged, and Default otherwise.
        /// </summary>
        internal enum DrawingStatus
        {
            Default,
            Resizing,
            Moving,
            Setup
        }
    }
}
