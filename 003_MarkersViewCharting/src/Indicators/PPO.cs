/*
 * Computes and draws a two-line percentage oscillator over closing prices. The first line is the
 * gap between a short and a long exponential moving average of the close, divided by the long one.
 * The second line is a period3 moving average of that ratio, drawn dashed with altPen. Update
 * chooses between two paths: CalculateAll rebuilds every point from the first bar, and
 * CalculateLast recomputes only the newest point from a warm-up window and merges it into values.
 * OnColor2Changed keeps altPen's colour in step with Color2. Settings round-trip through Adapter
 * via UpdateAdapter and RestoreFromAdapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Markers.Compatibility.Charting;
using Markers.Persistency;
using Markers.Persistency.Adapters;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Series;
using Markers.View.Charting.UserControls;

namespace Markers.View.Charting.Indicators
{
    internal class PPO : MABasedSeries
    {
        #region Dependency Properties

        /// <summary>
        /// The default second period is 30 and the default third is 9; changes to either go through
        /// the same OnPropertyChanged handler.
        /// </summary>
        public static readonly DependencyProperty Period2Property =
            DependencyProperty.Register("Period2", typeof(decimal), typeof(PPO),
                new UIPropertyMetadata((decimal)30, OnPropertyChanged));

        public static readonly DependencyProperty Period3Property =
            DependencyProperty.Register("Period3", typeof(decimal), typeof(PPO),
                new UIPropertyMetadata((decimal)9, OnPropertyChanged));

        /// <summary>
        /// Color2 has no default brush, so it stays null until the constructor's default settings
        /// or RestoreFromAdapter assign one.
        /// </summary>
        public static readonly DependencyProperty Color2Property =
            DependencyProperty.Register("Color2", typeof(SolidColorBrush), typeof(PPO),
                new UIPropertyMetadata(null, OnColor2PropertyChanged));

        [System.ComponentModel.Category("Markers Settings")]
        public decimal Period2
        {
            get
            {
                return (decimal)GetValue(Period2Property);
            }

            set
            {
                SetValue(Period2Property, value);
            }
        }

        [System.ComponentModel.Category("Markers Settings")]
        public decimal Period3
        {
            get
            {
                return (decimal)GetValue(Period3Property);
            }

            set
            {
                SetValue(Period3Property, value);
            }
        }

        [System.ComponentModel.Category("Markers Settings")]
        public SolidColorBrush Color2
        {
            get
            {
                return (SolidColorBrush)GetValue(Color2Property);
            }

            set
            {
                SetValue(Color2Property, value);
            }
        }

        private static void OnColor2PropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            PPO obj = source as PPO;
            obj.OnColor2Changed((SolidColorBrush)e.NewValue);
        }

        /// <summary>
        /// Copies the new colour into the existing altPen rather than replacing it, so
        /// GetDrawingPen keeps returning the same pen object, then redraws the plot area. It relies
        /// on altPen already existing, which the constructor arranges.
        /// </summary>
        private void OnColor2Changed(SolidColorBrush value)
        {
            var c = value.Color.ToDrawingColor();
            altPen.Color = c;
            Host.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
        }
        #endregion
        
        /// <summary>
        /// Pen for the dashed second line, created in the constructor from the default pen's brush
        /// and recoloured whenever Color2 changes.
        /// </summary>
        protected System.Drawing.Pen altPen;

        /// <summary>
        /// UpdateAdapter fills these saved settings and RestoreFromAdapter reads them back.
        /// </summary>
        [SerializationTarget]
        public PersistencyAdapter3Period Adapter { get; set; }

        public PPO(ChartPanel host) : base(host)
        {
            Adapter = new PersistencyAdapter3Period();
            // Sets up two lines: index 0 is the solid oscillator, and index 1 is the dashed
            // average that GetDrawingPen maps to altPen.
            InitLineTypes(new[] { SeriesLineType.MainSolid, SeriesLineType.ViceDash });
            // altPen must exist before the settings block below, because assigning Color2 fires
            // OnColor2Changed, which writes to altPen.
            altPen = new System.Drawing.Pen(defaultPen.Brush, BaseLineWidth);
            // Takes the first stored default-settings entry for this indicator type; when none
            // exists, the dependency-property defaults stay in force.
            var settings = DefaultSettings.Instance.IndicatorsDefaultSettings
                .FirstOrDefault(c => c.Type == IndicatorTypeExtensions.ToIndicatorType(this));
            if (settings != null)
            {
                BaseLineWidth = settings.BaseLineWidth;
                Color = settings.Color;
                Color2 = settings.Color2;
                Period = settings.Period;
                Period2 = settings.Period2;
                Period3 = settings.Period3;
            }
        }

        /// <summary>
        /// Produces badge text such as "12; 30; 9" for Period 12, Period2 30 and Period3 9.
        /// </summary>
        protected override String GetBadgeInfoPeriods()
        {
            return String.Format("{0}; {1}; {2}", Period.ToString(), Period2.ToString(), Period3.ToString());
        }

        /// <summary>
        /// A historical update discards values and rebuilds them; a live update keeps them and
        /// merges only the newest point. An empty source or any zero period returns before
        /// base.Update, leaving values cleared in the historical case.
        /// </summary>
        public override void Update(bool isHistoricalUpdate = true)
        {
            if (isHistoricalUpdate)
            {
                values.Clear();
            }

            OrderedStockDataCollection osd = ItemsSource;
            if (osd == null || osd.Count == 0 || Period == 0 || Period2 == 0 || Period3 == 0)
            {
                return;
            }

            if (isHistoricalUpdate)
            {
                values = CalculateAll(ItemsSource, Period, Period2, Period3);
            }
            else
            {
                var v = CalculateLast(ItemsSource, Period, Period2, Period3);
                if (v != null)
                {
                    // A live tick on the same bar as the last entry replaces that entry, while a
                    // new bar, or any tick while values is empty, appends one.
                    if (values.Count > 0 && v.DateTime == values[values.Count - 1].DateTime)
                    {
                        values[values.Count - 1] = v;
                    }
                    else
                    {
                        values.Add(v);
                    }
                }

            }

            base.Update(isHistoricalUpdate);
        }

        /// <summary>
        /// Both averages are seeded with the first close, and one entry is emitted per later bar,
        /// so temp ends with one entry fewer than osd. Each entry first holds the ratio and then,
        /// after the moving-average step, the signal value.
        /// </summary>
        public static List<IndicatorData> CalculateAll(OrderedStockDataCollection osd, decimal period, decimal period2, decimal period3)
        {
            List<IndicatorData> temp = new List<IndicatorData>();
            if (osd == null || osd.Count == 0 || period == 0 || period2 == 0 || period3 == 0)
            {
                return temp;
            }

            // Uses the EMA weight 2/(n+1): period 12 gives pk = 2/13 ≈ 0.1538 and qk ≈ 0.8462, so
            // each close moves the average by about 15% of its gap.
            decimal pk = 2 / (period + 1);
            decimal qk = 1 - pk;

            decimal pk2 = 2 / (period2 + 1);
            decimal qk2 = 1 - pk2;

            decimal s1 = osd[0].Close;
            decimal s2 = osd[0].Close;

            decimal? val = null;
            for (int i = 1; i < osd.Count; i++)
            {
                s1 = osd[i].Close * pk + s1 * qk;
                s2 = osd[i].Close * pk2 + s2 * qk2;

                // Whichever of s1 and s2 has the shorter period leads, and the longer one divides.
                // For example, a shorter average of 102 and a longer one of 100 give (102 - 100) /
                // 100 = 0.02. Equal periods take the else branch and yield zero. A zero divisor
                // keeps the previous val, which is null before any ratio exists.
                if (period < period2)
                {
                    if(s2 != 0)
                    {
                        val = (s1 - s2) / s2;
                    }
                }
                else
                {
                    if (s1 != 0)
                    {
                        val = (s2 - s1) / s1;
                    }
                }

                IndicatorSeries.AddValue(osd[i].Date, val, temp);
            }

            // The signal line is a period3 moving average of dimension 0 (the ratios), merged into
            // the same entries by AddValues.
            var mvalues = CalculateMVA(period3, GetValuesOfDimension(0, temp));

            AddValues(mvalues, temp);

            return temp;
        }

        /// <summary>
        /// Recomputes only the newest point from a bounded window instead of the whole history. It
        /// returns the latest ratio and the plain average of the last period3 ratios, stamped with
        /// the last bar's date, or null when the window yields fewer than period3 ratios.
        /// </summary>
        public static IndicatorData CalculateLast(OrderedStockDataCollection osd, decimal period, decimal period2, decimal period3)
        {
            if (osd == null || osd.Count == 0 || period == 0 || period2 == 0 || period3 == 0)
            {
                return null;
            }

            decimal pk = 2 / (period + 1);
            decimal qk = 1 - pk;

            decimal pk2 = 2 / (period2 + 1);
            decimal qk2 = 1 - pk2;

            // Restarts both averages at twice the longer period plus period3 bars back, clamped to
            // the first bar, so they have bars to settle. For example, 200 bars with periods 12,
            // 26 and 9 start at 200 - 52 - 9 = 139. Because of this restart, results can differ
            // slightly from CalculateAll's.
            int index;
            if (period > period2)
            {
                index = (int)(osd.Count - 2 * period - period3);
            }
            else
            {
                index = (int)(osd.Count - 2 * period2 - period3);
            }

            if(index < 0)
            {
                index = 0;
            }

            decimal s1 = osd[index].Close;
            decimal s2 = osd[index].Close;

            decimal? val = null;
            List<decimal?> temp = new List<decimal?>();
            for (int i = index + 1; i < osd.Count; i++)
            {
                s1 = osd[i].Close * pk + s1 * qk;
                s2 = osd[i].Close * pk2 + s2 * qk2;

                if (period < period2)
                {
                    if (s2 != 0)
                    {
                        val = (s1 - s2) / s2;
                    }
                }
                else
                {
                    if (s1 != 0)
                    {
                        val = (s2 - s1) / s1;
                    }
                }

                temp.Add(val);
            }

            // At least period3 ratios are needed; with period3 9 and 61 ratios, the average covers
            // indexes 52 to 60.
            index = (int)(temp.Count - period3);
            if(index < 0)
            {
                return null;
            }

            // Takes an arithmetic mean over the last period3 ratios; null entries add nothing to
            // the sum, but the sum is still divided by period3.
            decimal sum = 0;
            for (int i = index; i < temp.Count; i++)
            {
                if(temp[i].HasValue)
                {
                    sum += temp[i].Value;
                }
            }

            val = sum / period3;

            List<decimal?> values = new List<decimal?>() { temp[temp.Count - 1], val };

            return new IndicatorData(osd[osd.Count - 1].Date, values);
        }

        /// <summary>
        /// The dashed line uses altPen, which follows Color2; every other line uses the base Pen.
        /// </summary>
        public override System.Drawing.Pen GetDrawingPen(SeriesLineType lineType, int lineIdx)
        {
            if (lineType == SeriesLineType.ViceDash)
            {
                return altPen;
            }
            else
            {
                return Pen;
            }
        }

        #region Persistency

        /// <summary>
        /// Copies the live settings into the serialized Adapter; CreateAdapter builds the same
        /// snapshot as a new object and leaves Adapter unchanged.
        /// </summary>
        public override void UpdateAdapter()
        {
            Adapter.Type = this.ToIndicatorType();
            Adapter.ColorString = Color.Color.ToSerializableString();
            Adapter.ColorString2 = Color2.Color.ToSerializableString();
            Adapter.BaseLineWidth = BaseLineWidth;
            Adapter.Period = Period;
            Adapter.Period2 = Period2;
            Adapter.Period3 = Period3;
        }

        public PersistencyAdapter3Period CreateAdapter()
        {
            return new PersistencyAdapter3Period()
            {
                Type = this.ToIndicatorType(),
                ColorString = Color.Color.ToSerializableString(),
                ColorString2 = Color2.Color.ToSerializableString(),
                BaseLineWidth = BaseLineWidth,
                Period = Period,
                Period2 = Period2,
                Period3 = Period3
            };
        }

        /// <summary>
        /// Reverses UpdateAdapter. Color2 is replaced only when a second colour was stored, so an
        /// adapter without one keeps the current Color2.
        /// </summary>
        public override void RestoreFromAdapter()
        {
            Color = new SolidColorBrush(Adapter.ColorString.ToColor());
            if (Adapter.ColorString2 != null)
                Color2 = new SolidColorBrush(Adapter.ColorString2.ToColor());
            BaseLineWidth = Adapter.BaseLineWidth;
            Period = Adapter.Period;
            Period2 = Adapter.Period2;
            Period3 = Adapter.Period3;
        }

        #endregion
    }
}
