using System.Xml.Serialization;
using Markers.View.Charting.Series;

namespace Markers.Persistency.Adapters
{
    /// <summary>
    /// Saved settings of an indicator with a second period (RSI, PVO, TRIX).
    /// </summary>
    [XmlType(TypeName = "PersistencyAdapter2Period")]
    public class PersistencyAdapter2Period : IndicatorSeries.PersistencyAdapter
    {
        [SerializationTarget]
        public decimal Period2 { get; set; }

        /// <summary>
        /// The signal line's colour; saves written before it was kept have none.
        /// </summary>
        [SerializationTarget]
        public string ColorString2 { get; set; }
    }
}
