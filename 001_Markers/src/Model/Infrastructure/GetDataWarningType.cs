/*
 * Warning kinds for a data request: unsupported interval or insufficient permission.
 */
namespace Markers.Model.Infrastructure
{
    public enum GetDataWarningType
    {
        NotSupportedInterval,
        InsufficientPermission
    }
}
