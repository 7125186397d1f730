// Stands in for AxisOrientation of the WPF Toolkit's System.Windows.Controls.DataVisualization.Toolkit.
namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>
    /// Which direction an axis of a <see cref="Chart"/> runs: X is horizontal, Y vertical.
    /// </summary>
    public enum AxisOrientation
    {
        None,
        X,
        Y
    }
}
