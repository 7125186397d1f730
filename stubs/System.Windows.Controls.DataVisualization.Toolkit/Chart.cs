// Stands in for Chart of the WPF Toolkit's System.Windows.Controls.DataVisualization.Toolkit.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>
    /// Draws its series in one plot area with a horizontal (X) and a vertical (Y) linear axis that
    /// span the data, labelled at the axes' intervals; an axis not given in Axes is a plain
    /// LinearAxis. The series are logical children, so they take the chart's DataContext.
    /// </summary>
    [ContentProperty("Series")]
    public class Chart : Control
    {
        private const double LeftMargin = 60;
        private const double RightMargin = 12;
        private const double TopMargin = 12;
        private const double BottomMargin = 24;

        private readonly Collection<Axis> axes = new Collection<Axis>();
        private readonly ObservableCollection<DataPointSeries> series = new ObservableCollection<DataPointSeries>();

        public Collection<Axis> Axes
        {
            get { return axes; }
        }

        public ObservableCollection<DataPointSeries> Series
        {
            get { return series; }
        }

        public Chart()
        {
            series.CollectionChanged += Series_CollectionChanged;
        }

        private void Series_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (DataPointSeries s in e.OldItems)
                {
                    s.Owner = null;
                    RemoveLogicalChild(s);
                }
            }
            if (e.NewItems != null)
            {
                foreach (DataPointSeries s in e.NewItems)
                {
                    s.Owner = this;
                    AddLogicalChild(s);
                }
            }
            InvalidateVisual();
        }

        protected override IEnumerator LogicalChildren
        {
            get { return series.ToList().GetEnumerator(); }
        }

        /// <summary>
        /// The plot area, axes, ticks and series are drawn straight in OnRender with fixed margins
        /// and no control template, so no title or legend appears, unlike the toolkit's Chart,
        /// which shows both from its template.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            dc.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));

            var plot = new Rect(LeftMargin, TopMargin,
                Math.Max(0, ActualWidth - LeftMargin - RightMargin), Math.Max(0, ActualHeight - TopMargin - BottomMargin));
            if (plot.Width < 1 || plot.Height < 1)
            {
                return;
            }

            var pointsBySeries = series.Select(s => s.GetPoints()).ToList();
            var all = pointsBySeries.SelectMany(p => p).ToList();

            // Only LinearAxis instances in Axes are used here and any other kind of axis is passed
            // over, whereas the toolkit's Chart also lays out category and date-time axes.
            LinearAxis xAxis = axes.OfType<LinearAxis>().FirstOrDefault(a => a.Orientation != AxisOrientation.Y) ?? new LinearAxis { Orientation = AxisOrientation.X };
            LinearAxis yAxis = axes.OfType<LinearAxis>().FirstOrDefault(a => a.Orientation == AxisOrientation.Y) ?? new LinearAxis { Orientation = AxisOrientation.Y };
            SetRange(xAxis, all.Select(p => p.X));
            SetRange(yAxis, all.Select(p => p.Y));

            var axisPen = new Pen(Brushes.Gray, 1);
            var gridPen = new Pen(Brushes.LightGray, 0.5);
            dc.DrawLine(axisPen, plot.BottomLeft, plot.BottomRight);
            dc.DrawLine(axisPen, plot.BottomLeft, plot.TopLeft);

            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            foreach (double value in Ticks(xAxis, xAxis.GetActualInterval(plot.Size)))
            {
                double x = ToScreenX(value, xAxis, plot);
                dc.DrawLine(axisPen, new Point(x, plot.Bottom), new Point(x, plot.Bottom + 4));
                var text = Label(value, pixelsPerDip);
                dc.DrawText(text, new Point(x - text.Width / 2, plot.Bottom + 5));
            }
            foreach (double value in Ticks(yAxis, yAxis.GetActualInterval(plot.Size)))
            {
                double y = ToScreenY(value, yAxis, plot);
                dc.DrawLine(gridPen, new Point(plot.Left, y), new Point(plot.Right, y));
                var text = Label(value, pixelsPerDip);
                dc.DrawText(text, new Point(plot.Left - text.Width - 5, y - text.Height / 2));
            }

            double baseLine = ToScreenY(Math.Min(Math.Max(0, yAxis.ActualMinimum), yAxis.ActualMaximum), yAxis, plot);
            dc.PushClip(new RectangleGeometry(plot));
            for (int i = 0; i < series.Count; i++)
            {
                var screenPoints = pointsBySeries[i].Select(p => new Point(ToScreenX(p.X, xAxis, plot), ToScreenY(p.Y, yAxis, plot))).ToList();
                series[i].Render(dc, screenPoints, plot, baseLine);
            }
            dc.Pop();
        }

        /// <summary>
        /// A range of zero width is widened by one on each side, so a single value sits mid-axis.
        /// </summary>
        private static void SetRange(LinearAxis axis, IEnumerable<double> values)
        {
            var list = values.ToList();
            double min = list.Count == 0 ? 0 : list.Min();
            double max = list.Count == 0 ? 1 : list.Max();
            if (max <= min)
            {
                min -= 1;
                max = min + 2;
            }
            axis.ActualMinimum = min;
            axis.ActualMaximum = max;
        }

        private static IEnumerable<double> Ticks(LinearAxis axis, double interval)
        {
            if (interval <= 0 || double.IsNaN(interval) || double.IsInfinity(interval))
            {
                yield break;
            }
            double first = Math.Ceiling(axis.ActualMinimum / interval) * interval;
            for (int i = 0; i < 200; i++)
            {
                double value = first + i * interval;
                if (value > axis.ActualMaximum + interval * 1e-9)
                {
                    yield break;
                }
                yield return value;
            }
        }

        private static double ToScreenX(double value, Axis axis, Rect plot)
        {
            return plot.Left + (value - axis.ActualMinimum) / (axis.ActualMaximum - axis.ActualMinimum) * plot.Width;
        }

        private static double ToScreenY(double value, Axis axis, Rect plot)
        {
            return plot.Bottom - (value - axis.ActualMinimum) / (axis.ActualMaximum - axis.ActualMinimum) * plot.Height;
        }

        private FormattedText Label(double value, double pixelsPerDip)
        {
            return new FormattedText(Math.Round(value, 6).ToString("G", CultureInfo.CurrentCulture), CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10, Foreground ?? Brushes.Black, pixelsPerDip);
        }
    }
}
