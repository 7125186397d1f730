namespace Markers.View.Charting.Extensions
{
    /// <summary>
    /// Linear conversions between axis values and pixels. Values are taken relative to the
    /// viewport minimum; the X axis grows to the right, the Y axis grows upwards, so screen Y is
    /// measured down from the top of the area.
    /// </summary>
    public static class ChartConversions
    {
        public static float ConvertToScreenX(float value, float viewportSize, float width)
        {
            return value * width / viewportSize;
        }

        public static float ConvertToValueX(float screen, float viewportSize, float width)
        {
            return screen * viewportSize / width;
        }

        public static float ConvertToScreenY(this float value, float viewportSize, float height)
        {
            return height - value * height / viewportSize;
        }

        public static float ConvertToValueY(this float screen, float viewportSize, float height)
        {
            return (height - screen) * viewportSize / height;
        }
    }
}
