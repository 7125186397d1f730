using System.Collections.Generic;
using Markers.View.Charting.Drawings;

namespace Markers.View.Charting
{
    /// <summary>
    /// The DataContext of the selection badge: the selected element and the drawings selected
    /// together with it.
    /// </summary>
    public class MultiBadgeContext
    {
        public ChartElement ChartElement { get; set; }

        public List<ChartDrawing> ChartDrawings { get; set; }

        public MultiBadgeContext()
        {
            ChartDrawings = new List<ChartDrawing>();
        }
    }
}
