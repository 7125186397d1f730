/*
 * Marker kinds, pairing long and short with their closing counterparts.
 */
namespace Markers.Base.Enums
{
	public enum MarkerType
	{
		Long,
		Short,
		LongClose,
		ShortClose
	}
}
