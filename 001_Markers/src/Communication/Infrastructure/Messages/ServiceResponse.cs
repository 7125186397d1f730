namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// Reply to a service request.
    /// </summary>
    public abstract class ServiceResponse : BaseResponse
    {
    }
}
