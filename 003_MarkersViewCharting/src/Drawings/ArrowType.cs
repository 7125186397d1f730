namespace Markers.View.Charting.Drawings
{
    /// <summary>
    /// Direction an ArrowSymbol points to; ArrowSymbol turns its left-pointing shape by 45 degrees
    /// per step.
    /// </summary>
    public enum ArrowType
    {
        Left,
        LeftUp,
        Up,
        RightUp,
        Right,
        RightDown,
        Down,
        LeftDown
    }
}
