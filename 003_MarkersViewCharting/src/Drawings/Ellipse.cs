/*
 * Draws an ellipse inside a box that uses point3 and point, from the base shape's DrawBase
 * callback, as opposite corners. Draw paints it with Pen and DrawHitTest paints it only while
 * IsHitTested. DrawGroupSelection uses GroupSelectionPen, and AddDrawElement adds the ellipse to
 * AreaPath. Each of them also handles the grips inside the same callback.
 */
using System.Collections.Generic;
using Markers.View.Charting.Panels;
using System.Drawing;
using Markers.View.Charting.Resources;

namespace Markers.View.Charting.Drawings
{
    public class Ellipse : RectangleM
    {
        public Ellipse(ChartPanel host, AnchorPoint startPoint)
            : base(host, startPoint)
        {
            DefaultCursor = ChartCursors.Ellipse;
        }

        public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            ReleaseResources();

            DrawBase((point, point2, point3, point4) =>
            {
                // Example: point3 (50,40) and point (150,100) give a 100 by 60 box and an ellipse
                // centred at (100,70). point2 and point4 are not used here.
                RectangleF bounds = new RectangleF(point3.X, point3.Y, point.X - point3.X, point.Y - point3.Y);
                g.DrawEllipse(Pen, bounds);

                // The grips are drawn inside the callback, so they appear only when DrawBase runs
                // it.
                DrawGripElement(g);
            });
        }

        public override void DrawHitTest(Graphics g)
        {
            DrawBase((point, point2, point3, point4) =>
            {
                RectangleF bounds = new RectangleF(point3.X, point3.Y, point.X - point3.X, point.Y - point3.Y);
                if (IsHitTested)
                {
                    g.DrawEllipse(hitTestPen, bounds);
                }

                DrawGripElementHitTest(g);
            });
        }

        public override void DrawGroupSelection(Graphics g)
        {
            DrawBase((point, point2, point3, point4) =>
            {
                RectangleF bounds = new RectangleF(point3.X, point3.Y, point.X - point3.X, point.Y - point3.Y);
                g.DrawEllipse(GroupSelectionPen, bounds);

                DrawGripElementGroupSelection(g);
            });
        }

        protected override void AddDrawElement()
        {
            DrawBase((point, point2, point3, point4) =>
            {
                // Coincident points add no ellipse, but AddGripElement still runs.
                if (ContainsDistinctPoints(new List<PointF>() { point, point2, point3, point4 }))
                {
                    RectangleF bounds = new RectangleF(point3.X, point3.Y, point.X - point3.X, point.Y - point3.Y);
                    AreaPath.AddEllipse(bounds);
                }

                AddGripElement();
            });
        }
    }
}
