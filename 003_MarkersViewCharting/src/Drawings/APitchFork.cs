/*
 * Draws a three-anchor pitchfork: the first anchor is the handle, the second and third are joined
 * by a crossbar, and a parallel tine runs from each anchor in the direction from the handle to the
 * crossbar midpoint. DrawBase turns the stored anchors into six screen points and passes them to a
 * callback, so Draw, DrawHitTest, DrawGroupSelection and AddDrawElement share one geometry and
 * differ only in pen or target path.
 */
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;
using System.Drawing;
using System.Linq;

namespace Markers.View.Charting.Drawings
{
    internal class APitchFork : BaseLine
    {
        public APitchFork(ChartPanel host, AnchorPoint startPoint)
            : base(host, startPoint)
        {
            // A separate copy of the start point is appended, giving SetAnchorPoint an existing
            // slot to overwrite, and setup ends once three anchors are defined.
            this.points.Add(new AnchorPoint(startPoint.X, startPoint.Y));
            this.requiredAnchorPoints = 3;
            this.DefaultCursor = ChartCursors.APitchfork;
        }

        public override void Draw(Graphics g, UpdateReason reason)
        {
            this.ReleaseResources();

            this.DrawBase(
                points =>
                {
                    // Until a second anchor is set, a line from the handle to the second point
                    // stands in for the tines; the crossbar between the second and third points is
                    // drawn in both cases.
                    if (this.definedAnchorPoints > 1)
                    {
                        g.DrawLine(Pen, points[0], points[3]);
                        g.DrawLine(Pen, points[1], points[4]);
                        g.DrawLine(Pen, points[2], points[5]);
                    }
                    else
                    {
                        g.DrawLine(Pen, points[0], points[1]);
                    }

                    g.DrawLine(Pen, points[1], points[2]);
                });

            this.DrawGripElement(g);
        }

        public override void DrawHitTest(Graphics g)
        {
            this.DrawBase(
                points =>
                {
                    if (this.IsHitTested)
                    {
                        g.DrawLine(HitTestPen, points[1], points[2]);
                        g.DrawLine(HitTestPen, points[0], points[3]);
                        g.DrawLine(HitTestPen, points[1], points[4]);
                        g.DrawLine(HitTestPen, points[2], points[5]);
                    }
                });
                
            this.DrawGripElementHitTest(g);
        }

        public override void DrawGroupSelection(Graphics g)
        {
            this.DrawBase(
                points =>
                {
                    g.DrawLine(GroupSelectionPen, points[1], points[2]);
                    g.DrawLine(GroupSelectionPen, points[0], points[3]);
                    g.DrawLine(GroupSelectionPen, points[1], points[4]);
                    g.DrawLine(GroupSelectionPen, points[2], points[5]);
                });

            this.DrawGripElementGroupSelection(g);
        }

        protected override void AddDrawElement()
        {
            if (this.AreaPath != null)
            {
                // Each segment becomes its own closed figure, so the area path covers four
                // separate lines rather than one polygon joining their ends.
                this.DrawBase(
                    points =>
                    {
                        this.AreaPath.AddLine(points[1], points[2]);
                        this.AreaPath.CloseFigure();

                        this.AreaPath.AddLine(points[0], points[3]);
                        this.AreaPath.CloseFigure();

                        this.AreaPath.AddLine(points[1], points[4]);
                        this.AreaPath.CloseFigure();

                        this.AreaPath.AddLine(points[2], points[5]);
                        this.AreaPath.CloseFigure();
                    });
                this.AddGripElement();
            }
        }

        protected virtual void DrawBase(System.Action<PointF[]> action)
        {
            // If any anchor lies before the main axis's first value, the callback never runs and
            // nothing is drawn or added to the path.
            if (this.points.Any(d => !this.IsAnchorable(d.X)))
            {
                return;
            }

            var P1 = this.Host.Adjust(this.points[0]);
            var P2 = this.Host.Adjust(this.points[1]);
            var P3 = this.Host.Adjust(this.points[2]);
            // M is the midpoint of the second and third anchors, and (x, y) then becomes the
            // vector from the handle P1 to M.
            var x = P2.X + ((P3.X - P2.X) / 2);
            var y = P2.Y + ((P3.Y - P2.Y) / 2);
            var M = new PointF(x, y);
            x = M.X - P1.X;
            y = M.Y - P1.Y;
            // k is the horizontal reach of the tines, twice the distance from M to the plot edge
            // they head toward, and m is the vertical rise along slope y/x. Example: P1 (100,200),
            // P2 (300,100), P3 (300,300) and PlotRect.Right 500 give M (300,200), k 400, m 0, so
            // R1 (700,200), R2 (700,100), R3 (700,300).
            var k = M.X > P1.X 
                ? 2f * (this.Host.PlotRect.Right - M.X)
                : 2f * (M.X - this.Host.PlotRect.Left);
            var m = k * (y / x);
            var R1 = new PointF();
            var R2 = new PointF();
            var R3 = new PointF();

            // Vertical Line Case
            if (System.Math.Abs(M.X - P1.X) < 1)
            {
                // When M is within one pixel of P1 horizontally, x is near zero and m is unusable,
                // so the tines run vertically to the plot top when P1 lies below M on screen, and
                // to the bottom otherwise.
                R1.X = M.X;
                R2.X = P2.X;
                R3.X = P3.X;

                R2.Y = R3.Y = R1.Y = P1.Y > M.Y ? this.Host.PlotRect.Top : this.Host.PlotRect.Bottom;
            }
            else
            {
                if (M.X > P1.X)
                {
                    R1 = new PointF(M.X + k, M.Y + m);
                    R2 = new PointF(P2.X + k, P2.Y + m);
                    R3 = new PointF(P3.X + k, P3.Y + m);
                }
                else
                {
                    R1 = new PointF(M.X - k, M.Y - m);
                    R2 = new PointF(P2.X - k, P2.Y - m);
                    R3 = new PointF(P3.X - k, P3.Y - m);
                }
            }

            // Callers rely on this order: pairs (0,3), (1,4) and (2,5) are the tines and (1,2) is
            // the crossbar.
            action.Invoke(new[] { P1, P2, P3, R1, R2, R3 });
        }
    }
}
