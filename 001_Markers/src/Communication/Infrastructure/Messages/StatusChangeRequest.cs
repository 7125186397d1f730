namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// A request that changes the session: login or logout.
    /// </summary>
    public abstract class StatusChangeRequest : BaseRequest
    {
    }
}
