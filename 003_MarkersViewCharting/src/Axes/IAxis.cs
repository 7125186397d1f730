namespace Markers.View.Charting.Axes
{
    /// <summary>
    /// An axis that maps values to screen positions inside a viewport: the main (time) axis and
    /// the secondary (value) axis of a panel.
    /// </summary>
    public interface IAxis
    {
        bool IsSourceInvalidated { get; }

        /// <summary>Screen position of a value given relative to the viewport minimum.</summary>
        float ConvertToScreen(float value);

        /// <summary>Value, relative to the viewport minimum, of a screen position.</summary>
        float ConvertToValue(float value);

        bool IsInViewport(float idx);

        void MoveViewport(float difference);

        void ResizeViewport(float min, float max);
    }
}
