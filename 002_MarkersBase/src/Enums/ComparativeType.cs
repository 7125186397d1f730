/*
 * Enumerations that choose which candle price, or which kind of operand, a comparison uses.
 */
namespace Markers.Base.Enums
{
    public enum ComparativePriceType
    {
        Close,
        High,
        Low,
        Open,
        HL2,
        OHL3,
        OHLC4
    }

    public enum ComparativeType
    {
        Indicator,
        Price,
        Value
    }
}
