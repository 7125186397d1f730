/*
 * A dated chart point that carries a list of nullable indicator values; the constructor keeps the
 * caller's list reference.
 */
using System;
using System.Collections.Generic;

namespace Markers.View.Charting.Indicators
{
    public class IndicatorData
    {
        public DateTime DateTime { get; set; }
        public List<decimal?> Values = new List<decimal?>();

        public IndicatorData(DateTime dateTime, List<decimal?> dataItems)
        {
            DateTime = dateTime;
            Values = dataItems;
        }
    }
}
