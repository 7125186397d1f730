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
    /// Represents Lowest Low indicator series
    /// </summary>
    internal class LowestLow : IndicatorSeries
    {
        #region View

        /// <summary>
        /// Creates new LowestLow instance.
        /// </summary>
        /// <param name="host">Chart panel</param>
        /// <param name="color">Indicator color</param>
        public LowestLow(ChartPanel host, SolidColorBrush color)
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
                    // otherwise it is appended. When values is empty, the new value is appended.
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
        /// Calculates Lowest Low value for all data.
        /// </summary>
        /// <param name="osd">Chart points to calculate.</param>
        /// <param name="period">Calculation period.</param>
        /// <returns>Lowest Low points.</returns>
        public static List<IndicatorData> CalculateAll(OrderedStockDataCollection osd, decimal period)
        {
            List<IndicatorData> list = new List<IndicatorData>();
            if (osd == null || osd.Count == 0)
                return list;

            for (int i = 0; i < osd.Count; i++)
            {
                // The running minimum starts at decimal.MaxValue so the first Low in the window
                // always replaces it.
                decimal? ml = decimal.MaxValue;
                // Only a full window of period bars gets a value. For example, with period 5, bars
                // 0 to 3 get null and bar 4 uses bars 0 to 4.
                if (i - period + 1 > -1)
                {
                    for (int j = (int)(i - period + 1); j < i + 1; j++)
                    {
                        ml = Math.Min(ml.Value, osd[j].Low);
                    }
                }
                else
                {
                    ml = null;
                }
                AddValue(osd[i].Date, ml, list);
            }
            return list;
        }

        /// <summary>
        /// Calculates Lowest Low value for the latest data item.
        /// </summary>
        /// <param name="osd">Chart points to calculate.</param>
        /// <param name="period">Calculation period.</param>
        /// <returns>Lowest Low point.</returns>
        public static IndicatorData CalculateLast(OrderedStockDataCollection osd, decimal period)
        {
            if (osd == null || osd.Count == 0)
                return null;

            decimal? ml = decimal.MaxValue;
            // The window covers the last period bars. With fewer bars than period the point is
            // null but is still returned, so the bar keeps a place in the series.
            if (osd.Count - period > -1)
            {
                for (int j = (int)(osd.Count - period); j < osd.Count; j++)
                {
                    ml = Math.Min(ml.Value, osd[j].Low);
                }
            }
            else
            {
                ml = null;
            }
            return new IndicatorData(osd[osd.Count - 1].Date, new List<decimal?>() { ml });
        }
        #endregion
    }
}
