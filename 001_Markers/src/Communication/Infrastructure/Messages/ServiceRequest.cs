namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// A request for a service of the session: heartbeat, issue report, mail.
    /// </summary>
    public abstract class ServiceRequest : BaseRequest
    {
    }
}
