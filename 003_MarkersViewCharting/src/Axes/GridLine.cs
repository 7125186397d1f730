namespace Markers.View.Charting.Axes
{
    /// <summary>
    /// A grid line position computed by an axis: the screen position and, for the value axis, the
    /// value it stands for. Whether the line is a major tick is passed by the axes but not kept:
    /// every grid line is drawn alike.
    /// </summary>
    public class GridLine
    {
        public float Position { get; private set; }

        public float YValue { get; private set; }

        public GridLine(float position, bool isMajor)
        {
            Position = position;
        }

        public GridLine(float position, bool isMajor, float yValue)
            : this(position, isMajor)
        {
            YValue = yValue;
        }
    }
}
