/*
 * Draws a price channel on the chart. A main line runs through the first two anchors, and rays
 * with that line's slope run from a second, offset pair of points out to the plot's right and left
 * edges. The fourth anchor is not placed by the user. SetTmpPoint derives it from the other three,
 * and Resize and Move call SetTmpPoint after they change anchors. Draw, DrawHitTest and
 * AddDrawElement each repeat the same geometry inside a DrawBase callback, drawing with Pen, with
 * HitTestPen or into AreaPath. While the shape is being created, DrawingStatusSetup places the
 * anchors one click at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Markers.View.Charting.Panels;
using System.Drawing;
using Markers.View.Charting.Resources;

namespace Markers.View.Charting.Drawings
{
    public class Channel : BaseLine
    {
        /// <summary>
        /// Appends two anchors at the click position. Later clicks reposition them through
        /// SetAnchorPoint.
        /// </summary>
        public Channel(ChartPanel host, AnchorPoint startPoint)
            : base(host, startPoint)
        {
            points.Add(new AnchorPoint(startPoint.X, startPoint.Y));
            points.Add(new AnchorPoint(startPoint.X, startPoint.Y));

            // Four anchors are expected. SetTmpPoint writes points[3], and DrawingStatusSetup
            // keeps accepting clicks until definedAnchorPoints reaches this count.
            this.requiredAnchorPoints = 4;

            DefaultCursor = ChartCursors.Channel;
        }

        /// <summary>
        /// Paints the main segment, the offset segment and the three rays that follow the main
        /// line's slope, after base.Draw has run. Nothing is painted when DrawBase rejects an
        /// anchor.
        /// </summary>
        public override void Draw(System.Drawing.Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            base.Draw(g, reason);

            DrawBase((point, point2, point3, point4) =>
            {
                g.DrawLine(Pen, point, point2);
                g.DrawLine(Pen, point3, point4);

                //Panjel gornje ostranicne linije
                float k = point.Y - point2.Y;
                float p = point.X - point2.X;
                // This is the main line's slope in screen units. For a vertical main line p is 0,
                // and float division then yields infinity or NaN instead of throwing, so every use
                // below is guarded by p != 0. Example: point (100,200) and point2 (150,150) give k
                // = 50, p = -50 and l = -1.
                float l = k / p;

                //Crtanje gornje ostranicne linije

                PointF gornjePrava;

                // The ray starts at whichever end of the main line lies further right, so it
                // continues the line instead of overlapping it.
                if (point.X < point2.X)
                    gornjePrava = point2;
                else
                    gornjePrava = point;

                float preostaliX = Host.PlotRect.Right - gornjePrava.X;
                float preostaliY = l * preostaliX;
                // The ray extends to the plot's right edge. With the slope -1 example and Right =
                // 400, the start (150,150) gives preostaliX = 250 and preostaliY = -250, so the
                // ray ends at (400,-100). A vertical main line goes straight up to PlotRect.Top
                // instead.
                PointF pointEnd = p != 0 ? new PointF(gornjePrava.X + preostaliX, gornjePrava.Y + preostaliY) : new PointF(gornjePrava.X, Host.PlotRect.Top);

                g.DrawLine(Pen, gornjePrava, pointEnd);

                // Draws the same rightward ray from the right end of the offset pair, so it runs
                // parallel to the first ray.
                gornjePrava = point3.X < point4.X ? point4 : point3;
                preostaliX = Host.PlotRect.Right - gornjePrava.X;
                preostaliY = l * preostaliX;
                pointEnd = p != 0 ? new PointF(gornjePrava.X + preostaliX, gornjePrava.Y + preostaliY) : new PointF(gornjePrava.X, Host.PlotRect.Top);

                g.DrawLine(Pen, gornjePrava, pointEnd);

                //Crtanje donje paralelne linije

                PointF donjaPrava = point3.X > point4.X ? point4 : point3;
                // The left end of the offset pair is extended leftwards to PlotRect.Left along the
                // same slope. Subtracting both distances keeps the end point on that slope. A
                // vertical main line drops to PlotRect.Bottom instead.
                preostaliX = donjaPrava.X - Host.PlotRect.Left;
                preostaliY = l * preostaliX;




                PointF newPoint = p != 0 ? new PointF(donjaPrava.X - preostaliX, donjaPrava.Y - preostaliY) : new PointF(donjaPrava.X, Host.PlotRect.Bottom);

                g.DrawLine(Pen, donjaPrava, newPoint);
            });
        }

        /// <summary>
        /// Repeats Draw's geometry with HitTestPen, only while IsHitTested, and then adds the grip
        /// highlights. Any change to the channel's shape has to be made in Draw, here and in
        /// AddDrawElement together.
        /// </summary>
        public override void DrawHitTest(System.Drawing.Graphics g)
        {
            if(IsHitTested)
            {
                DrawBase((point, point2, point3, point4) =>
                {
                    g.DrawLine(HitTestPen, point, point2);
                    g.DrawLine(HitTestPen, point3, point4);

                    //Panjel gornje ostranicne linije
                    float k = point.Y - point2.Y;
                    float p = point.X - point2.X;
                    float l = k / p;

                    //Crtanje gornje ostranicne linije

                    PointF gornjePrava;

                    if (point.X < point2.X)
                        gornjePrava = point2;
                    else
                        gornjePrava = point;

                    float preostaliX = Host.PlotRect.Right - gornjePrava.X;
                    float preostaliY = l * preostaliX;
                    PointF pointEnd = p != 0 ? new PointF(gornjePrava.X + preostaliX, gornjePrava.Y + preostaliY) : new PointF(gornjePrava.X, Host.PlotRect.Top);

                    g.DrawLine(HitTestPen, gornjePrava, pointEnd);

                    gornjePrava = point3.X < point4.X ? point4 : point3;
                    preostaliX = Host.PlotRect.Right - gornjePrava.X;
                    preostaliY = l * preostaliX;
                    pointEnd = p != 0 ? new PointF(gornjePrava.X + preostaliX, gornjePrava.Y + preostaliY) : new PointF(gornjePrava.X, Host.PlotRect.Top);

                    g.DrawLine(HitTestPen, gornjePrava, pointEnd);

                    //Crtanje donje paralelne linije
                    PointF donjaPrava = point3.X > point4.X ? point4 : point3;
                    preostaliX = donjaPrava.X - Host.PlotRect.Left;
                    preostaliY = l * preostaliX;


                    PointF newPoint = p != 0 ? new PointF(donjaPrava.X - preostaliX, donjaPrava.Y - preostaliY) : new PointF(donjaPrava.X, Host.PlotRect.Bottom);

                    g.DrawLine(HitTestPen, donjaPrava, newPoint);
                });

                DrawGripElementHitTest(g);
            }

          
        }

        /// <summary>
        /// Adds the same segments to AreaPath and does nothing while AreaPath is null. The lines go
        /// in only when ContainsDistinctPoints accepts the four points, but the grips are added
        /// either way.
        /// </summary>
        protected override void AddDrawElement()
        {
            if (this.AreaPath != null)
            {
                DrawBase((point, point2, point3, point4) =>
                {
                    if (ContainsDistinctPoints(new List<PointF>() { point, point2, point3, point4 }))
                    {
                        this.AreaPath.AddLine(point, point2);
                        this.AreaPath.AddLine(point3, point4);

                        //Panjel gornje ostranicne linije
                        float k = point.Y - point2.Y;
                        float p = point.X - point2.X;
                        float l = k / p;

                        //Crtanje gornje ostranicne linije

                        PointF gornjePrava;

                        if (point.X < point2.X)
                            gornjePrava = point2;
                        else
                            gornjePrava = point;

                        float preostaliX = Host.PlotRect.Right - gornjePrava.X;
                        float preostaliY = l * preostaliX;
                        PointF pointEnd = p != 0 ? new PointF(gornjePrava.X + preostaliX, gornjePrava.Y + preostaliY) : new PointF(gornjePrava.X, Host.PlotRect.Top);

                        this.AreaPath.AddLine(gornjePrava, pointEnd);

                        gornjePrava = point3.X < point4.X ? point4 : point3;
                        preostaliX = Host.PlotRect.Right - gornjePrava.X;
                        preostaliY = l * preostaliX;
                        pointEnd = p != 0 ? new PointF(gornjePrava.X + preostaliX, gornjePrava.Y + preostaliY) : new PointF(gornjePrava.X, Host.PlotRect.Top);

                        this.AreaPath.AddLine(gornjePrava, pointEnd);

                        //Crtanje donje paralelne linije

                        PointF donjaPrava = point3.X > point4.X ? point4 : point3;
                        preostaliX = donjaPrava.X - Host.PlotRect.Left;
                        preostaliY = l * preostaliX;



                        PointF newPoint = p != 0 ? new PointF(donjaPrava.X - preostaliX, donjaPrava.Y - preostaliY) : new PointF(donjaPrava.X, Host.PlotRect.Bottom);

                        this.AreaPath.AddLine(donjaPrava, newPoint);
                    }
                });

                AddGripElement();
            }
        }

        protected void DrawBase(Action<PointF, PointF, PointF, PointF> action)
        {
            // If IsAnchorable rejects the X of any anchor, the callback never runs and the caller
            // draws or adds nothing. Otherwise the anchors are converted to plot coordinates with
            // Host.Adjust and passed to the callback.
            if(points.Any(d => !IsAnchorable(d.X)))
            {
                return;
            }

            PointF point = Host.Adjust(points[0]);
            PointF point2 = Host.Adjust(points[1]);
            PointF point3 = Host.Adjust(points[2]);
            PointF point4 = Host.Adjust(points[2]);

            action(point, point2, point3, point4);
        }

        /// <summary>
        /// Moves the held anchor (gripHolderIndex) to ap and then rederives points[3]. Nothing
        /// happens when no grip is held.
        /// </summary>
        public override void Resize(AnchorPoint ap)
        {
            if (gripHolderIndex != null)
            {
                // resizeStart makes the Change notification fire once per resize, on the first
                // call made while the status is Resizing.
                if (!resizeStart && CurrentStatus == DrawingStatus.Resizing)
                {
                    Host.ChartElementChanged(this, ChartDrawingOperationType.Change);
                    resizeStart = true;
                }

                if (points.Count > gripHolderIndex)
                {
                    // A date later than the last bar's date is clamped to that date while ap's Y
                    // is kept, so an anchor cannot be dragged past the newest bar.
                    int count = Host.MainAxis.ChartingSource.Count;
                    DateTime datum = Host.MainAxis.ChartingSource[count - 1].Date;

                    if (ap.X <= datum)
                    {
                        points[gripHolderIndex.Value] = ap;
                    }
                    else
                    {
                        points[gripHolderIndex.Value] = new AnchorPoint(datum, ap.Y);
                    }

                    SetTmpPoint();
                }
            }
        }

        protected override void Move(float deltaX, float deltaY)
        {
            // The deltas are in screen units. Each anchor is converted to screen space, offset and
            // converted back to an AnchorPoint.
            if (deltaX != 0 || deltaY != 0)
            {
                // moveStart makes the host's Change notification fire only once per move.
                if (!moveStart)
                {
                    Host.ChartElementChanged(this, ChartDrawingOperationType.Change);
                    moveStart = true;
                }

                Axes.MainAxis axis = Host.MainAxis;

                // When the axis reports a zero MaxViewPortDistance, this returns before any anchor
                // or points[3] changes.
                if (axis.MaxViewPortDistance == 0)
                {
                    return;
                }

                // Horizontal movement is applied only when this delta, or the accumulated
                // pendingDeltaX, converts to an axis value beyond ±1. Smaller horizontal drags
                // leave X unchanged and build up in pendingDeltaX, while Y always follows deltaY.
                float secondValue = axis.ConvertToValue(deltaX);
                float firstValue = axis.ConvertToValue(pendingDeltaX);
                bool move = (secondValue > 1 || 
                             secondValue < -1 || 
                             firstValue > 1 || 
                             firstValue < -1);

                for (int i = 0; i < points.Count; i++)
                {
                    AnchorPoint point = points[i];
                    PointF newPt = Host.Adjust(point);

                    AnchorPoint newAnchorPoint = Host.Adjust(new PointF(move ? newPt.X + deltaX + pendingDeltaX : newPt.X, newPt.Y + deltaY));

                    // Suppose a shifted anchor other than the derived points[3] would land at bar
                    // index 0 or below. The anchors already shifted in this pass are then moved
                    // back by the same deltas and the loop stops, so the channel does not move
                    // partly.
                    if (i != 3 && axis.GetIndexOfValue(newAnchorPoint.X) <= 0)
                    {
                        int index = points.IndexOf(point);
                        for(int j = 0; j < index; j++)
                        {
                            PointF pointF = Host.Adjust(points[j]);
                            AnchorPoint anchorPoint = Host.Adjust(new PointF(move ? pointF.X - deltaX - pendingDeltaX : pointF.X, pointF.Y - deltaY));
                            points[j] = anchorPoint;
                        }
                        break;
                    }

                    points[i] = newAnchorPoint;
                }

                // Clears the pending horizontal amount once it has been applied. Otherwise this
                // delta is added to it for the next call.
                pendingDeltaX = move ? 0 : pendingDeltaX + deltaX;
            }

            // Also runs when both deltas are zero, so points[3] is rederived on each call that
            // gets this far.
            SetTmpPoint();
        }

        /// <summary>
        /// Sets points[3] to points[1] shifted by the offset from points[0] to points[2], so
        /// points[2] to points[3] has the main line's length and direction. Example: (100,200),
        /// (150,150) and (100,260) give k = 0 and j = -60, so points[3] = (150,210).
        /// </summary>
        private void SetTmpPoint()
        {
            PointF point = Host.Adjust(points[0]);
            PointF point2 = Host.Adjust(points[1]);
            PointF point3 = Host.Adjust(points[2]);



            float k = point.X - point3.X;
            float j = point.Y - point3.Y;

            PointF newPoint = new PointF(point2.X - k, point2.Y - j);

            points[3] = Host.Adjust(newPoint);

        }

        /// <summary>
        /// Grips are drawn for the anchors but not for points[3], which is derived rather than
        /// dragged.
        /// </summary>
        protected override void DrawGripBase(Action<PointF> action)
        {
            foreach (AnchorPoint point in points)
            {
                if (point != points[3])
                {
                    PointF newPoint = Host.Adjust(point);
                    action(newPoint);
                }
            }
        }

        protected override RectangleF GetGripRect(int id)
        {
            // An empty rectangle gives the derived anchor at index 3 no grip area.
            if(id == 3)
            {
                return new RectangleF();
            }

            return base.GetGripRect(id);
        }

        /// <summary>
        /// Each creation click places the next anchor and sets gripHolderIndex so that Resize moves
        /// it. When SetAnchorPoint returns 3, the grip goes to index 2 and the status returns to
        /// Default, because points[3] is computed rather than placed. A call made after all anchors
        /// are defined ends creation and reports Create to the host.
        /// </summary>
        protected override void DrawingStatusSetup(PointF p)
        {

            if (definedAnchorPoints < requiredAnchorPoints)
            {
                int position = SetAnchorPoint(Host.Adjust(p));

                if (position == 3)
                {
                    gripHolderIndex = position - 1;
                    CurrentStatus = DrawingStatus.Default;
                }
                else
                {
                    gripHolderIndex = position;
                }

                Host.DrawUpperLayer();
            }
            else
            {
                CurrentStatus = DrawingStatus.Default;
                Host.ChartElementChanged(this, ChartDrawingOperationType.Create);
            }
        }
    }
}
