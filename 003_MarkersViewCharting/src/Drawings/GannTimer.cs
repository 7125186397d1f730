/*
 * Draws twelve full-height vertical lines at 30-unit steps after the anchor's rounded x value on
 * the main axis. DrawBase turns the anchor into that value and hands it to each pass. Drawing,
 * hit-test, group selection and the AreaPath build repeat the same loop with a different sink, and
 * Resize does nothing.
 */
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Markers.View.Charting.Drawings;
using Markers.View.Charting.Resources;
using Markers.View.Charting.Panels;

namespace Markers.View.Charting.Drawings
{
    internal class GannTimer : SingleClickDrawing
    {
        public GannTimer(ChartPanel host, AnchorPoint startPoint)
            : base(host, startPoint, ChartCursors.GannTimer)
        {}

        protected virtual void DrawBase(System.Action<int> action)
        {
            // A point outside the anchorable range stops every pass, including the AreaPath build.
            if (points.Any(d => !IsAnchorable(d.X)))
            {
                return;
            }

            // The anchor is mapped to screen space and then to axis values through GetValuePoint,
            // and X is rounded to a whole number, so 41.6 becomes 42.
            var focusPoint = Host.Adjust(points[0]);
            var value = Host.GetValuePoint(focusPoint.X, focusPoint.Y);
            var xValue = (int) System.Math.Round(value.X, 0);
            
            action(xValue);
        }

        public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            base.Draw(g, reason);

            DrawBase(xStart =>
            {
                // Runs from xStart + 30 to xStart + 360 inclusive in steps of 30; with xStart 100
                // the lines sit at 130, 160 and so on up to 460, twelve in all.
                for (int i = xStart + 30; i <= xStart + 360; i += 30)
                {
                    // Each axis value becomes a screen X, and the line spans the plot from its top
                    // edge to its bottom edge.
                    var value = Host.MainAxis.ConvertToScreen(i);
                    var point1 = new PointF(value, Host.PlotRect.Top);
                    var point2 = new PointF(value, Host.PlotRect.Bottom);
                    g.DrawLine(this.Pen, point1, point2);
                }
            });
        }
        
        public override void DrawHitTest(Graphics g)
        {
            DrawBase(xStart =>
            {
                for (int i = xStart + 30; i <= xStart + 360; i += 30)
                {
                    var value = Host.MainAxis.ConvertToScreen(i);
                    var point1 = new PointF(value, Host.PlotRect.Top);
                    var point2 = new PointF(value, Host.PlotRect.Bottom);
                    if (IsHitTested)
                    {
                        g.DrawLine(HitTestPen, point1, point2);
                    }
                }
            });
        }

        public override void DrawGroupSelection(Graphics g)
        {
            DrawBase(xStart =>
            {
                for (int i = xStart + 30; i <= xStart + 360; i += 30)
                {
                    var value = Host.MainAxis.ConvertToScreen(i);
                    var point1 = new PointF(value, Host.PlotRect.Top);
                    var point2 = new PointF(value, Host.PlotRect.Bottom);
                    g.DrawLine(GroupSelectionPen, point1, point2);
                }
            });
        }

        protected override void AddDrawElement()
        {
            if (AreaPath == null)
            {
                return;
            }

            DrawBase(xStart =>
            {
                for (int i = xStart + 30; i <= xStart + 360; i += 30)
                {
                    var value = Host.MainAxis.ConvertToScreen(i);
                    var point1 = new PointF(value, Host.PlotRect.Top);
                    var point2 = new PointF(value, Host.PlotRect.Bottom);
                    AreaPath.AddLine(point1, point2);
                    // Each line is closed as its own figure, so the twelve segments stay separate
                    // in the path.
                    AreaPath.CloseFigure();
                }
            });
        }

        public override void Resize(AnchorPoint ap)
        {}

    }
}
