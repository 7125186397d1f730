namespace Markers.View.Charting.Indicators
{
    using Base;
    using Markers.Compatibility.Charting;
    using Panels;
    using System.Collections.Generic;
    using System.Windows.Media;
    using Series;

    /// <summary>
    /// Represents MVA indicator series
    /// </summary>
    internal class MVA : MASeries
    {
        /// <summary>
        /// Creates new MVA instance.
        /// </summary>
        /// <param name="host">Chart panel</param>
        /// <param name="color">Indicator color</param>
        public MVA(ChartPanel host, SolidColorBrush color)
            : base(host, color)
        {
            // A zero period means no user default was applied by the base constructor, so the
            // average falls back to 21 bars.
            if (Period == 0)
                Period = 21;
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
                values = CalculateAll(ItemsSource, Period, MVAType);
            }
            else
            {
                IndicatorData newIndicatorValue = CalculateLast(ItemsSource, Period, MVAType);

                if (newIndicatorValue != null)
                {
                    // When a new value shares the date of the last point, it replaces that point;
                    // otherwise, or when values holds no point yet, it is appended.
                    if (values.Count > 0 && newIndicatorValue.DateTime == values[values.Count - 1].DateTime)
                        values[values.Count - 1] = newIndicatorValue;
                    else
                        values.Add(newIndicatorValue);
                }
            }

            base.Update(isHistoricalUpdate);
        }

        /// <summary>
        /// Calculates MVA value for all data.
        /// </summary>
        /// <param name="osd">Chart points to calculate.</param>
        /// <param name="period">Moving average period.</param>
        /// <param name="mvaType">Moving average source type.</param>
        /// <returns>MVA points.</returns>
        public static List<IndicatorData> CalculateAll(OrderedStockDataCollection osd, decimal period, MVASource mvaType)
        {
            List<IndicatorData> list = new List<IndicatorData>();
            if (osd == null || osd.Count == 0)
                return list;

            for (int i = 0; i < osd.Count; i++)
            {
                decimal Sum = 0;
                decimal? average = null;

                // Bars before the first full window get null. For example, with period 21, bars 0
                // to 19 get null.
                if (i - period + 1 > -1)
                {
                    for (int j = (int)(i - period + 1); j < i + 1; j++)
                    {
                        // An unlisted source adds nothing, so the average would come out as 0.
                        switch (mvaType)
                        {
                            case MVASource.Close:
                                Sum += osd[j].Close;
                                break;
                            case MVASource.Open:
                                Sum += osd[j].Open;
                                break;
                            case MVASource.Low:
                                Sum += osd[j].Low;
                                break;
                            case MVASource.High:
                                Sum += osd[j].High;
                                break;
                        }
                    }
                    // Divides by period, not by the number of bars summed, so a zero period throws
                    // DivideByZeroException.
                    average = Sum / period;
                }

                AddValue(osd[i].Date, average, list);
            }
            return list;
        }

        /// <summary>
        /// Calculates MVA value for the latest data item.
        /// </summary>
        /// <param name="osd">Chart points to calculate.</param>
        /// <param name="period">Moving average period.</param>
        /// <param name="mvaType">Moving average source type.</param>
        /// <returns>MVA point.</returns>
        public static IndicatorData CalculateLast(OrderedStockDataCollection osd, decimal period, MVASource mvaType)
        {
            if (osd == null || osd.Count == 0)
                return null;

            // At least period bars are needed. With fewer, null is returned and Update leaves the
            // series unchanged.
            int iter = (int)(osd.Count - period);
            if (iter > -1)
            {
                decimal Sum = 0;
                for (int j = iter; j < osd.Count; j++)
                {
                    switch (mvaType)
                    {
                        case MVASource.Close:
                            Sum += osd[j].Close;
                            break;
                        case MVASource.Open:
                            Sum += osd[j].Open;
                            break;
                        case MVASource.Low:
                            Sum += osd[j].Low;
                            break;
                        case MVASource.High:
                            Sum += osd[j].High;
                            break;
                    }
                }
                decimal? average = Sum / period;
                return new IndicatorData(osd[osd.Count - 1].Date, new List<decimal?>() { average });
            }
            return null;
        }
    }
}
