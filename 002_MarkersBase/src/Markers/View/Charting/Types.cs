/*
 * Chart enums for text alignment and series kinds; Right and Line are the zero defaults.
 */
namespace Markers.View.Charting
{
    public enum DrawElementTextHorizontalAlignment
    {
        Right,
        Left,
        Center,
        None
    }

    public enum SeriesType
    {
        Line,
        Candle,
        AdvancedCandle,
        BarChart
    }
}
