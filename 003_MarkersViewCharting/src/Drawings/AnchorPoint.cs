using System;
using Markers.Persistency;

namespace Markers.View.Charting.Drawings
{
    /// <summary>
    /// A point of a drawing in chart values: X is the date on the main axis, Y the price on the
    /// secondary axis. Saved inside the drawing adapters, so it keeps a parameterless constructor
    /// and public settable properties.
    /// </summary>
    public class AnchorPoint
    {
        public AnchorPoint()
        {
        }

        public AnchorPoint(DateTime x, float y)
        {
            X = x;
            Y = y;
        }

        [SerializationTarget]
        public DateTime X { get; set; }

        [SerializationTarget]
        public float Y { get; set; }
    }
}
