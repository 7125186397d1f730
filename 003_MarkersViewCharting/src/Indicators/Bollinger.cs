/*
 * Draws Bollinger Bands: a simple moving average of closes over Period, with upper and lower bands
 * placed Period2 standard deviations away. The deviation divides by Period, so it is the
 * population form. Each IndicatorData holds three values in the order upper, middle, lower. The
 * full path builds the middle line with CalcBollMidAll, then CalcBollDevAll puts the upper band in
 * front and appends the lower band; the incremental path assembles the same order for the last bar
 * only. Update merges that single point into the stored values by date, the legend shows the band
 * prices scaled by Scales, and settings round-trip through a PersistencyAdapter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Markers.Compatibility.Charting;
using Markers.Persistency;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;
using Markers.View.Charting.Series;
using Markers.View.Charting.UserControls;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Linq;

namespace Markers.View.Charting.Indicators
{
    public class Bollinger : IndicatorSeries
    {
        #region Period2

        /// <summary>
        /// Multiplier for the band width, default 2. Unlike Period, it is not a bar count.
        /// </summary>
        public static readonly DependencyProperty Period2Property =
            DependencyProperty.Register("Period2", typeof (decimal), typeof (Bollinger),
                                        new UIPropertyMetadata(new decimal(2), OnPropertyChanged));

        [System.ComponentModel.Category("Markers Settings")]
        public decimal Period2
        {
            get { return (decimal) GetValue(Period2Property); }
            set { SetValue(Period2Property, value); }
        }

        #endregion

        #region PersistencyAdapter

        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }

        #region PersistencyClass

        /// <summary>
        /// The new modifier hides the base nested adapter type, so this class's Adapter property
        /// has the Period2 field.
        /// </summary>
        [XmlType(TypeName = "BollingerPersistencyAdapter")]
        public new class PersistencyAdapter : IndicatorSeries.PersistencyAdapter
        {
            [SerializationTarget]
            public decimal Period2 { get; set; }
        }

        #endregion

        #endregion PersistencyAdapter

        #region Bollinger()

        public Bollinger(ChartPanel host, SolidColorBrush color)
            : base(host, color)
        {
            Adapter = new PersistencyAdapter();
            // Three lines, in value order: upper solid, middle dashed, lower solid.
            InitLineTypes(SeriesLineType.MainSolid, SeriesLineType.MainDash, SeriesLineType.MainSolid);
            const string nameFormat = "{0} ({1};{2})";
            // The same names are set again in UpdateLegendValues, so they follow later changes to
            // Period or Period2.
            legendItems[0].Name = string.Format(nameFormat, ShortName + "Up", Period, Period2);
            legendItems[1].Name = string.Format(nameFormat, ShortName + "Down", Period, Period2);
            IndicatorDefaultSettings ids =
                DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(
                    c => c.Type == this.ToIndicatorType());
            if (ids != null)
            {
                BaseLineWidth = ids.BaseLineWidth;
                Color = ids.Color;
                Period = ids.Period;
                Period2 = ids.Period2;
            }
        }

        protected override void InitLegend()
        {
            base.InitLegend();
            // Adds an entry with the plain short name after those the base class creates.
            legendItems.Add(new LegendItem {Name = ShortName, Color = Color});
        }

        protected override void UpdateLegendValues(IndicatorData currentValue)
        {
            string unknownValue = UILabelFormats.UnknownValueToString;
            const string nameFormat = "{0} ({1};{2})";
            legendItems[0].Name = string.Format(nameFormat, ShortName + "Up", Period, Period2);
            legendItems[1].Name = string.Format(nameFormat, ShortName + "Down", Period, Period2);
            // Values[0] is the upper band and Values[2] the lower; the middle value is not shown
            // as a legend price. Both prices are multiplied by Scales before formatting.
            legendItems[0].Price = currentValue.Values[0] != null
                                       ? (currentValue.Values[0].Value*(decimal) Scales).PricingFormat()
                                       : unknownValue;
            legendItems[1].Price = currentValue.Values[2] != null
                                       ? (currentValue.Values[2].Value*(decimal) Scales).PricingFormat()
                                       : unknownValue;
        }

        protected override string GetBadgeInfoPeriods()
        {
            // Badge text lists both settings; for example, period 20 and multiplier 2 give "20;
            // 2".
            return string.Format("{0}; {1}", Period.ToString(), Period2.ToString());
        }

        #endregion

        #region public override void Update(bool isHistoricalUpdate=true)

        public override void Update(bool isHistoricalUpdate = true)
        {
            if (isHistoricalUpdate)
            {
                values.Clear();
            }
            if (ItemsSource == null || ItemsSource.Count == 0)
            {
                return;
            }
            OrderedStockDataCollection osd = ItemsSource;

            if (isHistoricalUpdate)
            {
                values = CalculateAll(osd, Period, Period2);
            }
            else
            {
                // When the date equals the last stored point, the forming bar is replaced;
                // otherwise a new bar is appended. The count check lets this run even when values
                // is empty.
                IndicatorData indicatorData = CalculateLast(osd, Period, Period2);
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

        #endregion

        #region public static List<IndicatorData> CalculateAll(OrderedStockDataCollection osd, decimal period, decimal period2)

        public static List<IndicatorData> CalculateAll(OrderedStockDataCollection osd, decimal period, decimal period2)
        {
            var datas = new List<IndicatorData>();
            if (osd == null || osd.Count == 0)
            {
                return datas;
            }
            // Order matters: CalcBollDevAll reads the middle value at index 0 of each entry and
            // then places the bands around it.
            CalcBollMidAll(osd, datas, period);
            CalcBollDevAll(osd, datas, period, period2);
            return datas;
        }

        #endregion


        #region public static IndicatorData CalculateLast(OrderedStockDataCollection osd, decimal period, decimal period2)

        public static IndicatorData CalculateLast(OrderedStockDataCollection osd, decimal period, decimal period2)
        {
            if (osd == null || osd.Count == 0)
            {
                return null;
            }
            decimal?[] midBoll = CalcBollMidLast(osd, period);
            decimal?[] bollDevs = CalcBollDevLast(osd, midBoll, period, period2);
            // Same order as the full calculation (upper, middle, lower); the middle comes from the
            // last slot filled by CalcBollMidLast.
            var datas = new List<decimal?> {bollDevs[0], midBoll[midBoll.Length - 1], bollDevs[1]};
            return new IndicatorData(osd[osd.Count - 1].Date, datas);
        }

        #endregion

        #region private void CalcBollMidAll(OrderedStockDataCollection osd, List<IndicatorData> datas, decimal period)

        private static void CalcBollMidAll(OrderedStockDataCollection osd, List<IndicatorData> datas, decimal period)
        {
            for (var i = 0; i < osd.Count; i++)
            {
                decimal? val = null;

                decimal sum = 0;

                // The window is full from index period - 1, and earlier bars get a null middle
                // value. For example, period 3 with closes 10, 11 and 12 gives 11 at index 2.
                if (i - period + 1 > -1)
                {
                    for (var j = (int) (i - period + 1); j < i + 1; j++)
                    {
                        sum += osd[j].Close;
                    }
                    val = sum/period;
                }

                AddValue(osd[i].Date, val, datas);
            }
        }

        #endregion

        #region private decimal?[] CalcBollMidLast(OrderedStockDataCollection osd, decimal period)

        private static decimal?[] CalcBollMidLast(OrderedStockDataCollection osd, decimal period)
        {
            var datas = new decimal?[osd.Count];
            var i = osd.Count - 1;
            // Values are filled only when a full window ends at the last bar, reaching back at most
            // 2*(period+1) before it; otherwise every slot stays null and CalcBollDevLast yields null bands.
            if (i - period + 1 > -1)
            {
                // The inner sum covers the window ending at the last bar on every pass, so each
                // filled slot gets that same mean. CalcBollDevLast reads only slot i - period + 1,
                // which lies inside the filled range.
                for (var i2 = (int) Math.Max(0m, i - 2*(period + 1)); i2 < osd.Count; i2++)
                {
                    decimal? val = null;

                    decimal sum = 0;

                    if (i - period + 1 > -1)
                    {
                        for (var j = (int) (i - period + 1); j < i + 1; j++)
                        {
                            sum += osd[j].Close;
                        }
                        val = sum/period;
                    }

                    datas[i2] = val;
                }
            }
            return datas;
        }

        #endregion

        #region private void CalcBollDevAll(OrderedStockDataCollection osd, List<IndicatorData> datas, decimal period, decimal period2)

        private static void CalcBollDevAll(OrderedStockDataCollection osd, List<IndicatorData> datas, decimal period,
                                           decimal period2)
        {
            // midBoll keeps only the non-null middle values, so its index k belongs to bar k +
            // period - 1; midBoll[i - period + 1] is therefore the middle line at bar i.
            var midBoll = new List<double>();
            foreach (var indicatorData in datas)
            {
                if (indicatorData.Values[0] != null)
                {
                    midBoll.Add((double) indicatorData.Values[0].Value);
                }
            }

            for (var i = 0; i < osd.Count; i++)
            {
                decimal sum = 0;
                decimal? boll = null;
                decimal? boll2 = null;

                if (i - period + 1 > -1)
                {
                    for (var j = (int) (i - period + 1); j < i + 1; j++)
                    {
                        // Squared distances from the middle value are computed through double and
                        // cast back to decimal.
                        sum += (decimal) Math.Pow((double) (osd[j].Close - (decimal) midBoll[(int) (i - period + 1)]), 2);
                    }

                    // Example: closes 10, 11 and 12 with period 3 give a mean of 11 and squared
                    // distances summing to 2. That is a variance of 2/3 and a deviation of about
                    // 0.816, so with Period2 at 2 the bands are about 12.63 and 9.37.
                    boll = (decimal) midBoll[(int) (i - period + 1)] + period2*(decimal) Math.Sqrt((double) (sum/period));
                    boll2 = (decimal) midBoll[(int) (i - period + 1)] - period2*(decimal) Math.Sqrt((double) (sum/period));
                }
                // Index 0 becomes the upper band and the middle value moves to index 1. Bars
                // before the first full window get nulls in both band slots.
                datas[i].Values.Insert(0, boll);
                datas[i].Values.Add(boll2);
            }
        }

        #endregion

        #region private decimal?[] CalcBollDevLast(OrderedStockDataCollection osd, decimal?[] datas, decimal period, decimal period2)

        private static decimal?[] CalcBollDevLast(OrderedStockDataCollection osd, decimal?[] datas, decimal period,
                                                  decimal period2)
        {
            var i = osd.Count - 1;

            decimal sum = 0;
            decimal? boll = null;
            decimal? boll2 = null;

            // The null check covers a slot that CalcBollMidLast left empty because the last bar
            // had no full window.
            if (i - period + 1 > -1 && datas[(int) (i - period + 1)] != null)
            {
                for (var j = (int) (i - period + 1); j < i + 1; j++)
                {
                    sum += (decimal) Math.Pow((double) (osd[j].Close - datas[(int) (i - period + 1)].Value), 2);
                }

                boll = datas[(int) (i - period + 1)].Value + period2*(decimal) Math.Sqrt((double) (sum/period));
                boll2 = datas[(int) (i - period + 1)].Value - period2*(decimal) Math.Sqrt((double) (sum/period));
            }

            // Returns the upper band then the lower; both are null when no band could be computed.
            return new[] {boll, boll2};
        }

        #endregion


        #region public override void UpdateAdapter()

        public override void UpdateAdapter()
        {
            // Writes into the existing Adapter; CreateAdapter returns a new instance with the same
            // fields.
            Adapter.Type = this.ToIndicatorType();
            Adapter.ColorString = Color.Color.ToSerializableString();
            Adapter.BaseLineWidth = BaseLineWidth;
            Adapter.Period = Period;
            Adapter.Period2 = Period2;
        }

        public PersistencyAdapter CreateAdapter()
        {
            return new PersistencyAdapter
                {
                    Type = this.ToIndicatorType(),
                    ColorString = Color.Color.ToSerializableString(),
                    BaseLineWidth = BaseLineWidth,
                    Period = Period,
                    Period2 = Period2
                };
        }

        #endregion

        #region public override void RestoreFromAdapter()

        public override void RestoreFromAdapter()
        {
            // Restores the same fields that UpdateAdapter writes, turning the colour string into a
            // new solid brush.
            Color = new SolidColorBrush(Adapter.ColorString.ToColor());
            BaseLineWidth = Adapter.BaseLineWidth;
            Period = Adapter.Period;
            Period2 = Adapter.Period2;
        }

        #endregion
    }
}
