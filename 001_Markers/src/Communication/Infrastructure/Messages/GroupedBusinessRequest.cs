namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// A market data request about every instrument at once (ticker list, summary).
    /// </summary>
    public abstract class GroupedBusinessRequest : BaseRequest
    {
    }
}
