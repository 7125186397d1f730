using System.Linq;
using System.Windows.Input;
using Markers.View.Charting.Panels;
using Markers.View.Charting.UserControls;

namespace Markers.View.Charting.Drawings
{
    /// <summary>
    /// Base of the drawings placed by one click on a single anchor point (horizontal and vertical
    /// lines, level sets, time lines). They keep the one required anchor of ChartDrawing, so setup
    /// ends with the first click, and ChartDrawing moves the whole drawing even when the grip is
    /// grabbed.
    /// </summary>
    public abstract class SingleClickDrawing : ChartDrawing
    {
        protected SingleClickDrawing(ChartPanel host, AnchorPoint startPoint, Cursor defaultCursor)
            : base(host, startPoint, defaultCursor)
        {
            var drawingDefaultSettings = DefaultSettings.Instance.ChartDrawingsDefaultSettings.FirstOrDefault(c => c.Type == this.ToDrawingType());
            if (drawingDefaultSettings != null)
            {
                this.BaseLineWidth = drawingDefaultSettings.BaseLineWidth;
                this.Color = drawingDefaultSettings.Color;
            }
        }
    }
}
