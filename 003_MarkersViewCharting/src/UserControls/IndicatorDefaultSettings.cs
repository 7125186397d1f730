using Markers.Base;
using Markers.Persistency;

namespace Markers.View.Charting.UserControls
{
    /// <summary>
    /// The default settings of one indicator type, saved with DefaultSettings.
    /// </summary>
    public class IndicatorDefaultSettings
    {
        public IndicatorDefaultSettings(IndicatorType type)
        {
            Type = type;
            Adapter = new PersistencyAdapter();
        }

        public IndicatorType Type { get; private set; }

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
            public IndicatorType Type { get; set; }
        }
    }
}
