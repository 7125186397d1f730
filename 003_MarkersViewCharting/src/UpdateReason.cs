namespace Markers.View.Charting
{
    /// <summary>
    /// Why a panel, an axis or a chart element is redrawn; handed from the main axis to its
    /// consumers and on to every Draw call.
    /// </summary>
    public enum UpdateReason
    {
        /// <summary>The plot has to be painted again; nothing else changed.</summary>
        PlotAreaInvalidated,
        /// <summary>The panel was resized or its layers were recreated.</summary>
        PlotAreaResized,
        /// <summary>The items inside the viewport changed (new data, new interval, redraw request).</summary>
        ViewportItemsChanged,
        /// <summary>The viewport edges were set to a date.</summary>
        ViewportChangedToDate,
        /// <summary>The viewport was moved or resized on the main axis; followers repaint.</summary>
        Follow,
        /// <summary>The pointer type of the main axis changed.</summary>
        PointerTypeChanged,
        /// <summary>The data of the series has been prepared for drawing.</summary>
        DataPrepared
    }
}
