/*
 * Computes and draws the Average Directional Index and its two directional lines, DMI+ and DMI−,
 * as three series. Update runs either CalculateAll, which rebuilds every bar and refills the
 * per-bar true-range and directional-movement lists, or CalculateLast, which rewrites only the
 * latest bars using those stored lists. Each output entry holds the ADX, DMI+ and DMI− in Values
 * 0, 1 and 2, and the legend entries and the three pens follow that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using Markers.Compatibility.Charting;
using Markers.Persistency;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;
using Markers.View.Charting.Series;
using Drawing = System.Drawing;
using System.Windows.Media;
using Markers.View.Charting.UserControls;

namespace Markers.View.Charting.Indicators
{
    /// <summary>
    /// The ADX line is drawn with the base Pen. The DMI+ and DMI− lines use altPen and altPen2,
    /// whose colours follow Color2 and Color3.
    /// </summary>
    public class ADX : IndicatorSeries
    {
        /// <summary>
        /// The null default raises no change callback. Each later assignment goes through
        /// OnColor2PropertyChanged to the instance handler.
        /// </summary>
        public static readonly DependencyProperty Color2Property =
            DependencyProperty.Register("Color2", typeof(SolidColorBrush), typeof(ADX),
                                        new UIPropertyMetadata(null, OnColor2PropertyChanged));

        [Category("Markers Settings")]
        public SolidColorBrush Color2
        {
            get { return (SolidColorBrush)GetValue(Color2Property); }
            set { SetValue(Color2Property, value); }
        }

        private static void OnColor2PropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as ADX).OnColor2Changed((SolidColorBrush)e.NewValue);
        }

        /// <summary>
        /// Keeps the GDI pen for the DMI+ line in step with the WPF brush, then asks the host panel
        /// to redraw its default layer so the change shows at once.
        /// </summary>
        private void OnColor2Changed(SolidColorBrush value)
        {
            var color = value.Color.ToDrawingColor();

            altPen.Color = color;
            Host.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
        }

        public static readonly DependencyProperty Color3Property =
            DependencyProperty.Register("Color3", typeof(SolidColorBrush), typeof(ADX),
                                        new UIPropertyMetadata(null, OnColor3PropertyChanged));

        [Category("Markers Settings")]
        public SolidColorBrush Color3
        {
            get { return (SolidColorBrush)GetValue(Color3Property); }
            set { SetValue(Color3Property, value); }
        }

        private static void OnColor3PropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as ADX).OnColor3Changed((SolidColorBrush)e.NewValue);
        }

        private void OnColor3Changed(SolidColorBrush value)
        {
            var color = value.Color.ToDrawingColor();

            altPen2.Color = color;
            Host.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
        }

        /// <summary>
        /// GDI pens for the vice lines: GetDrawingPen hands altPen to line index 1 and altPen2 to
        /// any other vice line.
        /// </summary>
        protected Drawing.Pen altPen;
        protected Drawing.Pen altPen2;

        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }

        /// <summary>
        /// Per-bar true range, +DM and −DM, indexed by bar position with a zero at index 0.
        /// CalculateAll refills them and CalculateLast extends or rewrites their tail, so they must
        /// outlive a single Update call.
        /// </summary>
        private readonly List<decimal> tmpTr = new List<decimal>();
        private readonly List<decimal> tmpDmUp = new List<decimal>();
        private readonly List<decimal> tmpDmDown = new List<decimal>();

        public ADX(ChartPanel host)
            : base(host)
        {
            Adapter = new PersistencyAdapter();
            // One main line and two vice lines, for the ADX, DMI+ and DMI− values in that order.
            InitLineTypes(SeriesLineType.MainSolid, SeriesLineType.ViceSolid, SeriesLineType.ViceSolid);

            string format = "{0} ({1})";
            legendItems[1].Name = string.Format(format, ShortName + " DMI+", Period);
            legendItems[2].Name = string.Format(format, ShortName + " DMI-", Period);

            // The pens must exist before the defaults below assign Color2 and Color3, because
            // those assignments run the change handlers that recolour the pens.
            altPen = new Drawing.Pen(defaultPen.Brush, BaseLineWidth);
            altPen2 = new Drawing.Pen(defaultPen.Brush, BaseLineWidth);

            IndicatorDefaultSettings def = DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(
                c => c.Type == this.ToIndicatorType());

            // Without a default-settings entry for this indicator type, the base defaults and the
            // pens' initial brush stay in place.
            if (def != null)
            {
                BaseLineWidth = def.BaseLineWidth;
                Color = def.Color;
                Color2 = def.Color2;
                Color3 = def.Color3;
                Period = def.Period;
            }
        }

        /// <summary>
        /// Appends the legend entries for the DMI+ and DMI− lines after the base entries; their
        /// names, which include the period, are filled in later.
        /// </summary>
        protected override void InitLegend()
        {
            base.InitLegend();

            legendItems.Add(new LegendItem
                                {
                                    Name = ShortName,
                                    Color = Color2
                                });

            legendItems.Add(new LegendItem
                                {
                                    Name = ShortName,
                                    Color = Color3
                                });
        }

        /// <summary>
        /// Stored values are multiplied by Scales before formatting. A missing value shows as the
        /// unknown-value text, as it does for every bar in CalculateAll's warm-up span.
        /// </summary>
        protected override void UpdateLegendValues(IndicatorData currentValue)
        {
            string unknownValueToString = UILabelFormats.UnknownValueToString;

            string format = "{0} ({1})";
            legendItems[0].Name = string.Format(format, ShortName, Period);
            legendItems[1].Name = string.Format(format, ShortName + " DMI+", Period);
            legendItems[2].Name = string.Format(format, ShortName + " DMI-", Period);

            legendItems[1].Color = Color2;
            legendItems[2].Color = Color3;

            legendItems[0].Price = currentValue.Values[0].HasValue ? (currentValue.Values[0].Value * (decimal)Scales).PricingFormat() : unknownValueToString;
            legendItems[1].Price = currentValue.Values[1].HasValue ? (currentValue.Values[1].Value * (decimal)Scales).PricingFormat() : unknownValueToString;
            legendItems[2].Price = currentValue.Values[2].HasValue ? (currentValue.Values[2].Value * (decimal)Scales).PricingFormat() : unknownValueToString;
        }

        public override void Update(bool isHistoricalUpdate = true)
        {
            // A historical update starts from nothing; an incremental one keeps the existing
            // series and merges new results into its tail.
            if (isHistoricalUpdate)
            {
                values.Clear();
            }

            OrderedStockDataCollection osd = ItemsSource;
            if (osd == null || osd.Count == 0)
            {
                return;
            }

            if (isHistoricalUpdate || tmpTr.Count == 0)
            {
                // The temp lists are refilled here and reused by later incremental calls to
                // CalculateLast; until a calculation has filled them, every update is a full one.
                values = CalculateAll(osd, Period, tmpTr, tmpDmUp, tmpDmDown);
            }
            else
            {
                // CalculateLast returns entries only for the bars it recomputed, oldest first. An
                // entry for the bar already at the end replaces it, and a later bar is appended.
                List<IndicatorData> calcLast = CalculateLast(osd, Period, tmpTr, tmpDmUp, tmpDmDown);
                foreach (IndicatorData data in calcLast)
                {
                    // Assumes values is not empty, which holds once a full calculation has
                    // produced results.
                    if (values[values.Count - 1].DateTime == data.DateTime)
                    {
                        values[values.Count - 1] = data;
                    }
                    else
                    {
                        values.Add(data);
                    }
                }
            }

            base.Update(isHistoricalUpdate);
        }

        /// <summary>
        /// Builds one entry per bar in three steps. First it takes each bar's true range and
        /// directional movement. Then it applies Wilder smoothing to get DMI+ and DMI−. Finally it
        /// smooths the DX from CalcAdx a second time to get the ADX. The lists passed in are
        /// cleared and refilled for later CalculateLast calls.
        /// </summary>
        public static List<IndicatorData> CalculateAll(OrderedStockDataCollection osd, decimal period, List<decimal> tmpTr, List<decimal> tmpDmUp, List<decimal> tmpDmDown)
        {
            tmpTr.Clear();
            tmpDmUp.Clear();
            tmpDmDown.Clear();

            List<IndicatorData> result = new List<IndicatorData>();
            if (osd == null || osd.Count == 0)
            {
                return result;
            }

            // A history that is too short returns an empty list and leaves the temp lists empty,
            // so Update keeps choosing a full calculation. With period 14 the gate is 178 bars.
            if (osd.Count >= 2 * period + 150)
            {
                // Bar 0 has no previous bar, so a zero keeps each list's index equal to the bar
                // index.
                tmpTr.Add(0);
                tmpDmUp.Add(0);
                tmpDmDown.Add(0);

                decimal[] DIp = new decimal[osd.Count];
                decimal[] DIm = new decimal[osd.Count];

                for (int i = 1; i < osd.Count; i++)
                {
                    decimal lastClose = osd[i - 1].Close;

                    // True range is the largest of high−low and the distances of the high and the
                    // low from the prior close. Example: prior close 9, high 11 and low 8.5 give
                    // max(2.5, 2, 0.5) = 2.5.
                    tmpTr.Add(osd[i].High - osd[i].Low);
                    tmpTr[i] = Math.Max(tmpTr[i], Math.Abs(osd[i].High - lastClose));
                    tmpTr[i] = Math.Max(tmpTr[i], Math.Abs(osd[i].Low - lastClose));
                    // Only the larger of the up move and the down move counts, and only when it is
                    // positive; ties give zero to both. Example: prior high 10 and low 8, now high
                    // 11 and low 8.5: up move 1, down move −0.5, so +DM is 1 and −DM is 0.
                    if (osd[i].High - osd[i - 1].High > osd[i - 1].Low - osd[i].Low)
                    {
                        tmpDmUp.Add(Math.Max(decimal.Zero, osd[i].High - osd[i - 1].High));
                    }
                    else
                    {
                        tmpDmUp.Add(decimal.Zero);
                    }
                    if (osd[i - 1].Low - osd[i].Low > osd[i].High - osd[i - 1].High)
                    {
                        tmpDmDown.Add(Math.Max(decimal.Zero, osd[i - 1].Low - osd[i].Low));
                    }
                    else
                    {
                        tmpDmDown.Add(decimal.Zero);
                    }
                }

                // These are running Wilder sums. DMI+ and DMI− are ratios of these sums, so their
                // common scale cancels out.
                decimal a = 0, diPlus1 = 0, diMinus1 = 0;

                decimal iStart = period;

                for (int i = (int)iStart; i < osd.Count; i++)
                {
                    // The first smoothed value, at bar index period, is the plain sum of entries 1
                    // to period and skips the zero at index 0.
                    if (i == iStart)
                    {
                        for (int j = 1; j < period + decimal.One; j++)
                        {
                            a += tmpTr[j];
                            diPlus1 += tmpDmUp[j];
                            diMinus1 += tmpDmDown[j];
                        }
                    }
                    else
                    {
                        // Wilder smoothing drops one period-th of the running sum and adds the new
                        // bar. Example with period 14: sum 28 and new value 3 give 28 − 2 + 3 =
                        // 29.
                        a = a - a / period + tmpTr[i];
                        diPlus1 = diPlus1 - diPlus1 / period + tmpDmUp[i];
                        diMinus1 = diMinus1 - diMinus1 / period + tmpDmDown[i];
                    }
                    // A zero smoothed true range (every bar flat with an unchanged close) gives
                    // zero, as CalcAdx does for a zero sum.
                    DIp[i] = a == 0 ? 0 : 100 * (diPlus1 / a);
                    DIm[i] = a == 0 ? 0 : 100 * (diMinus1 / a);

                }

                // With iStart = 2·period − 2, the ADX begins at index 2·iStart, which is 52 for
                // period 14.
                iStart = 2 * period - 2;

                decimal? sum = null;
                for (int i = 0; i < osd.Count; i++)
                {
                    if (i >= iStart * 2)
                    {
                        // The ADX is seeded as the mean of the period − 1 DX values at indices
                        // period through iStart, e.g. 14 to 26 for period 14.
                        if (i == iStart * 2)
                        {
                            decimal res = 0;
                            sum = res;
                            for (int j = (int)period; j < iStart + decimal.One; j++)
                            {
                                res = CalcAdx(DIp[j], DIm[j]);
                                sum += res;
                            }
                            sum = sum / (period - decimal.One);
                        }
                        else
                        {
                            decimal temp = CalcAdx(DIp[i], DIm[i]);
                            // Wilder smoothing of DX into the ADX, written as an average: the old
                            // value is weighted period − 1 and the new DX is weighted 1.
                            sum = (sum * (period - decimal.One) + temp) / period;
                        }
                    }
                    // Values are shown only from 150 bars after the ADX starts, e.g. from index
                    // 202 for period 14. Earlier entries hold three nulls.
                    if (i >= iStart * 2 + 150)
                    {
                        // AddValue has just appended this bar's entry, so result[i] is that entry.
                        AddValue(osd[i].Date, sum, result);
                        result[i].Values.Add(DIp[i]);
                        result[i].Values.Add(DIm[i]);
                    }
                    else
                    {
                        AddValue(osd[i].Date, null, result);
                        result[i].Values.Add(null);
                        result[i].Values.Add(null);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Recomputes the last bar already stored plus any bars added since, and reuses the stored
        /// true range and directional movement of older bars. DMI and ADX are rebuilt over a
        /// trailing window, and only entries for the recomputed bars are returned. It needs lists
        /// filled by CalculateAll, so that index i − 1 exists for the first bar touched.
        /// </summary>
        public static List<IndicatorData> CalculateLast(OrderedStockDataCollection osd, decimal period, List<decimal> tmpTr, List<decimal> tmpDmUp, List<decimal> tmpDmDown)
        {
            List<IndicatorData> result = new List<IndicatorData>();
            if (osd == null || osd.Count == 0)
            {
                return result;
            }

            if (osd.Count >= 2 * period + 150)
            {
                decimal[] DIp = new decimal[osd.Count];
                decimal[] DIm = new decimal[osd.Count];

                // diNoDirty is the number of bars added since the lists were last sized. The first
                // bar touched is the last one already stored. Example: the lists hold 300 bars and
                // osd has 302, so diNoDirty is 2 and bars 299 to 301 are recomputed.
                int diNoDirty = osd.Count - tmpTr.Count;
                int iStart = osd.Count - 1 - diNoDirty;

                for (int i = iStart; i < osd.Count; i++)
                {
                    decimal lastClose = osd[i - 1].Close;

                    // Entries for stored bars are overwritten and new bars are appended in order,
                    // so each append lands at index i.
                    if (i < tmpTr.Count)
                    {
                        tmpTr[i] = osd[i].High - osd[i].Low;
                    }
                    else
                    {
                        tmpTr.Add(osd[i].High - osd[i].Low);
                    }
                    tmpTr[i] = Math.Max(tmpTr[i], Math.Abs(osd[i].High - lastClose));
                    tmpTr[i] = Math.Max(tmpTr[i], Math.Abs(osd[i].Low - lastClose));
                    if (osd[i].High - osd[i - 1].High > osd[i - 1].Low - osd[i].Low)
                    {
                        if (i < tmpDmUp.Count)
                        {
                            tmpDmUp[i] = Math.Max(decimal.Zero, osd[i].High - osd[i - 1].High);
                        }
                        else
                        {
                            tmpDmUp.Add(Math.Max(decimal.Zero, osd[i].High - osd[i - 1].High));
                        }
                    }
                    else
                    {
                        if (i < tmpDmUp.Count)
                        {
                            tmpDmUp[i] = 0;
                        }
                        else
                        {
                            tmpDmUp.Add(0);
                        }
                    }
                    if (osd[i - 1].Low - osd[i].Low > osd[i].High - osd[i - 1].High)
                    {
                        if (i < tmpDmDown.Count)
                        {
                            tmpDmDown[i] = Math.Max(decimal.Zero, osd[i - 1].Low - osd[i].Low);
                        }
                        else
                        {
                            tmpDmDown.Add(Math.Max(decimal.Zero, osd[i - 1].Low - osd[i].Low));
                        }
                    }
                    else
                    {
                        if (i < tmpDmDown.Count)
                        {
                            tmpDmDown[i] = decimal.Zero;
                        }
                        else
                        {
                            tmpDmDown.Add(decimal.Zero);
                        }
                    }
                }

                decimal a = 0, diPlus1 = 0, diMinus1 = 0;

                decimal iStart1;

                // DMI is smoothed over a trailing window only. With more than 2·period + 248 bars
                // the window starts at Count − 250 − period + 2, otherwise at period as in
                // CalculateAll. Example: 500 bars and period 14 give a start of 238.
                if (osd.Count > 2 * period - 2 + 250)
                {
                    iStart1 = osd.Count - 250 - period + 2;
                }
                else
                {
                    iStart1 = period;
                }

                for (int i = (int)iStart1; i < osd.Count; i++)
                {
                    if (i == iStart1)
                    {
                        for (int j = 1; j < period + decimal.One; j++)
                        {
                            a += tmpTr[j];
                            diPlus1 += tmpDmUp[j];
                            diMinus1 += tmpDmDown[j];
                        }
                    }
                    else
                    {
                        a = a - a / period + tmpTr[i];
                        diPlus1 = diPlus1 - diPlus1 / period + tmpDmUp[i];
                        diMinus1 = diMinus1 - diMinus1 / period + tmpDmDown[i];
                    }

                    DIp[i] = a == 0 ? 0 : 100 * (diPlus1 / a);
                    DIm[i] = a == 0 ? 0 : 100 * (diMinus1 / a);

                }

                // The ADX pass uses the same start, so its offsets mirror CalculateAll shifted by
                // iStart. The seed lands at iStart + 4·period − 4, e.g. 238 + 52 = 290.
                if (osd.Count > 2 * period - 2 + 250)
                {
                    iStart = (int)(osd.Count - 250 - period + 2);
                }
                else
                {
                    iStart = 0;
                }

                iStart1 = iStart + 2 * period - 2;

                decimal? sum = null;
                for (int i = iStart; i < osd.Count; i++)
                {
                    if (i >= iStart1 + (2 * period - 2))
                    {
                        if (i == iStart1 + (2 * period - 2))
                        {
                            decimal res = 0;
                            sum = res;
                            decimal firstIndex = iStart + period;
                            // The seed averages the DX values from iStart + period to iStart1,
                            // e.g. 252 to 264.
                            for (int j = (int)firstIndex; j < iStart1 + decimal.One; j++)
                            {
                                res = CalcAdx(DIp[j], DIm[j]);
                                sum += res;
                            }
                            sum = sum / (period - decimal.One);
                        }
                        else
                        {
                            decimal temp = CalcAdx(DIp[i], DIm[i]);
                            sum = (sum * (period - decimal.One) + temp) / period;
                        }
                    }
                    // iStart now holds the window start, so this recomputes the first loop's start
                    // from the unchanged diNoDirty. That way exactly the recomputed bars are
                    // returned, each as the entry AddValue just appended.
                    if (i >= osd.Count - 1 - diNoDirty)
                    {
                        AddValue(osd[i].Date, sum, result);
                        result[result.Count - 1].Values.Add(DIp[i]);
                        result[result.Count - 1].Values.Add(DIm[i]);
                    }
                }
            }
            return result;
        }

        public override Drawing.Pen GetDrawingPen(SeriesLineType lineType, int lineIdx)
        {
            switch (lineType)
            {
                case SeriesLineType.MainSolid:
                    return Pen;
                case SeriesLineType.ViceSolid:
                    return (lineIdx == 1) ? altPen : altPen2;
            }
            return Pen;
        }

        /// <summary>
        /// DX is 100·|DI+ − DI−| / (DI+ + DI−), or zero when both are zero. Example: 30 and 10 give
        /// 100·20/40 = 50.
        /// </summary>
        private static decimal CalcAdx(decimal num1, decimal num2)
        {
            decimal den = num1 + num2;
            if (den == 0)
                return decimal.Zero;
            return ((100 * Math.Abs(num1 - num2)) / den);
        }

        /// <summary>
        /// Writes the current settings, with colours as strings, into the Adapter instance that
        /// this series serializes.
        /// </summary>
        public override void UpdateAdapter()
        {
            Adapter.Type = this.ToIndicatorType();
            Adapter.ColorString = Color.Color.ToSerializableString();
            Adapter.ColorString2 = Color2.Color.ToSerializableString();
            Adapter.ColorString3 = Color3.Color.ToSerializableString();
            Adapter.BaseLineWidth = BaseLineWidth;
            Adapter.Period = Period;
        }

        /// <summary>
        /// Builds a separate adapter from the current settings and leaves the Adapter property
        /// untouched.
        /// </summary>
        public PersistencyAdapter CreateAdapter()
        {
            PersistencyAdapter result = new PersistencyAdapter
                                        {
                                            Type = this.ToIndicatorType(),
                                            ColorString = Color.Color.ToSerializableString(),
                                            ColorString2 = Color2.Color.ToSerializableString(),
                                            ColorString3 = Color3.Color.ToSerializableString(),
                                            BaseLineWidth = BaseLineWidth,
                                            Period = Period
                                        };
            return result;
        }

        /// <summary>
        /// Assigning Color2 and Color3 runs their change handlers, so the vice pens are recoloured
        /// and the host is redrawn.
        /// </summary>
        public override void RestoreFromAdapter()
        {
            Color = new SolidColorBrush(Adapter.ColorString.ToColor());
            Color2 = new SolidColorBrush(Adapter.ColorString2.ToColor());
            Color3 = new SolidColorBrush(Adapter.ColorString3.ToColor());
            BaseLineWidth = Adapter.BaseLineWidth;
            Period = Adapter.Period;
        }

        /// <summary>
        /// Gives this nested adapter its own XML type name, distinct from the other classes also
        /// named PersistencyAdapter.
        /// </summary>
        [System.Xml.Serialization.XmlType(TypeName = "ADXPersistencyAdapter")]
        public class PersistencyAdapter : IndicatorSeries.PersistencyAdapter
        {
            [SerializationTarget]
            public string ColorString2 { get; set; }

            [SerializationTarget]
            public string ColorString3 { get; set; }

            public PersistencyAdapter() { }
        }
    }
}
