namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// A market data request about one instrument.
    /// </summary>
    public abstract class PerItemBusinessRequest : BaseRequest
    {
        public int InstrumentId { get; set; }
    }
}
