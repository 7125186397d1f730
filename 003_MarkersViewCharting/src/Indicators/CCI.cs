/*
 * Computes the Commodity Channel Index. For each bar, the typical price (high + low + close) / 3
 * is compared with its Period-bar simple mean and divided by 0.015 times the mean absolute
 * deviation over that window. Update rebuilds everything on a historical update and otherwise
 * merges the last-bar result from CalculateLast by date. A Period of zero gives no output on
 * either path.
 */
using System;
using System.Collections.Generic;
using Markers.Compatibility.Charting;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Series;
using Markers.View.Charting.UserControls;
using System.Linq;

namespace Markers.View.Charting.Indicators
{
    #region CCI

    internal class CCI : IndicatorSeries
    {
        #region CCI()

        public CCI(ChartPanel host)
            : base(host, null)
        {
            InitLineTypes(SeriesLineType.MainSolid);
            IndicatorDefaultSettings ids =
                DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(
                    c => c.Type == this.ToIndicatorType());
            if (ids != null)
            {
                BaseLineWidth = ids.BaseLineWidth;
                Color = ids.Color;
                Period = ids.Period;
            }
        }

        #endregion CCI()

        #region Update

        public override void Update(bool isHistoricalUpdate = true)
        {
            if (isHistoricalUpdate)
            {
                values.Clear();
            }
            // A Period of 0 is rejected because the window mean divides by it.
            if (ItemsSource == null || ItemsSource.Count == 0 || Period == 0)
            {
                return;
            }

            if (isHistoricalUpdate)
            {
                values = CalculateAll(ItemsSource, Period);
            }
            else
            {
                IndicatorData indicatorData = CalculateLast(ItemsSource, Period);
                if (indicatorData != null)
                {
                    if (values.Count > 0 && indicatorData.DateTime == values[values.Count - 1].DateTime)
                    {
                        values[values.Count - 1] = indicatorData;
                    }
                    else
                    {
                        values.Add(indicatorData);
                    }
                }
            }

            base.Update(isHistoricalUpdate);
        }

        #endregion Update

        #region public static List<IndicatorData> CalculateAll(OrderedStockDataCollection osd, decimal period)

        public static List<IndicatorData> CalculateAll(OrderedStockDataCollection osd, decimal period)
        {
            var datas = new List<IndicatorData>();
            if (osd == null || osd.Count == 0 || period == 0)
            {
                return datas;
            }
            // val lives outside the loop, so a bar whose deviation is zero repeats the previous
            // bar's value, or stays null if no value has been computed yet.
            decimal? val = null;

            var metrs = new List<decimal>();

            var osdCount = osd.Count;

            for (var i = 0; i < osdCount; i++)
            {
                StockDataItem sdi = osd[i];
                decimal metr = (sdi.High + sdi.Low + sdi.Close)/3;

                metrs.Add(metr);

                // start is the first bar of the window ending at i; a negative start means there
                // are fewer than period bars so far.
                var start = (int) (i - period + 1);

                if (start > -1)
                {
                    decimal sum = 0;
                    for (var j = start; j < i + 1; j++)
                    {
                        sum += metrs[j];
                    }
                    decimal smi = sum/period;

                    decimal sdi1 = 0;

                    for (var j = start; j < i + 1; j++)
                    {
                        sdi1 += Math.Abs(smi - metrs[j]);
                    }
                    sdi1 /= period;

                    if (sdi1 != 0)
                    {
                        // Example: period 3 with typical prices 10, 11 and 12 gives a mean of 11
                        // and a mean deviation of 2/3, so the value is 1 / (0.015 * 2/3) = 100.
                        val = (metrs[i] - smi)/((decimal) 0.015*sdi1);
                    }
                }

                AddValue(sdi.Date, val, datas);
            }

            return datas;
        }

        #endregion

        #region public static IndicatorData CalculateLast(OrderedStockDataCollection osd, decimal period)

        public static IndicatorData CalculateLast(OrderedStockDataCollection osd, decimal period)
        {
            if (osd == null || osd.Count == 0 || period == 0)
            {
                return null;
            }
            decimal? val = null;

            var metrs = new List<decimal>();

            // Only the last period bars are read; with fewer bars than period, start is negative
            // and null is returned.
            var start = (int) (osd.Count - period);

            if (start > -1)
            {
                for (var i = start; i < osd.Count; i++)
                {
                    StockDataItem sdi = osd[i];
                    decimal metr = (sdi.High + sdi.Low + sdi.Close)/3;

                    metrs.Add(metr);
                }

                decimal smi = metrs.Sum()/period;

                decimal sdi1 = 0;


                for (var j = 0; j < metrs.Count; j++)
                {
                    sdi1 += Math.Abs(smi - metrs[j]);
                }
                sdi1 /= period;

                // Unlike CalculateAll, a zero deviation here leaves the result null instead of
                // repeating an earlier value.
                if (sdi1 != 0)
                {
                    val = (metrs[metrs.Count - 1] - smi)/((decimal) 0.015*sdi1);
                }

                var datas2 = new List<decimal?> {val};

                return new IndicatorData(osd[osd.Count - 1].Date, datas2);
            }

            return null;
        }

        #endregion
    }

    #endregion CCI
}
