using Markers.Base;

namespace Markers.Model
{
    /// <summary>
    /// A node of the ticker hierarchy built from the ticker list: a group, an index or an instrument.
    /// </summary>
    public abstract class Ticker
    {
        public int Id { get; set; }

        public string TickerName { get; set; }

        public string FullName { get; set; }

        public InstrumentType Type { get; set; }

        /// <summary>
        /// The index the ticker belongs to; null when it belongs to none.
        /// </summary>
        public Index Market { get; set; }

        /// <summary>
        /// The group (menu) the ticker hangs under.
        /// </summary>
        public TickerGroup Group { get; set; }
    }
}
