using Markers.Base;
using Markers.Persistency;

namespace Markers.View.Charting.UserControls
{
    /// <summary>
    /// The default settings of one drawing type, saved with DefaultSettings.
    /// </summary>
    public class ChartDrawingDefaultSettings
    {
        public ChartDrawingDefaultSettings(DrawingType type)
        {
            Type = type;
            Adapter = new PersistencyAdapter();
        }

        public DrawingType Type { get; private set; }

        public PersistencyAdapter Adapter { get; set; }

        public void UpdateAdapter()
        {
            Adapter.Type = Type;
        }

        public void RestoreFromAdapter()
        {
            Type = Adapter.Type;
        }

        public class PersistencyAdapter : Markers.Persistency.PersistencyAdapter
        {
            [SerializationTarget]
            public DrawingType Type { get; set; }
        }
    }
}
