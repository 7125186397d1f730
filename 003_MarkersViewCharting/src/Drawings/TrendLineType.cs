namespace Markers.View.Charting.Drawings
{
    /// <summary>
    /// The two Gann trend lines drawn by Trendline.
    /// </summary>
    public enum TrendLineType
    {
        True,
        Fast
    }
}
