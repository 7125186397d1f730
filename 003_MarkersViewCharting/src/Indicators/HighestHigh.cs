namespace Markers.View.Charting.Indicators
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Markers.Compatibility.Charting;
    using Extensions;
    using Panels;
    using Series;
    using System.Windows.Media;
    using UserControls;

    /// <summary>
    /// Represents Highest High indicator series
    /// </summary>
    internal class HighestHigh : IndicatorSeries
    {
        #region View

        /// <summary>
        /// Creates new HighestHigh instance.
        /// </summary>
        /// <param name="host">Chart panel</param>
        /// <param name="color">Indicator color</param>
        public HighestHigh(ChartPanel host, SolidColorBrush color)
            : base(host, color)
        {
            // One line type because this series draws a single line.
            InitLineTypes(new SeriesLineType[1]);
            // There are first creation - need to check default settings for changes
            IndicatorDefaultSettings defaultIndicatorSettings =
                DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(c => c.Type == this.ToIndicatorType());
            // User defaults, when present, override the base colour, line width and period on
            // first creation.
            if (defaultIndicatorSettings != null)
            {
                this.BaseLineWidth = defaultIndicatorSettings.BaseLineWidth;
                this.Color = defaultIndicatorSettings.Color;
                this.Period = defaultIndicatorSettings.Period;
            }
        }

        /// <summary>
        /// Updates indicator data.
        /// </summary>
        /// <param name="isHistoricalUpdate">True - all data was changed.</param>
        public override void Update(bool isHistoricalUpdate = true)
        {
            if (isHistoricalUpdate)
                values.Clear();

            if (ItemsSource == null || ItemsSource.Count == 0)
                return;

            if (isHistoricalUpdate)
            {
                values = CalculateAll(ItemsSource, Period);
            }
            else
            {
                IndicatorData newIndicatorValue = CalculateLast(ItemsSource, Period);

                if (newIndicatorValue != null)
                {
                    // When a new value shares the date of the last point, it replaces that point;
                    // otherwise it is appended. When values holds no point yet, the new value is
                    // appended.
                    if (values.Count > 0 && newIndicatorValue.DateTime == values[values.Count - 1].DateTime)
                        values[values.Count - 1] = newIndicatorValue;
                    else
                        values.Add(newIndicatorValue);
                }
            }

            base.Update(isHistoricalUpdate);
        }
        #endregion

        #region Calculations
        /// <summary>
        /// Calculates Highest High value for all data.
        /// </summary>
        /// <param name="osd">Chart points to calculate.</param>
        /// <param name="period">Calculation period.</param>
        /// <returns>Highest High points.</returns>
        public static List<IndicatorData> CalculateAll(OrderedStockDataCollection osd, decimal period)
        {
            List<IndicatorData> list = new List<IndicatorData>();
            if (osd == null || osd.Count == 0)
                return list;

            for (int i = 0; i < osd.Count; i++)
            {
                // Starting from 0 assumes High values are never negative; a window of all-negative
                // highs would report 0.
                decimal? mh = 0;
                // Only a full window of period bars gets a value. For example, with period 5, bars
                // 0 to 3 get null and bar 4 uses bars 0 to 4.
                if (i - period + 1 > -1)
                {
                    for (int j = (int)(i - period + 1); j < i + 1; j++)
                    {
                        mh = Math.Max(mh.Value, osd[j].High);
                    }
                }
                else
                {
                    mh = null;
                }
                AddValue(osd[i].Date, mh, list);
            }
            return list;
        }

        /// <summary>
        /// Calculates Highest High value for the latest data item.
        /// </summary>
        /// <param name="osd">Chart points to calculate.</param>
        /// <param name="period">Calculation period.</param>
        /// <returns>Highest High point.</returns>
        public static IndicatorData CalculateLast(OrderedStockDataCollection osd, decimal period)
        {
            if (osd == null || osd.Count == 0)
                return null;
            decimal? mh = 0;
            // The window covers the last period bars, osd.Count - period up to the end. It needs
            // at least period bars; otherwise the point is null but still returned.
            if (osd.Count - period > -1)
            {
                for (int j = (int)(osd.Count - period); j < osd.Count; j++)
                {
                    mh = Math.Max(mh.Value, osd[j].High);
                }
            }
            else
            {
                mh = null;
            }
            return new IndicatorData(osd[osd.Count - 1].Date, new List<decimal?>() { mh });
        }
        #endregion
    }
}
