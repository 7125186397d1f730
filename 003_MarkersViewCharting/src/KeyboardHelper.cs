namespace Markers.View.Charting
{
    /// <summary>
    /// The Shift and Ctrl state as the main window tracks it from its KeyDown and KeyUp events.
    /// </summary>
    public static class KeyboardHelper
    {
        public static bool IsShiftDown { get; set; }

        public static bool IsCtrlDown { get; set; }
    }
}
