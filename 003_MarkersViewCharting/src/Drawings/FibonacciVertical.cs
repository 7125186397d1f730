/*
 * Draws vertical Fibonacci ratio lines between two vertical edges of a rectangle-style drawing.
 * The ratio list is seeded from the default settings for this drawing type and can be saved to and
 * restored from a persistency adapter. GetPointList splits the anchors into the edge sharing the
 * first anchor's X and the other edge. Drawing, hit testing, group selection and the hit-area
 * lines proceed only when each edge has exactly two points. Ratio lines are placed by linear
 * interpolation between the two edges' X positions, and any change to the ratio list triggers a
 * full chart redraw.
 */
namespace Markers.View.Charting.Drawings
{
    using Markers.Compatibility.Charting;
    using Markers.Persistency;
    using Markers.View.Charting.Extensions;
    using Markers.View.Charting.Panels;
    using Markers.View.Charting.Resources;
    using Markers.View.Charting.UserControls;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;

      
	public class FibonacciVertical : RectangleM
    {
        /// <summary>
        /// Set on the first mouse move, so the default cursor is shown once; later moves use the
        /// base cursor logic.
        /// </summary>
        protected bool isDrawingDefined;

        public static readonly DependencyProperty PercentListProperty = DependencyProperty.Register(
            "PercentList", typeof(ObservableCollection<float>),
            typeof(FibonacciVertical), new UIPropertyMetadata(null));

        /// <summary>
        /// Ratios are fractions of the edge-to-edge width, e.g. 0.618 lies 61.8 % of the way from
        /// the first edge.
        /// </summary>
        public QuickObservableCollection<float> PercentList
        {
            get { return (QuickObservableCollection<float>)GetValue(PercentListProperty); }
            set { SetValue(PercentListProperty, value); }
        }

        [SerializationTarget]
        public Fibonacci.PersistencyAdapter Adapter { get; set; }

        public FibonacciVertical(ChartPanel host, AnchorPoint startPoint)
            : base(host, startPoint)
        {
            Adapter = new Fibonacci.PersistencyAdapter();
            PercentList = new QuickObservableCollection<float>();
            // Takes the first default-settings entry whose Type matches this drawing's type. With
            // no match the list stays empty and only the two edges are drawn.
            var drawing = DefaultSettings.Instance.ChartDrawingsDefaultSettings.FirstOrDefault(c => c.Type == ((ChartDrawing)this).ToDrawingType());
            if (drawing != null)
                foreach (var i in drawing.PercentList)
                    PercentList.Add(i);
            // The handler is subscribed after seeding, so the initial adds trigger no redraw.
            PercentList.CollectionChanged += PercentList_CollectionChanged;
            DefaultCursor = ChartCursors.VerticalFibonacci;
        }

        protected override void SetMouseMoveCursor(bool isGripHovered)
        {
            if (isDrawingDefined)
            {
                base.SetMouseMoveCursor(isGripHovered);
                return;
            }
            isDrawingDefined = true;
            Host.UpdateCursor(DefaultCursor);
        }

        private void PercentList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Host.DrawAll(UpdateReason.PlotAreaInvalidated);
        }

        protected void DrawBase(Action action)
        {
            if (points.Any(d => !IsAnchorable(d.X)))
                return;

            action();
        }

        public override void Draw(System.Drawing.Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            // ReleaseResources runs before the IsAnchorable check in DrawBase, so it happens even
            // when nothing is drawn.
            ReleaseResources();

            DrawBase(() =>
            {
                List<PointF> pList1, pList2;
                GetPointList(out pList1, out pList2);
                if (pList1.Count == 2 && pList2.Count == 2)
                    DrawLines(g, Pen, pList1, pList2);
                DrawGripElement(g);
            });
        }

        public override void DrawHitTest(System.Drawing.Graphics g)
        {
            DrawBase(() =>
            {
                List<PointF> pList1, pList2;
                GetPointList(out pList1, out pList2);
                if (pList1.Count == 2 && pList2.Count == 2 && IsHitTested)
                    DrawLines(g, HitTestPen, pList1, pList2);
                DrawGripElementHitTest(g);
            });
        }

        public override void DrawGroupSelection(System.Drawing.Graphics g)
        {
            DrawBase(() =>
            {
                List<PointF> pList1, pList2;
                GetPointList(out pList1, out pList2);
                if (pList1.Count == 2 && pList2.Count == 2)
                    DrawLines(g, GroupSelectionPen, pList1, pList2);
                DrawGripElementGroupSelection(g);
            });
        }

        /// <summary>
        /// Needs at least one point. points[0] always goes into pList1, and each later point joins
        /// pList1 when its stored X equals the first point's X, otherwise pList2. The lists hold
        /// the Host.Adjust screen positions, so four rectangle corners give two points per list.
        /// </summary>
        private void GetPointList(out List<PointF> pList1, out List<PointF> pList2)
        {
            pList1 = new List<PointF>();
            pList2 = new List<PointF>();

            PointF[] points = new PointF[this.points.Count];
            points[0] = Host.Adjust(this.points[0]);
            pList1.Add(points[0]);
            for (int i = 1; i < this.points.Count; i++)
            {
                points[i] = Host.Adjust(this.points[i]);
                if (this.points[0].X == this.points[i].X)
                {
                    pList1.Add(points[i]);
                }
                else
                {
                    pList2.Add(points[i]);
                }
            }
        }

        private void DrawLines(Graphics g, Pen drawPen, List<PointF> pList1, List<PointF> pList2)
        {
            // Labels sit at the greater of the two edges' first Y, which is the lower one on
            // screen.
            float y = pList1[0].Y > pList2[0].Y ? pList1[0].Y : pList2[0].Y;
            g.DrawLine(drawPen, pList1[0], pList1[1]);
            DrawPercent(g, 0, new PointF(pList1[0].X, y), Pen == drawPen);
            g.DrawLine(drawPen, pList2[0], pList2[1]);
            DrawPercent(g, 1, new PointF(pList2[0].X, y), Pen == drawPen);

            // Ratio X is interpolated from the first edge: with edges at 100 and 300 and ratio
            // 0.618, x = 100 + 200 × 0.618 = 223.6. Ratios above 1 or below 0 land outside the
            // edges.
            float xDiff = pList2[0].X - pList1[0].X;
            Pen p = null;
            // Only the normal Pen gets dashed ratio lines with labels. Hit-test and
            // group-selection pens draw solid lines with no labels.
            if (drawPen == Pen)
                p = new Pen(drawPen.Brush, drawPen.Width) { DashStyle = DashStyle.Dash };
            foreach (float percent in PercentList)
            {
                var x = pList1[0].X + xDiff * percent;
                if (!IsInPrimaryViewport(x))
                    continue;
                if (p != null)
                {
                    // Each ratio line spans the first edge's vertical extent.
                    g.DrawLine(p, new PointF(x, pList1[0].Y), new PointF(x, pList1[1].Y));
                    DrawPercent(g, (double)percent, new PointF(x, y), Pen == drawPen);
                }
                else
                {
                    g.DrawLine(drawPen, new PointF(x, pList1[0].Y), new PointF(x, pList1[1].Y));
                }
            }
        }

        private void DrawPercent(Graphics g, double percent, PointF p, bool isvisible)
        {
            if (!isvisible)
                return;

            string atext;
            if (Host.MainAxis.CurrentInterval >= Markers.Base.Interval.Daily)
                atext = Host.Adjust(p).X.ToShortDateString();
            else
                atext = Host.Adjust(p).X.ToString();

            // The ratio is formatted with the "P" specifier, so it shows as a percentage, followed
            // by the converted X in brackets.
            string text = percent.ToString("P") + " (" + atext + ")";
            Font f = new Font("Verdana", 11, GraphicsUnit.Pixel);
            SizeF textSize = g.MeasureString(text, f);

            float h = textSize.Height;

            // Once rotated -90 degrees, the text runs upward from 5 pixels above p and sits just
            // left of the line, offset by its height plus 2.
            PointF tp = new PointF(p.X - h - 2, p.Y - 5);

            g.TranslateTransform(tp.X, tp.Y);
            g.RotateTransform(-90);
            g.DrawString(text, f, Pen.Brush, 0, 0);
            g.ResetTransform();
        }

        /// <summary>
        /// Builds the hit area from the same geometry as Draw. The grips are added even when the
        /// edges do not have two points each.
        /// </summary>
        protected override void AddDrawElement()
        {
            List<PointF> pList1, pList2;
            GetPointList(out pList1, out pList2);
            if (pList1.Count == 2 && pList2.Count == 2)
                AddLines(pList1, pList2);
            AddGripElement();
        }

        private void AddLines(List<PointF> pList1, List<PointF> pList2)
        {
            // Every line is closed as its own figure, so the path never joins the edges and ratio
            // lines into one outline.
            AreaPath.AddLine(pList1[0], pList1[1]);
            AreaPath.CloseFigure();
            AreaPath.AddLine(pList2[0], pList2[1]);
            AreaPath.CloseFigure();

            float xDiff = pList2[0].X - pList1[0].X;


            foreach (float percent in PercentList)
            {
                var x = pList1[0].X + xDiff * percent;
                if (!IsInPrimaryViewport(x))
                    continue;
                AreaPath.AddLine(new PointF(x, pList1[0].Y), new PointF(x, pList1[1].Y));
                AreaPath.CloseFigure();
            }
        }

        public override void UpdateAdapter()
        {
            Adapter.Type = ((ChartDrawing)this).ToDrawingType();
            Adapter.ColorString = Color.Color.ToSerializableString();
            Adapter.BaseLineWidth = BaseLineWidth;
            // Fresh lists are assigned, so the adapter holds its own lists rather than PercentList
            // itself.
            Adapter.Points = new List<AnchorPoint>();
            Adapter.Points.Clear();
            this.points.ForEach(p => Adapter.Points.Add(p));
            Adapter.PercentList = new List<float>();
            Adapter.PercentList.AddRange(PercentList);
        }

        public override void RestoreFromAdapter()
        {
            Color = new System.Windows.Media.SolidColorBrush(Adapter.ColorString.ToColor());
            BaseLineWidth = Adapter.BaseLineWidth;
            // The adapter's points replace the current ones entirely. PercentList is cleared and
            // refilled inside an IsSuspended bracket, and then the status returns to Default.
            this.points.Clear();
            this.points.AddRange(Adapter.Points);
            PercentList.IsSuspended = true;
            PercentList.Clear();
            foreach (float f in Adapter.PercentList)
                PercentList.Add(f);
            PercentList.IsSuspended = false;
            CurrentStatus = DrawingStatus.Default;
        }
    }
}
