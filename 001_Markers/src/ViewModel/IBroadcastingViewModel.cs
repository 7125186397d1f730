/*
 * Lets listener view models register and unregister, each call returning a bool.
 */
namespace Markers.ViewModel
{
    public interface IBroadcastingViewModel
    {
        bool AddListener(IListenerViewModel vm);

        bool RemoveListener(IListenerViewModel vm);
    }
}
