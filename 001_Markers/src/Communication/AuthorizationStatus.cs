/*
 * Authorization states: not authorized, in progress, authorized, or terminating.
 */
namespace Markers.Communication
{
    public enum AuthorizationStatus
    {
        NotAuthorized,
        Authorizing,
        Authorized,
        Terminating
    }
}
