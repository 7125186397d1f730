/*
 * Trade opening timing, with values numbered explicitly from 0 to 2.
 */
namespace Markers.Base.Enums
{
    public enum TradeOpenType
    {
        ActualCandle = 0,
        NextCandle = 1,
        AfterNCandle = 2
    }
}
