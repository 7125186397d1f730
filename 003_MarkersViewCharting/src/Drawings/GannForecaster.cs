/*
 * Draws a Gann forecast from a two-point base line: the line itself plus seven full-height dashed
 * verticals. Each vertical sits at point2's X plus the base line's horizontal span divided by a
 * fraction from 0.125 to 0.875. DrawVerticalLineBase does the placement and viewport check and
 * hands each line to a callback. Drawing, hit testing, group selection and the hit-area path
 * therefore share the same positions.
 */
namespace Markers.View.Charting.Drawings
{
    using Markers.View.Charting.Panels;
    using Markers.View.Charting.Resources;
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
      
	public class GannForecaster : BaseLine
    {
        public GannForecaster(ChartPanel host, AnchorPoint startPoint)
            : base(host, startPoint)
        {
            DefaultCursor = ChartCursors.GannForecaster;
        }

        public override void Draw(System.Drawing.Graphics g, UpdateReason reason)
        {
            ReleaseResources();
            DrawBase((point2, point) =>
                {
                    // When both points coincide only the grips are drawn.
                    if (point != point2)
                    {
                        g.DrawLine(Pen, point, point2);
                        float xDiff = point.X - point2.X;
                        float yDiff = point2.Y - point.Y;
                        // A NaN or infinite span, or a flat base line, returns from the callback
                        // before the verticals and also before DrawGripElement, so no grips are
                        // drawn in that case.
                        if (float.IsNaN(xDiff) || float.IsNaN(yDiff) || float.IsInfinity(yDiff) || float.IsInfinity(xDiff) || yDiff == 0)
                            return;
                        // Seven steps give fractions 0.125, 0.25 and so on up to 0.875.
                        float percent = 0.125f;
                        for (int i = 0; i < 7; i++)
                        {
                            DrawVerticalLine(g, point2, xDiff, yDiff, percent);
                            percent += 0.125f;
                        }
                    }
                    DrawGripElement(g);
                });
        }

        public override void DrawHitTest(System.Drawing.Graphics g)
        {
            DrawBase((point2, point) =>
            {
                if (point != point2 && IsHitTested)
                {
                    g.DrawLine(HitTestPen, point, point2);
                    float xDiff = point.X - point2.X;
                    float yDiff = point2.Y - point.Y;
                    if (float.IsNaN(xDiff) || float.IsNaN(yDiff) || float.IsInfinity(yDiff) || float.IsInfinity(xDiff) || yDiff == 0)
                        return;
                    float percent = 0.125f;
                    for (int i = 0; i < 7; i++)
                    {
                        DrawVerticalLineHittest(g, point2, xDiff, yDiff, percent);
                        percent += 0.125f;
                    }
                }
                DrawGripElementHitTest(g);
            });
        }

        public override void DrawGroupSelection(System.Drawing.Graphics g)
        {
            DrawBase((point2, point) =>
                {
                    if (point != point2)
                    {
                        g.DrawLine(GroupSelectionPen, point, point2);
                        float xDiff = point.X - point2.X;
                        float yDiff = point2.Y - point.Y;
                        if (float.IsNaN(xDiff) || float.IsNaN(yDiff) || float.IsInfinity(yDiff) || float.IsInfinity(xDiff) || yDiff == 0)
                            return;
                        float percent = 0.125f;
                        for (int i = 0; i < 7; i++)
                        {
                            DrawVerticalLineGroupSelection(g, point2, xDiff, yDiff, percent);
                            percent += 0.125f;
                        }
                    }
                    DrawGripElementGroupSelection(g);
                });
        }

        private void DrawVerticalLineBase(float percent, PointF point, float w, float h, Action<PointF, PointF> action)
        {
            // h cancels, so x = point.X + w / percent. With w = 40, 0.125 gives +320, 0.5 gives
            // +80 and 0.875 about +45.7. The verticals lie beyond the base line's far end, farther
            // out for smaller fractions, and those outside the primary viewport are skipped.
            float x = point.X + (w / (h * percent)) * h;
            if (IsInPrimaryViewport(x))
            {
                PointF p1 = new PointF(x, Host.PlotRect.Top);
                PointF p2 = new PointF(x, Host.PlotRect.Bottom);
                action(p1, p2);
            }
        }

        private void DrawVerticalLine(Graphics g, PointF point, float w, float h, float percent)
        {
            DrawVerticalLineBase(percent, point, w, h, (p1, p2) =>
                {
                    // A dashed copy of Pen is made for each vertical, so the base line keeps the
                    // solid pen.
                    Pen p = new Pen(Pen.Brush, Pen.Width);
                    p.DashStyle = DashStyle.Dash;
                    g.DrawLine(p, p1, p2);
                });
        }

        private void DrawVerticalLineHittest(Graphics g, PointF point, float w, float h, float percent)
        {
            DrawVerticalLineBase(percent, point, w, h, (p1, p2) => g.DrawLine(HitTestPen, p1, p2));
        }

        private void DrawVerticalLineGroupSelection(Graphics g, PointF point, float w, float h, float percent)
        {
            DrawVerticalLineBase(percent, point, w, h, (p1, p2) => g.DrawLine(GroupSelectionPen, p1, p2));
        }

        private void AddVerticalLine(PointF point, float w, float h, float percent)
        {
            DrawVerticalLineBase(percent, point, w, h, (p1, p2) =>
            {
                AreaPath.AddLine(p1, p2);
                AreaPath.CloseFigure();
            });
        }

        protected override void AddDrawElement()
        {
            if (AreaPath == null)
                return;

            // Builds the hit area from the base line, the same verticals and the grips. Here only
            // a NaN span stops the verticals, and that return also skips AddGripElement.
            DrawBase((point2, point) =>
                {
                    if (point != point2)
                    {
                        AreaPath.AddLine(point, point2);
                        AreaPath.CloseFigure();
                        float xDiff = point.X - point2.X;
                        float yDiff = point2.Y - point.Y;
                        if (float.IsNaN(xDiff) || float.IsNaN(yDiff))
                            return;
                        float percent = 0.125f;
                        for (int i = 0; i < 7; i++)
                        {
                            AddVerticalLine(point2, xDiff, yDiff, percent);
                            percent += 0.125f;
                        }
                    }
                    AddGripElement();
                });
        }
    }
}
