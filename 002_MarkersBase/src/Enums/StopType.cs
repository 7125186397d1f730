/*
 * Stop kinds; Lack is first and zero-valued, so it is the enum's default.
 */
namespace Markers.Base.Enums
{ 
	public enum StopType
	{
		Lack,
		FixStop,
		PercentStop,
		FixDonchian,
		Donchian,
		SuperTrendStop,
        TrailingStop
    }
}
