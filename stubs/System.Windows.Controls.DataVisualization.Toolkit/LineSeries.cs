// Stands in for LineSeries of the WPF Toolkit's System.Windows.Controls.DataVisualization.Toolkit.
using System.Collections.Generic;
using System.Windows.Media;

namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>
    /// Joins the points of its items with a line in the series' Foreground and marks each point
    /// with a small dot.
    /// </summary>
    public class LineSeries : DataPointSeries
    {
        internal override void Render(DrawingContext dc, IList<Point> screenPoints, Rect plotArea, double baseLine)
        {
            Brush brush = Foreground ?? Brushes.SteelBlue;
            var pen = new Pen(brush, 1.5);
            for (int i = 1; i < screenPoints.Count; i++)
            {
                dc.DrawLine(pen, screenPoints[i - 1], screenPoints[i]);
            }
            foreach (Point p in screenPoints)
            {
                dc.DrawEllipse(brush, null, p, 2.5, 2.5);
            }
        }
    }
}
