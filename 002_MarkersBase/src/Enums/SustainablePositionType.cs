/*
 * Position types with explicit numbers; Unknown is -1, so the default 0 is NextOpen.
 */
namespace Markers.Base.Enums
{
    public enum SustainablePositionType
    {
        Unknown = -1,

        NextOpen = 0,
        PrevNMaxUp = 1,
        PrevNMinDown = 2
    }
}
