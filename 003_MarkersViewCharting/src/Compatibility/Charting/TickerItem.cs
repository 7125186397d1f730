using System;
using Markers.Base;
using Markers.Persistency;

namespace Markers.Compatibility.Charting
{
    /// <summary>
    /// An instrument as the views list it. Saved inside the chart and filter adapters, so every
    /// property is public and settable and the class has a parameterless constructor.
    /// </summary>
    public class TickerItem
    {
        [SerializationTarget]
        public int Id { get; set; }
        [SerializationTarget]
        public string TickerName { get; set; }
        [SerializationTarget]
        public string FullName { get; set; }
        [SerializationTarget]
        public InstrumentType Type { get; set; }
        [SerializationTarget]
        public string Currency { get; set; }
        [SerializationTarget]
        public DateTime? ExpirationDate { get; set; }
        [SerializationTarget]
        public int GroupId { get; set; }
        /// <summary>
        /// Id of the market the instrument belongs to, -1 when it has none.
        /// </summary>
        [SerializationTarget]
        public int ParentId { get; set; }
    }
}
