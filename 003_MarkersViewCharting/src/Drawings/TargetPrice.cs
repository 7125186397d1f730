/*
 * Draws a measured move between two anchors and its projected target level, with the price written
 * above the right end of the level. DrawTargetBase starts from BaseLine's two screen points and
 * adds the target segment. Drawing, hit testing, group selection and the hit area all use that
 * same geometry. The grips are drawn outside that helper, apart from the lines.
 */
using System.Drawing;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;

namespace Markers.View.Charting.Drawings
{
    /// <summary>
    /// Two-point move plus its target: a level at the second price shifted by the move (second
    /// minus first), running from the second anchor to the right edge of the plot with its price.
    /// </summary>
    public class TargetPrice : BaseLine
    {
        public TargetPrice(ChartPanel host, AnchorPoint startPoint)
            : base(host, startPoint)
        {
            this.DefaultCursor = ChartCursors.TargetPrice;
        }

        private void DrawTargetBase(System.Action<PointF, PointF, PointF, PointF> action)
        {
            this.DrawBase((point1, point2) =>
            {
                // The move is added again past the second anchor: a first price of 100 and a
                // second of 120 give a target of 140, while a fall from 120 to 100 gives 80.
                float target = this.points[1].Y + (this.points[1].Y - this.points[0].Y);
                // Only the Y of the converted point is used; the second anchor's X is there only
                // so a complete anchor can be converted.
                float y = this.Host.Adjust(new AnchorPoint(this.points[1].X, target)).Y;
                // The level starts under the second anchor and runs to the right edge of the plot,
                // wherever the first anchor lies.
                action(point1, point2, new PointF(point2.X, y), new PointF(this.Host.PlotRect.Right, y));
            });
        }

        public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            // The inherited Draw is not called here; only ReleaseResources runs before the lines
            // are drawn.
            this.ReleaseResources();
            this.DrawTargetBase((point1, point2, left, right) =>
            {
                g.DrawLine(this.Pen, point1, point2);
                g.DrawLine(this.Pen, left, right);

                // The label text is the Y of Host.Adjust applied to the level's left point,
                // formatted by PricingFormat with the secondary axis's ticker-currency setting.
                string price = this.Host.Adjust(left).Y.PricingFormat(this.Host.SecondaryAxis.GetIsTickerCurrency());
                var font = new Font("Verdana", 11, GraphicsUnit.Pixel);
                var size = g.MeasureString(price, font);
                // The label sits right-aligned 5 pixels inside the plot, 2 pixels above the level.
                g.DrawString(price, font, this.Pen.Brush, new PointF(right.X - size.Width - 5, right.Y - size.Height - 2));
            });
            // Called outside DrawTargetBase, so it runs even when the lines are skipped.
            this.DrawGripElement(g);
        }

        public override void DrawHitTest(Graphics g)
        {
            // Unlike group selection, the grips' hit-test outline is drawn only while the drawing
            // is hit-tested.
            if (this.IsHitTested)
            {
                this.DrawTargetBase((point1, point2, left, right) =>
                {
                    g.DrawLine(this.HitTestPen, point1, point2);
                    g.DrawLine(this.HitTestPen, left, right);
                });
                this.DrawGripElementHitTest(g);
            }
        }

        public override void DrawGroupSelection(Graphics g)
        {
            this.DrawTargetBase((point1, point2, left, right) =>
            {
                g.DrawLine(this.GroupSelectionPen, point1, point2);
                g.DrawLine(this.GroupSelectionPen, left, right);
            });
            this.DrawGripElementGroupSelection(g);
        }

        protected override void AddDrawElement()
        {
            if (this.AreaPath != null)
            {
                this.DrawTargetBase((point1, point2, left, right) =>
                {
                    // When both anchors fall on the same screen point, no segments are added, but
                    // the grips still are.
                    if (this.ContainsDistinctPoints(new System.Collections.Generic.List<PointF> { point1, point2 }))
                    {
                        this.AreaPath.AddLine(point1, point2);
                        // CloseFigure makes each segment a figure of its own, so the path does not
                        // join the move to the target level.
                        this.AreaPath.CloseFigure();
                        this.AreaPath.AddLine(left, right);
                        this.AreaPath.CloseFigure();
                    }
                });
                this.AddGripElement();
            }
        }
    }
}
