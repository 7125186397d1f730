/*
 * Event data wrapping the exception raised while restoring a chart group adapter; it can be
 * replaced after construction.
 */
using System;

namespace Markers.View.Charting
{
    public class ChartGroupAdapterRestoreErrorEventArgs : EventArgs
    {
        public Exception Exception { get; set; }

        public ChartGroupAdapterRestoreErrorEventArgs(Exception e)
        {
            this.Exception = e;
        }
    }
}
