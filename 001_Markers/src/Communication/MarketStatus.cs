/*
 * Market state; login parsing maps only the exact text "open" to Open.
 */
namespace Markers.Communication
{
    public enum MarketStatus
    {
        Unknown,
        Open
    }
}
