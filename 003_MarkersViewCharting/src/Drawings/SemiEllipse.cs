using System;
using System.Drawing;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;

namespace Markers.View.Charting.Drawings
{
    /// <summary>
    /// Half ellipse in the rectangle of the inherited four-corner drawing: its diameter is the
    /// edge from corner 1 (the first click) to corner 2, and its arc reaches the opposite edge.
    /// </summary>
    public class SemiEllipse : RectangleM
    {
        public SemiEllipse(ChartPanel host, AnchorPoint startPoint)
            : base(host, startPoint)
        {
            DefaultCursor = ChartCursors.SemiEllipse;
        }

        /// <summary>
        /// Passes the bounding box of the whole ellipse and the start angle of its half; nothing
        /// is passed while the rectangle has no width or height.
        /// </summary>
        private void DrawArcBase(Action<RectangleF, float> action)
        {
            DrawBase((point, point2, point3, point4) =>
            {
                float width = Math.Abs(point3.X - point2.X);
                float height = Math.Abs(point.Y - point2.Y);
                if (width == 0 || height == 0)
                {
                    return;
                }

                var box = new RectangleF(Math.Min(point2.X, point3.X), point2.Y - height, width, 2 * height);
                // GDI+ angles run clockwise from the right, so 180 draws the upper half and 0 the
                // lower one.
                action(box, point.Y < point2.Y ? 180f : 0f);
            });
        }

        public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            ReleaseResources();
            DrawArcBase((box, start) => g.DrawArc(Pen, box, start, 180));
            DrawBase((point, point2, point3, point4) => DrawGripElement(g));
        }

        public override void DrawHitTest(Graphics g)
        {
            if (IsHitTested)
            {
                DrawArcBase((box, start) => g.DrawArc(HitTestPen, box, start, 180));
            }

            DrawBase((point, point2, point3, point4) => DrawGripElementHitTest(g));
        }

        public override void DrawGroupSelection(Graphics g)
        {
            DrawArcBase((box, start) => g.DrawArc(GroupSelectionPen, box, start, 180));
            DrawBase((point, point2, point3, point4) => DrawGripElementGroupSelection(g));
        }

        protected override void AddDrawElement()
        {
            DrawArcBase((box, start) => AreaPath.AddArc(box, start, 180));
            DrawBase((point, point2, point3, point4) => AddGripElement());
        }
    }
}
