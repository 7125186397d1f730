/*
 * Computes a running accumulation/distribution line by adding up each bar's close position within
 * its range, weighted by volume. It then rescales the line and hands drawing to the base series.
 */
using System;
using System.Linq;
using Markers.Compatibility.Charting;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Series;
using Markers.View.Charting.UserControls;

namespace Markers.View.Charting.Indicators
{
    internal class AccumlationDistribution : IndicatorSeries
    {
        public AccumlationDistribution(ChartPanel host)
            : base(host)
        {
            InitLineTypes(new SeriesLineType[1]);

            IndicatorDefaultSettings def = DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(
                c => c.Type == this.ToIndicatorType());

            if (def != null)
            {
                BaseLineWidth = def.BaseLineWidth;
                Color = def.Color;
            }
        }

        /// <summary>
        /// Each call rebuilds the whole series from the first bar, whatever the flag.
        /// </summary>
        public override void Update(bool isHistoricalUpdate = true)
        {
            values.Clear();

            OrderedStockDataCollection osd = ItemsSource;
            if (osd == null || osd.Count == 0)
            {
                return;
            }

            decimal tmpValue = decimal.Zero;

            for (int i = 0; i < osd.Count; i++)
            {
                if (i == 0)
                {
                    if (osd[i].High != osd[i].Low)
                    {
                        tmpValue = (osd[i].Close - osd[i].Low -
                                         (osd[i].High - osd[i].Close)) / (osd[i].High - osd[i].Low) *
                                        osd[i].Volume + osd[i].Volume;
                    }
                }
                else
                {
                    // Each bar adds ((C − L) − (H − C)) / (H − L) times its volume. Example: high
                    // 12, low 10, close 11.5 and volume 1000 give (1.5 − 0.5) / 2 · 1000 = 500. A
                    // bar whose high equals its low adds nothing, and the running total carries
                    // over.
                    if (osd[i].High != osd[i].Low)
                    {
                        tmpValue = (osd[i].Close - osd[i].Low -
                                         (osd[i].High - osd[i].Close)) / (osd[i].High - osd[i].Low) *
                                        osd[i].Volume + tmpValue;
                    }
                }
                AddValue(osd[i].Date, tmpValue, values);
            }

            // With fewer than two points nothing is scaled and base.Update is not called.
            if (values.Count < 2)
                return;

            decimal maxValue = GetMaxYValue();
            decimal minValue = GetMinYValue();

            // SetScales gets whichever extreme has the larger magnitude, e.g. −900 rather than
            // 300. Each stored value is then divided by Scales.
            if (Math.Abs(maxValue) < Math.Abs(minValue)) { maxValue = minValue; }

            SetScales(maxValue);
            foreach (IndicatorData data in values)
            {
                if (data.Values[0].HasValue) data.Values[0] = data.Values[0].Value / (decimal)Scales;
            }

            base.Update(true);
        }

        /// <summary>
        /// Uses the indicator's Name for both the full and the short badge name.
        /// </summary>
        protected override void UpdateBadgeInfoItem()
        {
            BadgeName = Name;
            BadgeInfoValues = GetBadgeInfoValues();
            ShortBadgeName = Name;
        }
    }
}
