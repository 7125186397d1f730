namespace Markers.View.Charting.Indicators
{
    using System;
    using System.Linq;
    using Extensions;
    using Panels;
    using Series;
    using UserControls;

    /// <summary>
    /// Represents OBV indicator series
    /// </summary>
    internal class OBV : IndicatorSeries
    {
        /// <summary>
        /// Creates new OBV instance.
        /// </summary>
        /// <param name="host">Chart panel</param>
        public OBV(ChartPanel host)
            : base(host, null)
        {
            InitLineTypes(new SeriesLineType[1]);
            // There are first creation - need to check default settings for changes
            IndicatorDefaultSettings defaultIndicatorSettings =
                DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(c => c.Type == this.ToIndicatorType());
            if (defaultIndicatorSettings != null)
            {
                this.BaseLineWidth = defaultIndicatorSettings.BaseLineWidth;
                this.Color = defaultIndicatorSettings.Color;
            }
        }

        /// <summary>
        /// Updates indicator data.
        /// </summary>
        /// <param name="isHistoricalUpdate">True - all data was changed.</param>
        public override void Update(bool isHistoricalUpdate = true)
        {
            // OBV always recalculates from the first bar, whatever isHistoricalUpdate says,
            // because each value depends on the running total of all earlier bars.
            values.Clear();
            Markers.Compatibility.Charting.OrderedStockDataCollection osd = ItemsSource;
            if (osd == null || osd.Count == 0)
                return;

            decimal sum = 0M;

            // The first bar has no previous close to compare with, so it gets a null point.
            AddValue(osd[0].Date, default(decimal?), values);

            for (int i = 1; i < osd.Count; i++)
            {
                // An unchanged close leaves the total as it is.
                if (osd[i].Close > osd[i - 1].Close)
                    sum += osd[i].Volume;
                else if (osd[i].Close < osd[i - 1].Close)
                    sum -= osd[i].Volume;

                AddValue(osd[i].Date, sum, values);
            }

            // With a single bar there is nothing to scale.
            if (values.Count < 2)
                return;

            decimal maxYValue = GetMaxYValue();
            decimal minYValue = GetMinYValue();

            // The larger magnitude, whether positive or negative, sets the scale, so both ends of
            // the line fit.
            if (Math.Abs(maxYValue) < Math.Abs(minYValue))
                maxYValue = minYValue;

            SetScales(maxYValue);

            // Values are divided by Scales so they can be displayed; the null first point is
            // skipped.
            foreach (var value in values)
                if (value.Values[0] != null)
                    value.Values[0] = value.Values[0] / (decimal)Scales;

            // Always passes true, because the whole series was rebuilt above.
            base.Update(true);
        }

        /// <summary>
        /// Updates badge info.
        /// </summary>
        protected override void UpdateBadgeInfoItem()
        {
            this.BadgeName = this.Name;
            this.BadgeInfoValues = GetBadgeInfoValues();
            this.ShortBadgeName = this.Name;
        }

    }
}
