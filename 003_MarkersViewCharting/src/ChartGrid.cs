using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Markers.View.Charting.Axes;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.UserControls;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace Markers.View.Charting
{
    /// <summary>
    /// The grid of a chart panel: lines at the grid positions of the main axis (vertical) and of
    /// the secondary axis (horizontal), and optionally coloured lanes between the horizontal lines,
    /// alternating BackgroundColor and BackgroundColorAlt or blending from one into the other.
    /// Setting a property does not redraw; RequestRedraw does.
    /// </summary>
    public class ChartGrid
    {
        public readonly ChartPanel Host;

        public float LineWidth { get; set; }

        public bool IsGridEnabled { get; set; }

        public bool IsColorLanesEnabled { get; set; }

        public bool IsColorTransitionEnabled { get; set; }

        public Color Color { get; set; }

        public Color BackgroundColor { get; set; }

        public Color BackgroundColorAlt { get; set; }

        public DashStyle DashStyle { get; set; }

        /// <summary>
        /// The settings start from the application defaults; a colour missing there (null after a
        /// restore) falls back to the built-in default.
        /// </summary>
        public ChartGrid(ChartPanel host)
        {
            Host = host;

            var defaults = DefaultSettings.Instance;
            LineWidth = defaults.ChartGridWidth;
            IsGridEnabled = defaults.IsVisibleChartGrid;
            Color = ColorOf(defaults.ChartGridColor, Color.LightGray);
            DashStyle = defaults.ChartGridDashStyle.ToDrawingDashStyle();
            IsColorLanesEnabled = defaults.IsColorLanesEnabled;
            IsColorTransitionEnabled = defaults.IsLanesTransitionEnabled;
            BackgroundColor = ColorOf(defaults.LanesColor1, Color.Gainsboro);
            BackgroundColorAlt = ColorOf(defaults.LanesColor2, Color.White);
        }

        private static Color ColorOf(SolidColorBrush brush, Color fallback)
        {
            return brush == null ? fallback : brush.Color.ToDrawingColor();
        }

        /// <summary>
        /// Takes over every setting of the other grid.
        /// </summary>
        public void Copy(ChartGrid source)
        {
            LineWidth = source.LineWidth;
            IsGridEnabled = source.IsGridEnabled;
            IsColorLanesEnabled = source.IsColorLanesEnabled;
            IsColorTransitionEnabled = source.IsColorTransitionEnabled;
            Color = source.Color;
            BackgroundColor = source.BackgroundColor;
            BackgroundColorAlt = source.BackgroundColorAlt;
            DashStyle = source.DashStyle;
        }

        public void RequestRedraw()
        {
            Host.DrawAll(UpdateReason.PlotAreaInvalidated);
        }

        /// <summary>
        /// Draws the lanes, then the lines, clipped to the host's plot rectangle.
        /// </summary>
        public void Draw(Graphics g)
        {
            RectangleF plotRect = Host.PlotRect;
            if (plotRect.Width <= 0 || plotRect.Height <= 0)
                return;

            List<GridLine> horizontals = Host.SecondaryAxis == null
                ? new List<GridLine>()
                : Host.SecondaryAxis.GridlinePositions.OrderBy(l => l.Position).ToList();

            GraphicsState state = g.Save();
            g.SetClip(plotRect);

            if (IsColorLanesEnabled)
                DrawLanes(g, plotRect, horizontals);

            if (IsGridEnabled && LineWidth > 0)
            {
                using (var pen = new Pen(Color, LineWidth) { DashStyle = DashStyle })
                {
                    if (Host.MainAxis != null)
                    {
                        foreach (GridLine line in Host.MainAxis.GridlinePositions)
                            g.DrawLine(pen, line.Position, plotRect.Top, line.Position, plotRect.Bottom);
                    }
                    foreach (GridLine line in horizontals)
                        g.DrawLine(pen, plotRect.Left, line.Position, plotRect.Right, line.Position);
                }
            }

            g.Restore(state);
        }

        /// <summary>
        /// The lanes lie between the horizontal lines (top to bottom). A lane's colour follows the
        /// value of the line above it (value / step even or odd), so the colours stay with the
        /// values when the axis scrolls. With the transition on, each lane blends from its colour
        /// into the other one, the neighbour starting where it ends; the partial lanes at the top
        /// and bottom use the height of the nearest full lane.
        /// </summary>
        private void DrawLanes(Graphics g, RectangleF plotRect, List<GridLine> lines)
        {
            if (lines.Count < 2)
            {
                using (var brush = new SolidBrush(BackgroundColor))
                    g.FillRectangle(brush, plotRect);
                return;
            }

            float step = Math.Abs(lines[1].YValue - lines[0].YValue);
            float firstHeight = lines[1].Position - lines[0].Position;
            float lastHeight = lines[lines.Count - 1].Position - lines[lines.Count - 2].Position;

            for (int i = 0; i <= lines.Count; i++)
            {
                float top = i == 0 ? plotRect.Top : lines[i - 1].Position;
                float bottom = i == lines.Count ? plotRect.Bottom : lines[i].Position;
                if (bottom <= top)
                    continue;

                // The lane above the first line takes the opposite parity of the lane below it;
                // without values the lanes simply alternate.
                GridLine upper = i == 0 ? lines[0] : lines[i - 1];
                bool even = step > 0 ? ((long)Math.Round(upper.YValue / step) & 1) == 0 : i % 2 == 1;
                if (i == 0 && step > 0)
                    even = !even;

                Color first = even ? BackgroundColor : BackgroundColorAlt;
                Color second = even ? BackgroundColorAlt : BackgroundColor;
                RectangleF lane = new RectangleF(plotRect.Left, top, plotRect.Width, bottom - top);

                if (IsColorTransitionEnabled)
                {
                    RectangleF span = lane;
                    if (i == 0)
                        span = new RectangleF(plotRect.Left, bottom - firstHeight, plotRect.Width, firstHeight);
                    else if (i == lines.Count)
                        span = new RectangleF(plotRect.Left, top, plotRect.Width, lastHeight);

                    if (span.Height > 0)
                    {
                        using (var brush = new LinearGradientBrush(span, first, second, LinearGradientMode.Vertical))
                        {
                            brush.WrapMode = WrapMode.TileFlipXY;
                            g.FillRectangle(brush, lane);
                        }
                        continue;
                    }
                }

                using (var brush = new SolidBrush(first))
                    g.FillRectangle(brush, lane);
            }
        }
    }
}
