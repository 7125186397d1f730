/*
 * Carries the current zigzag direction, the values of the last swing high and low, and their bar
 * indices between one calculation step and the next.
 */
#region

using System;

#endregion

namespace Markers.View.Charting.Indicators
{
    /// <summary>
    /// Keeps track of last high and low values.
    /// </summary>
    public class ZigZagState
    {
        public decimal LastHigh { get; set; }

        public decimal LastLow { get; set; }

        public bool? LastIsHigh { get; set; }

        public int LastHighId { get; set; }

        public int LastLowId { get; set; }

        /// <summary>
        /// The sentinels -1 and MaxValue let the first real high and low replace them, and a null
        /// direction marks that no swing point exists yet.
        /// </summary>
        public ZigZagState()
        {
            LastHigh = Decimal.MinusOne;
            LastLow = Decimal.MaxValue;
            LastIsHigh = null;
            LastHighId = 0;
            LastLowId = 0;
        }
    }
}
