using System.Windows.Controls;
using System.Windows.Media;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Resources;

namespace Markers.View.Charting
{
    /// <summary>
    /// The Markers watermark shown in the corner of each chart group, and so on its screenshots and
    /// printouts.
    /// </summary>
    public class MarkersStamp : Image
    {
        public MarkersStamp()
        {
            Source = GraphicsResources.Watermark.ToImage().Source;
            Stretch = Stretch.None;
        }
    }
}
