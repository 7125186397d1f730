/*
 * Holds the code-behind for a WPF user control, and defines a linear chart axis that never uses a
 * tick interval smaller than 1.
 */
using System.Windows.Controls;
using Markers.Compatibility.Charting;
using Markers.Base.Enums;
using Markers.Base;
using Markers.Persistency;

namespace Markers.View.Charting.Core.Trading
{
    public partial class PercentSequenceControl : UserControl
    {
        public PercentSequenceControl()
        {
            InitializeComponent();
        }
    }

    public class IntegerAxis : System.Windows.Controls.DataVisualization.Charting.LinearAxis
    {
        protected override double CalculateActualInterval(System.Windows.Size availableSize)
        {
            var interval= base.CalculateActualInterval(availableSize);
            // An interval of 0.25 from the base axis becomes 1, while an interval of 5 stays 5.
            return interval < 1 ? 1 : interval;
        }
    }
}
