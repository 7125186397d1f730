// Stands in for LinearAxis of the WPF Toolkit's System.Windows.Controls.DataVisualization.Toolkit.
using System;

namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>
    /// A numeric axis whose range follows the data.
    /// </summary>
    public class LinearAxis : Axis
    {
        /// <summary>
        /// The step between two labels for the given plot size: a round step (1, 2 or 5 times a
        /// power of ten) giving about one label per 60 pixels across or per 30 pixels upwards.
        /// </summary>
        protected virtual double CalculateActualInterval(Size availableSize)
        {
            double range = ActualMaximum - ActualMinimum;
            if (range <= 0)
            {
                return 1;
            }

            double length = Orientation == AxisOrientation.Y ? availableSize.Height / 30 : availableSize.Width / 60;
            double rough = range / Math.Max(1, Math.Floor(length));
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(rough)));
            foreach (double step in new[] { 1d, 2d, 5d })
            {
                if (step * magnitude >= rough)
                {
                    return step * magnitude;
                }
            }
            return 10 * magnitude;
        }

        internal double GetActualInterval(Size availableSize)
        {
            return CalculateActualInterval(availableSize);
        }
    }
}
