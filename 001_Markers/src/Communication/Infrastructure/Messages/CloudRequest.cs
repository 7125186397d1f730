namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// A request to the user's cloud store.
    /// </summary>
    public abstract class CloudRequest : BaseRequest
    {
    }
}
