/*
 * Event data carrying one chart panel action, which only the constructor or a subclass can set.
 */
using Markers.View.Charting.Panels;
using System;
namespace Markers.View.Charting
{
    public class ChartActionEventArgs : EventArgs
    {
        public ChartPanelAction Action { get; protected set; }

        public ChartActionEventArgs(ChartPanelAction action)
        {
            this.Action = action;
        }
    }
}
