/*
 * Strategy states; Lack is zero, so an unset field reads Lack.
 */
namespace Markers.Base.Enums
{
	public enum StrategyStatus
	{
		Lack,
		CloseLong,
		CloseShort,
		OpenLong,
		OpenShort
	}
}
