using System.Windows;
using Markers.View.Charting.Panels;

namespace Markers.View.Charting.Axes
{
    /// <summary>
    /// An axis that drives a group of panels: the panels subscribe to it, it publishes viewport
    /// updates to them and relays one panel's action or pointer to the others.
    /// </summary>
    public interface IControllerAxis
    {
        void Subscribe(IControllerAxisConsumer panel);

        void Unsubscribe(IControllerAxisConsumer panel);

        void RequestBroadcast(IControllerAxisConsumer sender, ChartPanelAction action);

        void RequestBroadcast(IControllerAxisConsumer sender, Point mousePosition);

        void PublishUpdate(UpdateReason reason = UpdateReason.ViewportItemsChanged, bool isHistoricalUpdate = true);

        void RequestLeadChange(IControllerAxisConsumer sender);

        void RequestLeadUndo(IControllerAxisConsumer sender);
    }
}
