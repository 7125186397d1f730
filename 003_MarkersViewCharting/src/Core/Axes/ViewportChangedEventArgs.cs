/*
 * Event data holding the new viewport bounds; the setters are public, so a handler can change the
 * range after creation.
 */
using System;

namespace Markers.View.Charting.Core.Axes
{
    public class ViewportChangedEventArgs : EventArgs
    {
        public float ViewportMin { get; set; }
        public float ViewportMax { get; set; }

        public ViewportChangedEventArgs(float viewportMin, float viewportMax)
        {
            ViewportMin = viewportMin;
            ViewportMax = viewportMax;
        }
    }
}
