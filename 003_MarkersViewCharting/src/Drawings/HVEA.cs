/*
 * Draws a base segment between two anchors, then a ladder of 20 horizontal lines. The price level
 * of each line is the previous level multiplied by the ratio of the second anchor's Y value to the
 * first's. All four modes (normal draw, hit test, group selection and hit-area path) repeat the
 * same level calculation inside the DrawBase callback and differ only in the pen or path they use.
 * Each level line runs from the left end of the segment to the right edge of the plot area.
 */
namespace Markers.View.Charting.Drawings
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using View.Charting.Resources;
    using Point = System.Drawing.Point;
    using View.Charting.Panels;
	
    public class HVEA : BaseLine
    {
        public HVEA(ChartPanel host, AnchorPoint startPoint)
          : base(host, startPoint)
        {
            this.DefaultCursor = ChartCursors.HVEA;
        }
        public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            // base.Draw is not called here, so the segment, the level lines and the grips are
            // drawn only by this method.
            this.ReleaseResources();

            this.DrawBase((point1, point2) =>
            {
                g.DrawLine(this.Pen, point1, point2);

                // The ratio is taken in chart values, not pixels. For example, anchors at 100 and
                // 110 give 1.1, so the first level is 1.1 × 110 = 121, then 133.1, 146.41 and so
                // on for 20 lines.
                float change = this.points[1].Y / this.points[0].Y;

                float yv = change * this.points[1].Y;

                // Level lines start at whichever end of the segment lies further left on screen.
                float left = Math.Min(point1.X, point2.X);
                for (int i = 0; i < 20; i++)
                {
                    // Only the Y screen coordinate of the converted point is read; the level line
                    // takes its X from the segment and the plot edge.
                    float yh = this.Host.Adjust(new AnchorPoint(DateTime.MinValue, yv)).Y;

                    PointF p1 = new PointF(left, yh);
                    PointF p2 = new PointF(this.Host.PlotRect.Right, yh);

                    g.DrawLine(this.Pen, p1, p2);

                    yv *= change;
                }

            });
            this.DrawGripElement(g);

        }
        public override void DrawHitTest(Graphics g)
        {
            this.DrawBase((point1, point2) =>
            {
                // The level values are computed even when this drawing is not hit tested, but the
                // lines are drawn only when IsHitTested is set. The grip hit test after the
                // callback runs in either case.
                if (this.IsHitTested)
                {
                    g.DrawLine(this.HitTestPen, point1, point2);
                }

                float change = this.points[1].Y / this.points[0].Y;

                float yv = change * this.points[1].Y;

                float left = Math.Min(point1.X, point2.X);
                for (int i = 0; i < 20; i++)
                {
                    float yh = this.Host.Adjust(new AnchorPoint(DateTime.MinValue, yv)).Y;

                    PointF p1 = new PointF(left, yh);
                    PointF p2 = new PointF(this.Host.PlotRect.Right, yh);

                    if (this.IsHitTested)
                    {
                        g.DrawLine(this.HitTestPen, p1, p2);
                    }

                    yv *= change;
                }

            });
            this.DrawGripElementHitTest(g);
        }
        public override void DrawGroupSelection(Graphics g)
        {
            this.DrawBase((PointF point1, PointF point2) =>
            {
                g.DrawLine(this.GroupSelectionPen, point1, point2);

                float change = this.points[1].Y / this.points[0].Y;

                float yv = change * this.points[1].Y;

                float left = Math.Min(point1.X, point2.X);
                for (int i = 0; i < 20; i++)
                {
                    float yh = this.Host.Adjust(new AnchorPoint(DateTime.MinValue, yv)).Y;

                    PointF p1 = new PointF(left, yh);
                    PointF p2 = new PointF(this.Host.PlotRect.Right, yh);

                    g.DrawLine(this.GroupSelectionPen, p1, p2);

                    yv *= change;
                }
            });
            this.DrawGripElementGroupSelection(g);
        }

        protected override void AddDrawElement()
        {
            if (this.AreaPath != null)
            {
                this.DrawBase((PointF point1, PointF point2) =>
                {
                    if (this.ContainsDistinctPoints(new List<PointF> { point1, point2 }))
                    {
                        this.AreaPath.AddLine(point1, point2);
                        // Each line is closed as its own figure, so the hit-area path does not
                        // join consecutive lines into one connected shape.
                        this.AreaPath.CloseFigure();

                        float change = this.points[1].Y / this.points[0].Y;

                        float yv = change * this.points[1].Y;

                        float left = Math.Min(point1.X, point2.X);
                        for (int i = 0; i < 20; i++)
                        {
                            float yh = this.Host.Adjust(new AnchorPoint(DateTime.MinValue, yv)).Y;

                            PointF p1 = new PointF(left, yh);
                            PointF p2 = new PointF(this.Host.PlotRect.Right, yh);

                            this.AreaPath.AddLine(p1, p2);
                            this.AreaPath.CloseFigure();

                            yv *= change;
                        }
                    }
                });
                this.AddGripElement();
            }
        }
	}

}
