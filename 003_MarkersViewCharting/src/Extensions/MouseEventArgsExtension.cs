using System.Windows;
using System.Windows.Input;

namespace Markers.View.Charting.Extensions
{
    public static class MouseEventArgsExtension
    {
        /// <summary>
        /// The mouse position relative to the element, in the pixels of the layer bitmaps: the
        /// device-independent position multiplied by the layer's scale (bitmap DPI / 96).
        /// </summary>
        public static Point GetPositionScaleTransform(this MouseEventArgs e, IInputElement relativeTo, float scaleTransform)
        {
            Point p = e.GetPosition(relativeTo);
            return new Point(p.X * scaleTransform, p.Y * scaleTransform);
        }
    }
}
