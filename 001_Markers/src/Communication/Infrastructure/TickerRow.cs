using System;

namespace Markers.Communication.Infrastructure
{
    /// <summary>
    /// a sigle instrument, which occurs in a given ticker - basically gathers together the attributes identifying and characterising a given instrument
    /// </summary>
    public class TickerRow
    {
        public Int32 Id { get; internal set; }
        public Int32 MenuId { get; internal set; }
        public Int32 MarketId { get; internal set; }
        public string Currency { get; internal set; }
        public Int32 Decimals { get; internal set; }
        /// <summary>
        /// Null when the instrument has no expiry.
        /// </summary>
        public DateTime? ExpirationDate { get; internal set; }

        /// <summary>
        /// Positional boolean flags whose meaning depends on the index; length is not enforced
        /// here.
        /// </summary>
        public bool[] Flags { get; internal set; }
        public string FullName { get; internal set; }
        public string TickerName { get; internal set; }
        public string Type { get; internal set; }
    }
}
