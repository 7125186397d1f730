namespace Markers.View.Charting.Indicators
{
    using System.Collections.Generic;
    using Base;
    using Markers.Compatibility.Charting;
    using Panels;
    using System.Windows.Media;
    using Series;

    /// <summary>
    /// Represents EMA indicator series
    /// </summary>
    internal class EMA : MASeries
    {
        /// <summary>
        /// Creates new EMA instance.
        /// </summary>
        /// <param name="host">Chart panel</param>
        /// <param name="color">Indicator color</param>
        public EMA(ChartPanel host, SolidColorBrush color)
            : base(host, color)
        {
            // A zero period means no user default was applied by the base constructor, so the EMA
            // falls back to 9 bars.
            if (Period == 0)
                Period = 9;
        }

        /// <summary>
        /// Updates indicator data.
        /// </summary>
        /// <param name="isHistoricalUpdate">True - all data was changed.</param>
        public override void Update(bool isHistoricalUpdate = true)
        {
            // A full recalculation replaces the list, so stale points are dropped even when the
            // early return below leaves the series empty.
            if (isHistoricalUpdate)
                values.Clear();

            if (ItemsSource == null || ItemsSource.Count == 0)
                return;

            if (isHistoricalUpdate)
            {
                values = CalculateAll(ItemsSource, Period, MVAType);
            }
            else
            {
                IndicatorData newIndicatorValue = CalculateLast(ItemsSource, Period, MVAType);

                if (newIndicatorValue != null)
                {
                    // When a new value shares the date of the last point, the newest bar is still
                    // forming and its point is replaced. Any other date means a new bar, so the
                    // point is appended, as it is when values holds no point yet.
                    if (values.Count > 0 && newIndicatorValue.DateTime == values[values.Count - 1].DateTime)
                        values[values.Count - 1] = newIndicatorValue;
                    else
                        values.Add(newIndicatorValue);
                }
            }

            base.Update(isHistoricalUpdate);
        }

        /// <summary>
        /// Calculates EMA value for all data.
        /// </summary>
        /// <param name="osd">Chart points to calculate.</param>
        /// <param name="period">Moving average period.</param>
        /// <param name="mvaType">Moving average source type.</param>
        /// <returns>EMA points.</returns>
        public static List<IndicatorData> CalculateAll(OrderedStockDataCollection osd, decimal period, MVASource mvaType)
        {
            List<IndicatorData> list = new List<IndicatorData>();
            if (osd == null || osd.Count == 0)
                return list;

            decimal pXAverage = 0M;
            // Smoothing factor a = 2 / (period + 1). For example, period 9 gives 0.2, so each new
            // price weighs 20% and the running average weighs 80%.
            decimal a = (2M / (period + 1));

            // The first bar has no previous price to blend with, so it gets a null point. This
            // keeps the list the same length as the bars.
            AddValue(osd[0].Date, default(decimal?), list);
            for (int i = 0; i < osd.Count - 1; i++)
            {
                switch (mvaType)
                {
                    case MVASource.Close:
                        // The first step seeds the average with the raw price of bar 0 instead of
                        // a prior average.
                        if (i == 0)
                            pXAverage = osd[i + 1].Close * a + osd[i].Close * (1 - a);
                        else
                            pXAverage = osd[i + 1].Close * a + pXAverage * (1 - a);
                        break;
                    case MVASource.Open:
                        if (i == 0)
                            pXAverage = osd[i + 1].Open * a + osd[i].Open * (1 - a);
                        else
                            pXAverage = osd[i + 1].Open * a + pXAverage * (1 - a);
                        break;
                    case MVASource.Low:
                        if (i == 0)
                            pXAverage = osd[i + 1].Low * a + osd[i].Low * (1 - a);
                        else
                            pXAverage = osd[i + 1].Low * a + pXAverage * (1 - a);
                        break;
                    case MVASource.High:
                        if (i == 0)
                            pXAverage = osd[i + 1].High * a + osd[i].High * (1 - a);
                        else
                            pXAverage = osd[i + 1].High * a + pXAverage * (1 - a);
                        break;
                }

                AddValue(osd[i + 1].Date, pXAverage, list);
            }
            return list;
        }

        /// <summary>
        /// Calculates EMA value for the latest data item.
        /// </summary>
        /// <param name="osd">Chart points to calculate.</param>
        /// <param name="period">Moving average period.</param>
        /// <param name="mvaType">Moving average source type.</param>
        /// <returns>EMA point.</returns>
        public static IndicatorData CalculateLast(OrderedStockDataCollection osd, decimal period, MVASource mvaType)
        {
            if (osd == null || osd.Count == 0)
                return null;

            decimal pXAverage = 0M;
            decimal a = (2M / (period + 1));

            // Only the last 2 * period bars are replayed, so the newest value is computed without
            // a full pass. For example, 100 bars with period 9 start at bar 82. The seed differs
            // from the one CalculateAll uses, so the two results can differ slightly.
            int iter = (int)(osd.Count - 2 * period);
            if (iter < 0)
                iter = 0;
            for (int i = iter; i < osd.Count - 1; i++)
            {
                switch (mvaType)
                {
                    case MVASource.Close:
                        if (i == iter)
                            pXAverage = osd[i + 1].Close * a + osd[i].Close * (1 - a);
                        else
                            pXAverage = osd[i + 1].Close * a + pXAverage * (1 - a);
                        break;
                    case MVASource.Open:
                        if (i == iter)
                            pXAverage = osd[i + 1].Open * a + osd[i].Open * (1 - a);
                        else
                            pXAverage = osd[i + 1].Open * a + pXAverage * (1 - a);
                        break;
                    case MVASource.Low:
                        if (i == iter)
                            pXAverage = osd[i + 1].Low * a + osd[i].Low * (1 - a);
                        else
                            pXAverage = osd[i + 1].Low * a + pXAverage * (1 - a);
                        break;
                    case MVASource.High:
                        if (i == iter)
                            pXAverage = osd[i + 1].High * a + osd[i].High * (1 - a);
                        else
                            pXAverage = osd[i + 1].High * a + pXAverage * (1 - a);
                        break;
                }
            }
            // With a single bar the loop does not run, and the point carries 0 rather than null.
            return new IndicatorData(osd[osd.Count - 1].Date, new List<decimal?>() { pXAverage });
        }
    }
}
