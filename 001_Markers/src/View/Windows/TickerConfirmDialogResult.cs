namespace Markers.View.Windows
{
    /// <summary>
    /// Answer of the TickerConfirmDialog: open the dropped ticker in a new chart, or drop nothing.
    /// </summary>
    public enum TickerConfirmDialogResult
    {
        Continue,
        Cancel
    }
}
