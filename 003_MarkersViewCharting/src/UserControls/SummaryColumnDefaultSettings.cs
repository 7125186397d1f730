/*
 * Saves whether a summary column is shown, keyed by its header text, through a nested adapter.
 * UpdateAdapter copies both values into the adapter before saving, and RestoreFromAdapter copies
 * them back after loading.
 */
using System.Xml.Serialization;
using Markers.Persistency;

namespace Markers.View.Charting.UserControls
{
    /// <summary>
    /// Whether a summary column, known by its header, is shown; saved with DefaultSettings.
    /// </summary>
    public class SummaryColumnDefaultSettings
    {
        public SummaryColumnDefaultSettings()
        {
            Adapter = new PersistencyAdapter();
        }

        public string Header { get; set; }

        public bool IsVisible { get; set; }

        public PersistencyAdapter Adapter { get; set; }

        public void UpdateAdapter()
        {
            Adapter.Header = Header;
            Adapter.IsVisible = IsVisible;
        }

        public void RestoreFromAdapter()
        {
            // Both values are copied as saved, so a null header or a false flag from the adapter
            // replaces the current ones.
            Header = Adapter.Header;
            IsVisible = Adapter.IsVisible;
        }

        [XmlType(TypeName = "SummaryColumnDefaultSettingsAdapter")]
        public class PersistencyAdapter : Markers.Persistency.PersistencyAdapter
        {
            [SerializationTarget]
            public string Header { get; set; }

            [SerializationTarget]
            public bool IsVisible { get; set; }
        }
    }
}
