namespace Markers.View.Charting
{
    /// <summary>
    /// What happened to a chart drawing; recorded with each undo step.
    /// </summary>
    public enum ChartDrawingOperationType
    {
        Create,
        Change,
        PercentListChange
    }
}
