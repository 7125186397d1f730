using System.Xml.Serialization;
using Markers.View.Charting.Series;

namespace Markers.Persistency.Adapters
{
    /// <summary>
    /// Saved settings of an indicator with a second and a third period (PPO, MACD, Stochastic).
    /// </summary>
    [XmlType(TypeName = "PersistencyAdapter3Period")]
    public class PersistencyAdapter3Period : IndicatorSeries.PersistencyAdapter
    {
        [SerializationTarget]
        public decimal Period2 { get; set; }

        /// <summary>
        /// The signal line's colour; saves written before it was kept have none.
        /// </summary>
        [SerializationTarget]
        public string ColorString2 { get; set; }

        [SerializationTarget]
        public decimal Period3 { get; set; }
    }
}
