/*
 * Ways a stop's risk can be sized, with Lack as the first, zero-valued member.
 */
namespace Markers.Base.Enums
{
    public enum StopRisk
    {
		Lack,
		SeedMoney,
		FixPiece,
		CapitalPercent
	}
}
