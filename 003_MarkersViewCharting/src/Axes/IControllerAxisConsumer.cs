using System.Windows;
using Markers.View.Charting.Panels;

namespace Markers.View.Charting.Axes
{
    /// <summary>
    /// A panel driven by an <see cref="IControllerAxis"/>: it follows the actions and the pointer
    /// of the other panels and is updated when the axis changes.
    /// </summary>
    public interface IControllerAxisConsumer
    {
        void Follow(ChartPanelAction action);

        void Follow(Point mousePosition);

        void Update(UpdateReason reason, bool isHistoricalUpdate);
    }
}
