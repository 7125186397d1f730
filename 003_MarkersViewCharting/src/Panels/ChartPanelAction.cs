namespace Markers.View.Charting.Panels
{
    /// <summary>
    /// What the mouse does on a chart panel.
    /// </summary>
    public enum ChartPanelAction
    {
        /// <summary>Nothing is going on.</summary>
        None,
        /// <summary>The default action: selecting, moving and editing elements.</summary>
        Default,
        /// <summary>A drawing (ActiveDrawing) is being placed.</summary>
        Drawing,
        /// <summary>The zoom mode is on: a drag selects the range to zoom to.</summary>
        Zooming,
        /// <summary>A zoom is being animated to the selected range.</summary>
        ZoomingAnimation
    }
}
