/*
 * Draws a four-corner outline supplied by the base DrawBase callback and divides it with three
 * horizontal and three vertical lines at 0.25, 0.5 and 0.75. Fractions are labelled on the left
 * and prices on the right. Draw, DrawHitTest and DrawGroupSelection share DrawLines with different
 * pens, and the label helpers compare the pen with Pen, so only the normal pass writes text.
 * AddDrawElement builds the grid into AreaPath and then adds the outline and grips.
 */
using System;
using System.Drawing;
using Markers.View.Charting.Drawings;
using Markers.View.Charting.Resources;
using Markers.View.Charting.Panels;
using System.Collections.Generic;

namespace Markers.View.Charting.Drawings
{
    public class GannSquare : RectangleM
    {
        public GannSquare(ChartPanel host, AnchorPoint startPoint)
            : base(host, startPoint)
        {
            DefaultCursor = ChartCursors.GannSquare;
        }

        /// <summary>
        ///     Draw the DrawElement object
        /// </summary>
        /// <param name="g"></param>
        /// <param name="reason"></param>
        public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            ReleaseResources();

            // The corners arrive in outline order. The helpers read point 0 to point 1 as the
            // vertical span, points 0 and 2 as the horizontal extent, and points 3 and 2 as the
            // ends of each vertical line.
            DrawBase((point, point1, point2, point3) =>
            {
                var pointList = new List<PointF>{ point, point1, point2, point3 };
                DrawPolyLine(g, Pen, pointList);
                // The levels at points 3 and 2 get the fraction labels 0 and 1 and a price each;
                // the inner levels are labelled by DrawHorizLine.
                DrawVertPercent(pointList, 0, g, pointList[3]);
                DrawVertPercent(pointList, 1, g, pointList[2]);
                DrawPrice(pointList, g, pointList[3]);
                DrawPrice(pointList, g, pointList[2]);
                DrawLines(g, Pen, pointList);
                DrawGripElement(g);
            });
        }

        /// <summary>
        ///     Draw this dow DrawElement object when hit test is on.
        /// </summary>
        /// <param name="g"></param>
        public override void DrawHitTest(Graphics g)
        {
            DrawBase((point, point1, point2, point3) =>
            {
                // Outline and grid appear only while hit-tested, but grip handles are drawn on
                // every hit-test pass.
                if (IsHitTested)
                {
                    var pointList = new List<PointF>{ point, point1, point2, point3 };
                    DrawPolyLine(g, HitTestPen, pointList);
                    DrawLines(g, HitTestPen, pointList);
                }

                DrawGripElementHitTest(g);
            });
        }

        /// <summary>
        ///     Draw this dow DrawElement object when group selection is on
        /// </summary>
        /// <param name="g"></param>
        public override void DrawGroupSelection(Graphics g)
        {
            DrawBase((point, point1, point2, point3) =>
            {
                var pointList = new List<PointF>{ point, point1, point2, point3 };
                DrawPolyLine(g, GroupSelectionPen, pointList);
                DrawLines(g, GroupSelectionPen, pointList);
                DrawGripElementGroupSelection(g);
            });
        }

        private void DrawLines(Graphics g, Pen drawPen, List<PointF> pointList)
        {
            DrawHorizLine(pointList, g, drawPen, 0.25f);
            DrawHorizLine(pointList, g, drawPen, 0.5f);
            DrawHorizLine(pointList, g, drawPen, 0.75f);

            DrawVertLine(pointList, g, drawPen, 0.25f);
            DrawVertLine(pointList, g, drawPen, 0.5f);
            DrawVertLine(pointList, g, drawPen, 0.75f);
        }

        /// <summary>
        /// y is interpolated from point 0's Y toward point 1's Y, so 100 and 200 at 0.25 give 125.
        /// The line spans from point 0's X to point 2's X.
        /// </summary>
        private void DrawHorizLine(List<PointF> pointList, Graphics g, Pen drawPen, float percent)
        {
            var y = pointList[0].Y + (pointList[1].Y - pointList[0].Y) * percent;
            var point1 = new PointF(pointList[0].X, y);
            var point2 = new PointF(pointList[2].X, y);
            DrawLine(g, drawPen, point1, point2);
            // This is a reference comparison with Pen: the hit-test and group-selection passes
            // hand in other pens, so they draw no labels.
            if (Pen == drawPen)
            {
                DrawVertPercent(pointList, percent, g, point1);
                DrawPrice(pointList, g, point1);
            }
        }

        /// <summary>
        /// Writes the fraction 5 px left of the leftmost of points 0 and 2, centred vertically on
        /// point1. float.ToString uses the current culture, so the decimal separator follows it.
        /// </summary>
        private void DrawVertPercent(List<PointF> pointList, float percent, Graphics g, PointF point1)
        {
            var percentStr = percent.ToString();
            var font = new Font("Verdana", 11, GraphicsUnit.Pixel);
            var size = g.MeasureString(percentStr, font);
            var labelWidth = size.Width;
            var labelHeight = size.Height;
            var minX = Math.Min(pointList[0].X, pointList[2].X);
            var p = new PointF(minX - labelWidth - 5, point1.Y - (labelHeight / 2));
            g.DrawString(percentStr, font, Pen.Brush, p);
        }

        private void DrawPrice(List<PointF> pointList, Graphics g, PointF point1)
        {
            // Host.Adjust maps the screen point back to chart values, and its Y is printed with
            // two decimals 5 px right of the rightmost of points 0 and 2.
            var price = Host.Adjust(point1).Y.ToString("F2");
            var font = new Font("Verdana", 11, GraphicsUnit.Pixel);
            var size = g.MeasureString(price, font);
            var labelWidth = size.Width;
            var labelHeight = size.Height;
            var maxX = Math.Max(pointList[0].X, pointList[2].X);
            var p = new PointF(maxX + 5, point1.Y - (labelHeight / 2));
            g.DrawString(price, font, Pen.Brush, p);
        }

        private void DrawVertLine(List<PointF> pointList, Graphics g, Pen drawPen, float percent)
        {
            float x;
            // The four branches choose which end the fraction is measured from. The choice depends
            // on whether point 0 is above point 1 on screen and on which side of point 0 point 3
            // lies. With point 3 at X 300 and point 1 at X 100, 0.25 gives 250 measured from point
            // 3 and 150 measured from point 1.
            if (pointList[0].Y < pointList[1].Y)
            {
                if (pointList[3].X < pointList[0].X) // LTR
                {
                    x = pointList[3].X + (pointList[1].X - pointList[3].X) * percent;
                }
                else // RTL
                {
                    x = pointList[1].X + (pointList[3].X - pointList[1].X) * percent;
                }
            }
            else
            {
                if (pointList[3].X > pointList[0].X) // LTR
                {
                    x = pointList[3].X + (pointList[1].X - pointList[3].X) * percent;
                }
                else // RTL
                {
                    x = pointList[1].X + (pointList[3].X - pointList[1].X) * percent;
                }
            }

            // The line runs from point 3's Y to point 2's Y and is drawn with every pen. Its
            // label, centred 5 px above the higher end, is written only with Pen.
            var point1 = new PointF(x, pointList[3].Y);
            var point2 = new PointF(x, pointList[2].Y);
            DrawLine(g, drawPen, point1, point2);

            var percentStr = percent.ToString();
            var font = new Font("Verdana", 11, GraphicsUnit.Pixel);
            var size = g.MeasureString(percentStr, font);
            var labelWidth = size.Width;
            var labelHeight = size.Height;
            var minY = Math.Min(pointList[3].Y, pointList[2].Y);
            var p = new PointF(point1.X - (labelWidth / 2), minY - labelHeight - 5);
            if (Pen == drawPen)
            {
                g.DrawString(percentStr, font, Pen.Brush, p);
            }
        }

        private void DrawLine(Graphics g, Pen drawPen, PointF point1, PointF point2)
        {
            g.DrawLine(drawPen, point1, point2);
        }

        protected override void AddDrawElement()
        {
            if (AreaPath == null)
            {
                return;
            }

            DrawBase((point, point1, point2, point3) =>
            {
                var pointList = new List<PointF> { point, point1, point2, point3 };
                // The six grid lines are added only when ContainsDistinctPoints holds for the
                // corners; the outline and grips below are added either way.
                if (ContainsDistinctPoints(pointList))
                {
                    AddHorizLine(pointList, 0.25f);
                    AddHorizLine(pointList, 0.5f);
                    AddHorizLine(pointList, 0.75f);
                    AddVertLine(pointList, 0.25f);
                    AddVertLine(pointList, 0.5f);
                    AddVertLine(pointList, 0.75f);
                }
            });
            AddPolyLineElement();
            AddGripElement();
        }

        private void AddHorizLine(List<PointF> pointList, float percent)
        {
            var y = pointList[0].Y + (pointList[1].Y - pointList[0].Y) * percent;
            var point1 = new PointF(pointList[0].X, y);
            var point2 = new PointF(pointList[2].X, y);
            AreaPath.AddLine(point1, point2);
            // CloseFigure ends each segment as its own figure, so the next AddLine is not joined
            // to this one.
            AreaPath.CloseFigure();
        }

        private void AddVertLine(List<PointF> pointList, float percent)
        {
            // Measures from point 3 toward point 1, so X values 300 and 100 at 0.25 give 250.
            var x = pointList[3].X + (pointList[1].X - pointList[3].X) * percent;
            var point1 = new PointF(x, pointList[3].Y);
            var point2 = new PointF(x, pointList[2].Y);
            AreaPath.AddLine(point1, point2);
            AreaPath.CloseFigure();
        }
    }
}
