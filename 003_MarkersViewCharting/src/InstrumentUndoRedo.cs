/*
 * Pairs a chart group persistency adapter with a ticker as one instrument undo/redo entry.
 */
namespace Markers.View.Charting
{
    using Markers.Compatibility.Charting;

    public class InstrumentUndoRedo
    {
        public ChartGroup.PersistencyAdapter Adapter { get; set; }

        public TickerItem Ticker { get; set; }
    }
}
