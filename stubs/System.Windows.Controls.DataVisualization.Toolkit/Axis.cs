// Stands in for Axis of the WPF Toolkit's System.Windows.Controls.DataVisualization.Toolkit.
namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>
    /// An axis of a <see cref="Chart"/>. The chart sets the actual range before it draws.
    /// </summary>
    public abstract class Axis
    {
        public AxisOrientation Orientation { get; set; }

        public double ActualMinimum { get; internal set; }

        public double ActualMaximum { get; internal set; }
    }
}
