/*
 * Computes a percentage oscillator over volume and draws it as a single line. Each point is the
 * gap between a short and a long exponential moving average of bar volume, as a percentage of the
 * shorter one. Update rebuilds every point on each call, and both periods persist through Adapter.
 */
using System;
using System.Linq;
using System.Windows;
using Markers.Compatibility.Charting;
using Markers.Persistency;
using Markers.Persistency.Adapters;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Series;
using Markers.View.Charting.UserControls;

namespace Markers.View.Charting.Indicators
{
    internal class PVO : IndicatorSeries
    {
        #region Dependency Properties

        /// <summary>
        /// The default second period is 2; changes go through the inherited OnPropertyChanged
        /// handler.
        /// </summary>
        public static readonly DependencyProperty Period2Property =
            DependencyProperty.Register("Period2", typeof(decimal), typeof(PVO),
                new UIPropertyMetadata((decimal)2, OnPropertyChanged));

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
        #endregion

        [SerializationTarget]
        public PersistencyAdapter2Period Adapter { get; set; }

        public PVO(ChartPanel host) : base(host, null)
        {
            Adapter = new PersistencyAdapter2Period();
            InitLineTypes(new SeriesLineType[1]);
            // A stored default-settings entry for this type, when present, overrides the width,
            // colour and both periods.
            var settings = DefaultSettings.Instance.IndicatorsDefaultSettings
                .FirstOrDefault(c => c.Type == IndicatorTypeExtensions.ToIndicatorType(this));
            if (settings != null)
            {
                BaseLineWidth = settings.BaseLineWidth;
                Color = settings.Color;
                Period = settings.Period;
                Period2 = settings.Period2;
            }
        }

        protected override String GetBadgeInfoPeriods()
        {
            return String.Format("{0}; {1}", Period.ToString(), Period2.ToString());
        }

        /// <summary>
        /// Ignores isHistoricalUpdate: every call clears values, recomputes from the first bar, and
        /// then calls base.Update with its default argument.
        /// </summary>
        public override void Update(bool isHistoricalUpdate = true)
        {
            values.Clear();

            OrderedStockDataCollection osd = ItemsSource;
            if (osd == null || osd.Count == 0)
            {
                return;
            }

            // Equal periods skip the averages and produce a flat line of zeros, one per bar after
            // the first.
            if (Period != Period2)
            {
                // Uses the EMA weight 2/(n+1); for example, period 12 gives 2/13 ≈ 0.1538.
                decimal pk = 2 / (Period + 1);
                decimal qk = 1 - pk;

                decimal pk2 = 2 / (Period2 + 1);
                decimal qk2 = 1 - pk2;
                // Both averages start at the first bar's volume, so the first emitted point, at
                // bar 1, already reflects one update.
                decimal fast = osd[0].Volume;
                decimal slow = osd[0].Volume;

                decimal? val = 0;
                for (int i = 1; i < osd.Count; i++)
                {
                    fast = osd[i].Volume * pk + fast * qk;
                    slow = osd[i].Volume * pk2 + slow * qk2;

                    // Whichever average has the shorter period leads and also divides. For
                    // example, a shorter average of 1200 and a longer one of 1000 give (1200 -
                    // 1000) / 1200 * 100 ≈ 16.67. A zero divisor repeats the previous val, which
                    // starts at 0.
                    if (Period < Period2)
                    {
                        if(fast != 0)
                        {
                            val = (fast - slow) / fast * 100;
                        }
                    }
                    else
                    {
                        if(slow != 0)
                        {
                            val = (slow - fast) / slow * 100;
                        }
                    }

                    IndicatorSeries.AddValue(osd[i].Date, val, values);
                }
            }
            else
            {
                for (int i = 1; i < osd.Count; i++)
                {
                    DateTime t = osd[i].Date;
                    decimal v = 0;

                    IndicatorSeries.AddValue(t, v, values);
                }
            }

            base.Update();
        }

        #region Persistency

        /// <summary>
        /// Refreshes the serialized Adapter from live settings; CreateAdapter returns a separate
        /// snapshot, and RestoreFromAdapter applies a stored one.
        /// </summary>
        public override void UpdateAdapter()
        {
            Adapter.Type = this.ToIndicatorType();
            Adapter.ColorString = Color.Color.ToSerializableString();
            Adapter.BaseLineWidth = BaseLineWidth;
            Adapter.Period = Period;
            Adapter.Period2 = Period2;
        }

        public PersistencyAdapter2Period CreateAdapter()
        {
            return new PersistencyAdapter2Period()
            {
                Type = this.ToIndicatorType(),
                ColorString = Color.Color.ToSerializableString(),
                BaseLineWidth = BaseLineWidth,
                Period = Period,
                Period2 = Period2
            };
        }

        public override void RestoreFromAdapter()
        {
            Color = new System.Windows.Media.SolidColorBrush(Adapter.ColorString.ToColor());
            BaseLineWidth = Adapter.BaseLineWidth;
            Period = Adapter.Period;
            Period2 = Adapter.Period2;
        }
        #endregion
    }
}
