/*
 * Base for chart series drawn on a ChartPanel. It reads bar data through the host's main axis and
 * keeps a legend list that derived classes fill in InitLegend and refresh in UpdateLegend. It also
 * asks them for the overall and visible Y extents.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using Markers.Compatibility.Charting;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;
using System.Windows;

namespace Markers.View.Charting.Series
{
    public abstract class Series : ChartElement
    {
        /// <summary>
        /// This is null whenever the host has no main axis, so callers must check it before
        /// counting or indexing.
        /// </summary>
        internal OrderedStockDataCollection ItemsSource
        {
            get
            {
                return Host.MainAxis == null ? null : Host.MainAxis.ChartingSource;
            }
        }
        protected List<LegendItem> legendItems = new List<LegendItem>();
        public IEnumerable<LegendItem> LegendItems
        {
            get
            {
                return this.legendItems;
            }
        }

        /// <summary>
        /// An explicit color wins. Otherwise the application resource for the default series color
        /// is used, and red when that resource cannot be found.
        /// </summary>
        public Series(ChartPanel host, SolidColorBrush color = null) : base(host)
        {
            object resource = Application.Current.TryFindResource(UILabelFormats.SeriesDefaultColor);
            this.Color = color == null ? new SolidColorBrush(resource == null ? Colors.Red : (Color)resource) : color;
            // This is a virtual call from the base constructor, so a derived InitLegend runs
            // before the derived constructor body. At that point only field initializers have run.
            InitLegend();
        }

        /// <param name="valueX">The 'x' coordinate.</param>
        internal abstract void UpdateLegend(int valueX);
        protected abstract void InitLegend();
        /// <summary>
        /// Series ignore mouse input; these overrides do nothing.
        /// </summary>
        public override void OnMouseMove(MouseEventArgs e) { }
        public override void OnMouseDown(MouseEventArgs e) { }
        public override void OnMouseUp(MouseButtonEventArgs e) { }
        public override void OnMouseLeave(MouseEventArgs e) { }
        public override void OnMouseEnter(MouseEventArgs e) { }
        public abstract decimal GetMinYValue();
        public abstract decimal GetMaxYValue();
        public abstract double GetVisibleMinYValue();
        public abstract double GetVisibleMaxYValue();
    }
}
