/*
 * Draws a filled arrow symbol at a single anchor, pointing in one of eight directions. DrawBase
 * builds the arrow outline around the origin, scaled by BaseLineWidth, and passes it to a callback
 * together with the screen anchor and a rotation angle. Draw fills the outline through a
 * translated and rotated Graphics, while AddDrawElement adds it to the hit area path and applies
 * the same translation and rotation with a matrix. The arrow type also picks the cursor shown for
 * the symbol.
 */
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Markers.View.Charting.Drawings
{
    public class ArrowSymbol : Symbol
    {
        public ArrowType ArrowType { get; protected set; }

        public ArrowSymbol(ChartPanel host, AnchorPoint startPoint, ArrowType arrowType)
            : base(host, startPoint)
        {
            this.ArrowType = arrowType;
            // BaseLineWidth acts as the arrow's length in pixels: the outline is 12 units long,
            // and AddPoint scales each unit by BaseLineWidth / 12.
            this.BaseLineWidth = 20;
            this.SetCursor();
        }

        protected void DrawBase(System.Action<List<PointF>, PointF, float> action)
        {
            // An arrow needs exactly one anchor, and that anchor must not lie before the axis's
            // first value; otherwise nothing is drawn.
            if (this.points.Count != 1 || this.points.Any(d => !this.IsAnchorable(d.X)))
            {
                return;
            }

            var P1 = this.Host.Adjust(this.points[0]);
            var pointList = new List<PointF>();
            // The tip sits at the origin and the shaft extends along +x, so the unrotated arrow
            // points left. The head spans x 0–5 with half-width 5, and the shaft spans x 5–12 with
            // half-width 2; with BaseLineWidth 20, (12, 2) becomes about (20, 3.33).
            this.AddPoint(pointList, 0, 0);
            this.AddPoint(pointList, 5, -5);
            this.AddPoint(pointList, 5, -2);
            this.AddPoint(pointList, 12, -2);
            this.AddPoint(pointList, 12, 2);
            this.AddPoint(pointList, 5, 2);
            this.AddPoint(pointList, 5, 5);

            var angle = this.SetAngle();
            action.Invoke(pointList, P1, angle);
        }

        public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            base.Draw(g, reason);

            this.DrawBase(
                (pointList, point, angle) =>
                {
                    // Translating before rotating turns the arrow about its tip, which lies on the
                    // anchor; ResetTransform afterwards leaves the Graphics with the identity
                    // transform.
                    g.TranslateTransform(point.X, point.Y);
                    g.RotateTransform(angle);
                    g.FillPolygon(this.Pen.Brush, pointList.ToArray());
                    g.ResetTransform();
                });
        }

        protected override void AddDrawElement()
        {
            if (this.AreaPath != null)
            {
                this.DrawBase(
                    (pointList, point, angle) =>
                    {
                        this.AreaPath.AddPolygon(pointList.ToArray());
                        this.AreaPath.CloseFigure();

                        using (var matrix = new Matrix())
                        {
                            // Matrix operations prepend by default, so the rotation applies first
                            // and the translation second, matching the Graphics transform used in
                            // Draw.
                            matrix.Translate(point.X, point.Y);
                            matrix.Rotate(angle);
                            this.AreaPath.Transform(matrix);
                        }
                    });
            }
        }

        private float SetAngle()
        {
            // Angles are clockwise degrees on screen because y grows downward, so 90 turns the
            // left-pointing outline to point up; Left, and any unlisted type, keeps 0.
            var angle = 0f;
            switch (this.ArrowType)
            {
                case ArrowType.LeftUp:
                    angle = 45;
                    break;
                case ArrowType.Up:
                    angle = 90;
                    break;
                case ArrowType.RightUp:
                    angle = 135;
                    break;
                case ArrowType.Right:
                    angle = 180;
                    break;
                case ArrowType.RightDown:
                    angle = -135;
                    break;
                case ArrowType.Down:
                    angle = -90;
                    break;
                case ArrowType.LeftDown:
                    angle = -45;
                    break;
            }

            return angle;
        }

        private void AddPoint(List<PointF> pointList, float x, float y)
        {
            pointList.Add(new PointF((x * BaseLineWidth) / 12, (y * BaseLineWidth) / 12));
        }

        private void SetCursor()
        {
            switch (this.ArrowType)
            {
                case ArrowType.Left:
                    this.DefaultCursor = ChartCursors.ArrowLeft;
                    break;
                case ArrowType.LeftUp:
                    this.DefaultCursor = ChartCursors.ArrowLeftUp;
                    break;
                case ArrowType.Up:
                    this.DefaultCursor = ChartCursors.ArrowUp;
                    break;
                case ArrowType.RightUp:
                    this.DefaultCursor = ChartCursors.ArrowRightUp;
                    break;
                case ArrowType.Right:
                    this.DefaultCursor = ChartCursors.ArrowRight;
                    break;
                case ArrowType.RightDown:
                    this.DefaultCursor = ChartCursors.ArrowRightDown;
                    break;
                case ArrowType.Down:
                    this.DefaultCursor = ChartCursors.ArrowDown;
                    break;
                case ArrowType.LeftDown:
                    this.DefaultCursor = ChartCursors.ArrowLeftDown;
                    break;
            }
        }
    }
}
