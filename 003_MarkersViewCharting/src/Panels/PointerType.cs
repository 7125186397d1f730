namespace Markers.View.Charting.Panels
{
    /// <summary>
    /// How the pointer of a chart group is shown. The order is relied on: the code compares
    /// members (above None, above Hidden, below VLine).
    /// </summary>
    public enum PointerType
    {
        /// <summary>No pointer: no info rectangles, the legend is not refreshed.</summary>
        None,
        /// <summary>The pointer is not drawn on the plot; the main axis still shows its info rectangle.</summary>
        Hidden,
        /// <summary>The plain mouse pointer; hovering over elements redraws them.</summary>
        Play,
        /// <summary>A vertical line follows the pointer across the panels; the axes show its values.</summary>
        VLine
    }
}
