/*
 * Plots momentum as a single line: each bar's close as a percentage of the close Period − 1 bars
 * earlier. Update always rebuilds the whole series from ItemsSource and passes true to the base,
 * whatever argument it receives.
 */
using System;
using System.Linq;

using Markers.Compatibility.Charting;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Series;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.UserControls;


namespace Markers.View.Charting.Indicators {
    class Momentum: IndicatorSeries {
        public Momentum(ChartPanel host)
            : base(host, null) {
            InitLineTypes(new[] {SeriesLineType.MainSolid});

            // Applies the stored line width, color and period for this indicator type when such
            // defaults exist.
            var previous = DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(c => c.Type == this.ToIndicatorType());
            if (previous != null) {
                BaseLineWidth = previous.BaseLineWidth;
                Color = previous.Color;
                Period = previous.Period;
            }
        }

        public override void Update(bool isHistoricalUpdate = true) {
            values.Clear();
            OrderedStockDataCollection data = ItemsSource;
            if (data == null || data.Count == 0)
                return;

            decimal? value = null;
            for (int i = 0; i < data.Count; ++i) {
                StockDataItem item = data[i];
                // With Period 10, bar 9 is compared with bar 0, so closes of 110 and 100 give 110.
                // Earlier bars stay null.
                int lastIndex = (int)(i - Period + 1);
                if (lastIndex > -1)
                    value = item.Close / data[lastIndex].Close * (decimal)100.0;

                AddValue(item.Date, value, values);
            }

            base.Update(true);
        }
    }
}
