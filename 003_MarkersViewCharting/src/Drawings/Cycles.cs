/*
 * Draws a cycle marker, a row of evenly spaced vertical lines. The gap between lines is the
 * horizontal distance between the two anchors, and the lines repeat from the leftmost anchor to
 * the plot's right edge. A half circle spans each gap, and in Draw each line is labelled with a
 * running count of bars. Draw, DrawHitTest, DrawGroupSelection and AddDrawElement all work inside
 * a DrawBase callback that receives the two anchors in screen coordinates. GetXParam supplies the
 * start X, the pixel spacing and the bar count for the drawing variants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Markers.View.Charting.Panels;
using System.Drawing;
using Markers.View.Charting.Resources;

namespace Markers.View.Charting.Drawings
{
    public class Cycles : BaseLine
    {
        public Cycles(ChartPanel host, AnchorPoint startPoint)
            : base(host, startPoint)
        {
            DefaultCursor = ChartCursors.Cycles;
        }

        public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            ReleaseResources();

            DrawBase(((point1, point2) =>
            {
                float xMin;
                int xValue;

                // The names are swapped here. GetXParam returns the leftmost X and writes the
                // spacing into the argument named xMin. The drawing methods take them back in the
                // order (start, spacing), so their parameters receive the right values.
                float xDiff = GetXParam(point1, point2, out xMin, out xValue);

                DrawCyles(g, xDiff, xMin, xValue, point1.Y, point2.Y);
            }));

            DrawGripElement(g);
        }

        public override void DrawHitTest(Graphics g)
        {
            DrawBase(((point1, point2) =>
            {
                float xMin;
                int xValue;

                float xDiff = GetXParam(point1, point2, out xMin, out xValue);

                DrawCylesHittest(g, xDiff, xMin, xValue, point1.Y, point2.Y);
            }));

            DrawGripElementHitTest(g);
        }

        public override void DrawGroupSelection(Graphics g)
        {
            DrawBase(((point1, point2) =>
            {
                float xMin;
                int xValue;

                float xDiff = GetXParam(point1, point2, out xMin, out xValue);

                DrawCylesGroupSelection(g, xDiff, xMin, xValue, point1.Y, point2.Y);
            }));

            DrawGripElementGroupSelection(g);
        }

        /// <summary>
        /// Starting at the left anchor, draws a vertical line from y1 to y2 every xDiff pixels
        /// until the plot's right edge, with a half circle over each gap and a bar-count label at
        /// each line. Example: anchors at X 100 and 140 that are 5 bars apart give lines at 100,
        /// 140, 180 and so on, labelled 0, 5, 10 and so on.
        /// </summary>
        private void DrawCyles(Graphics g, float xMin, float xDiff, int xValueDiff, float y1, float y2)
        {
            float tmpXDiff = xMin;

            int broj = 0;

            while (tmpXDiff < Host.PlotRect.Right)
            {
                g.DrawLine(Pen, new PointF(tmpXDiff, y1), new PointF(tmpXDiff, y2));

                // A spacing under one pixel stops after the first line. With zero spacing tmpXDiff
                // would never advance and the loop would not end.
                if (xDiff < 1)
                {
                    return;
                }

                SizeF size = new SizeF(xDiff, xDiff);
                // The square has side xDiff and is centred vertically on y1, so the arc's chord
                // runs from this line to the next one.
                RectangleF rect = new RectangleF(new PointF(tmpXDiff, y1 - xDiff / 2), size);

                PointF textStart, retTextEnd;

                // Screen Y grows downwards. When y2 is above y1, the arc sweeps from 180° through
                // 270° and bulges upwards. Otherwise it sweeps from 0° through 90° and bulges
                // downwards, toward the second anchor's side.
                if (y1 >= y2)
                {
                    g.DrawArc(Pen, rect, 180, 180);
                    textStart = new PointF(tmpXDiff, y1);
                    retTextEnd = new PointF(tmpXDiff + xDiff, y1);
                }
                else
                {
                    g.DrawArc(Pen, rect, 0, 180);
                    retTextEnd = new PointF(tmpXDiff, y1);
                    textStart = new PointF(tmpXDiff + xDiff, y1);
                }

                string s = broj.ToString();

                Font f = new Font("Verdana", 11f, GraphicsUnit.Pixel);

                size = g.MeasureString(s, f);

                float svWidth = size.Width, svHeight = size.Height;

                PointF resText;

                // Both branches centre the label on the current line at y1. It sits 3 pixels below
                // y1 when the arc goes up, and its full height plus 3 pixels above y1 when the arc
                // goes down, so it stays on the side away from the arc.
                if (y1 >= y2)
                {
                    resText = new PointF(textStart.X - svWidth / 2, textStart.Y + 3);
                }
                else
                {
                    resText = new PointF(retTextEnd.X - svWidth / 2, retTextEnd.Y - svHeight - 3);
                }

                g.DrawString(s, f, Pen.Brush, resText);

                // Labels grow by the bar count between the anchors at each step.
                broj += xValueDiff;
                tmpXDiff += xDiff;
            }
        }

        /// <summary>
        /// Draws the same lines and arcs as DrawCyles, without labels, with HitTestPen and only
        /// while IsHitTested. The loop and its stop on a spacing under one pixel still run.
        /// </summary>
        private void DrawCylesHittest(Graphics g, float xMin, float xDiff, int xValueDiff, float y1, float y2)
        {
            float tmpXDiff = xMin;

            int broj = 0;


            while (tmpXDiff < Host.PlotRect.Right)
            {
                if (IsHitTested)
                {

                    g.DrawLine(HitTestPen, new PointF(tmpXDiff, y1), new PointF(tmpXDiff, y2));
                }

                if (xDiff < 1)
                {
                    return;
                }

                SizeF size = new SizeF(xDiff, xDiff);
                RectangleF rect = new RectangleF(new PointF(tmpXDiff, y1 - xDiff / 2), size);


                if (y1 >= y2)
                {
                    if (IsHitTested)
                    {

                        g.DrawArc(HitTestPen, rect, 180, 180);
                    }
                }
                else
                {

                    if (IsHitTested)
                    {

                        g.DrawArc(HitTestPen, rect, 0, 180);
                    }
                }


                broj += xValueDiff;
                tmpXDiff += xDiff;
            }
        }

        /// <summary>
        /// The group-selection variant draws with GroupSelectionPen and without labels.
        /// </summary>
        private void DrawCylesGroupSelection(Graphics g, float xMin, float xDiff, int xValueDiff, float y1, float y2)
        {
            float tmpXDiff = xMin;

            int broj = 0;

            while (tmpXDiff < Host.PlotRect.Right)
            {
                if (IsHitTested)
                {
                    g.DrawLine(GroupSelectionPen, new PointF(tmpXDiff, y1), new PointF(tmpXDiff, y2));
                }


                if (xDiff < 1)
                {
                    return;
                }

                SizeF size = new SizeF(xDiff, xDiff);
                RectangleF rect = new RectangleF(new PointF(tmpXDiff, y1 - xDiff / 2), size);

                if (y1 >= y2)
                {
                    g.DrawArc(GroupSelectionPen, rect, 180, 180);

                }
                else
                {
                    g.DrawArc(GroupSelectionPen, rect, 0, 180);
                }

                broj += xValueDiff;
                tmpXDiff += xDiff;
            }
        }

        private float GetXParam(PointF point1, PointF point2, out float xDiff, out int xValueDiff)
        {
            // Gets both anchors' bar indices from the axis. A negative index is made non-negative
            // with ~, so -4 becomes 3.
            int i = Host.MainAxis.GetIndexOfValue(points[1].X);
            int element;
            if (i < 0)
            {
                element = ~i;
            }
            else
            {
                element = i;
            }

            int i1 = Host.MainAxis.GetIndexOfValue(points[0].X);
            int element1;
            if (i1 < 0)
            {
                element1 = ~i1;
            }
            else
            {
                element1 = i1;
            }

            xValueDiff = Math.Abs(element - element1);
            xDiff = Math.Abs(point1.X - point2.X);
            return Math.Min(point1.X, point2.X);
        }

        /// <summary>
        /// Builds AreaPath from the same lines and arcs, without labels. Here the bar count comes
        /// from Host.GetValuePoint instead of GetXParam, coincident points add nothing, and grips
        /// are added whenever AreaPath exists.
        /// </summary>
        protected override void AddDrawElement()
        {
            if (this.AreaPath != null)
            {
                DrawBase((point1, point2) =>
                {

                    if (ContainsDistinctPoints(new List<PointF>() { point1, point2 }))
                    {
                        int tmpIndex1 = (int)Host.GetValuePoint(point1.X, 0).X;
                        int tmpIndex2 = (int)Host.GetValuePoint(point2.X, 0).X;
                        int razlika = Math.Abs(tmpIndex1 - tmpIndex2);

                        float xDiff = Math.Abs(point1.X - point2.X);
                        float xMin = Math.Min(point1.X, point2.X);

                        AddCyles(xMin, xDiff, razlika, point1.Y, point2.Y);
                    }
                });

                AddGripElement();
            }
        }

        private void AddCyles(float xMin, float xDiff, int xValueDiff, float y1, float y2)
        {
            float tmpXDiff = xMin;

            int broj = 0;

            while (tmpXDiff < Host.PlotRect.Right)
            {
                this.AreaPath.AddLine(new PointF(tmpXDiff, y1), new PointF(tmpXDiff, y2));
                // Ends the line's figure, so the arc that follows starts a new figure and is not
                // joined to the line's end at y2.
                this.AreaPath.CloseFigure();

                if (xDiff < 1)
                {
                    return;
                }

                SizeF size = new SizeF(xDiff, xDiff);
                RectangleF rect = new RectangleF(new PointF(tmpXDiff, y1 - xDiff / 2), size);

                this.AreaPath.AddArc(rect, y1 >= y2 ? 180 : 0, 180);

                broj += xValueDiff;
                tmpXDiff += xDiff;
            }
        }
    }
}
