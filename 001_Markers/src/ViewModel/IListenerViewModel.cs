/*
 * Listener side of the broadcast pairing: holds its broadcaster and subscribes or unsubscribes
 * itself.
 */
namespace Markers.ViewModel
{
    public interface IListenerViewModel
    {
        IBroadcastingViewModel Broadcaster { get; set; }

        bool Subscribe();

        bool Subscribe(IBroadcastingViewModel broadcaster);

        bool Unsubscribe();
    }
}
