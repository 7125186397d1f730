namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// Reply to a login or logout.
    /// </summary>
    public abstract class StatusChangeResponse : BaseResponse
    {
    }
}
