/*
 * Event data for an axis update that carries the grid line positions and the reason for the
 * update; the list passed in is kept by reference, not copied.
 */
using System;
using System.Collections.Generic;

namespace Markers.View.Charting.Axes
{
    public class AxisUpdatedEventArgs : EventArgs
    {
        public IEnumerable<GridLine> GridLinePositions { get; protected set; }

        public UpdateReason Reason { get; protected set; }

        public AxisUpdatedEventArgs(List<GridLine> gridLinePositions, UpdateReason reason)
        {
            GridLinePositions = gridLinePositions;
            Reason = reason;
        }
    }
}
