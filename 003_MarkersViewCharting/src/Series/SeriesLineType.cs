namespace Markers.View.Charting.Series
{
    /// <summary>
    /// How IndicatorSeries draws one line of an indicator: solid or dashed lines (Main for the
    /// indicator itself, Vice for its signal or average lines), columns or dots. MainSolid is
    /// first, so the default value (as in new SeriesLineType[1]) is a solid line. Pivot is drawn
    /// by the Pivot series itself.
    /// </summary>
    public enum SeriesLineType
    {
        MainSolid,
        MainDash,
        ViceSolid,
        ViceDash,
        Column,
        Dot,
        Pivot
    }
}
