namespace Markers.View.Charting.Axes
{
    /// <summary>
    /// A grid line position computed by an axis: the screen position, whether it belongs to a
    /// major tick, and for the value axis the value it stands for.
    /// </summary>
    public class GridLine
    {
        public float Position { get; private set; }

        public bool IsMajor { get; private set; }

        public float YValue { get; private set; }

        public GridLine(float position, bool isMajor)
        {
            Position = position;
            IsMajor = isMajor;
        }

        public GridLine(float position, bool isMajor, float yValue)
            : this(position, isMajor)
        {
            YValue = yValue;
        }
    }
}
