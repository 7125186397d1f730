/*
 * Connection states: disconnected, server not reachable, or connected.
 */
namespace Markers.Communication
{
    public enum ConnectivityStatus
    {
        Disconnected,
        ServerUnavailable,
        Connected
    }
}
