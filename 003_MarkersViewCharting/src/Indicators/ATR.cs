/*
 * Computes the Average True Range as a chart indicator, either in price units or as a percentage
 * of the close. Update chooses between a full recalculation through CalculateAll and an
 * incremental pass through CalculateLast. Both share the instance's trList of per-bar true ranges,
 * so CalculateAll must have filled it before CalculateLast can extend it. Each output value is the
 * simple mean of the last Period true ranges, and bars before the first full window get null.
 * Settings start from the matching DefaultSettings entry and are copied to and from a
 * PersistencyAdapter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Markers.Base;
using Markers.Compatibility.Charting;
using Markers.Persistency;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Series;
using Markers.View.Charting.UserControls;
using System.Xml.Serialization;
using System.Linq;

namespace Markers.View.Charting.Indicators
{
    public class ATR : IndicatorSeries
    {
        #region public static readonly System.Windows.DependencyProperty ATRTypeProperty

        /// <summary>
        /// Backs the ATRType property; a change runs OnPropertyChanged, and the default is
        /// ATRType.Normal, which gives values in price units.
        /// </summary>
        public static readonly DependencyProperty ATRTypeProperty =
            DependencyProperty.Register("MACDType", typeof (ATRType), typeof (ATR),
                                        new UIPropertyMetadata(ATRType.Normal,
                                                               OnPropertyChanged));

        #endregion

        #region ATRType

        [System.ComponentModel.Category("Markers Settings")]
        public ATRType ATRType
        {
            get { return (ATRType) GetValue(ATRTypeProperty); }
            set { SetValue(ATRTypeProperty, value); }
        }

        #endregion

        #region PersistencyAdapter

        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }

        #region PersistencyClass

        /// <summary>
        /// Serialized settings; adds the ATR mode to the fields inherited from the base adapter.
        /// </summary>
        [XmlType(TypeName = "ATRPersistencyAdapter")]
        public class PersistencyAdapter : IndicatorSeries.PersistencyAdapter
        {
            [SerializationTarget]
            public ATRType ATRType { get; set; }
        }

        #endregion

        #endregion PersistencyAdapter

        #region ATR()

        /// <summary>
        /// True range per bar, indexed like ItemsSource. CalculateAll rebuilds it and CalculateLast
        /// patches its tail, so it carries state from one Update to the next.
        /// </summary>
        private readonly List<decimal> trList = new List<decimal>();

        public ATR(ChartPanel host)
            : base(host, null)
        {
            Adapter = new PersistencyAdapter();
            InitLineTypes(SeriesLineType.MainSolid);
            // Defaults are applied only when an entry for this indicator type exists; otherwise
            // the values set by the base class stay.
            IndicatorDefaultSettings ids =
                DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(
                    c => c.Type == this.ToIndicatorType());
            if (ids != null)
            {
                BaseLineWidth = ids.BaseLineWidth;
                Color = ids.Color;
                Period = ids.Period;
                ATRType = ids.ATRType;
            }
        }

        #endregion

        #region public override void Update(bool isHistoricalUpdate = true)

        public override void Update(bool isHistoricalUpdate = true)
        {
            if (isHistoricalUpdate)
            {
                // A historical update discards earlier output before the data check, so with no
                // data the series is left empty.
                values.Clear();
            }
            OrderedStockDataCollection osd = ItemsSource;
            if (osd == null || osd.Count == 0)
            {
                return;
            }
            if (isHistoricalUpdate)
            {
                values = CalculateAll(osd, Period, ATRType, trList);
            }
            else
            {
                // This path reads the last stored value without checking the count, so values must
                // be non-empty from an earlier historical update. A returned point whose date
                // matches the last value replaces that still-forming bar; any other point is
                // appended as a new bar.
                foreach (IndicatorData indicatorData in CalculateLast(osd, Period, ATRType, trList))
                {
                    if (values[values.Count - 1].DateTime == indicatorData.DateTime)
                    {
                        values[values.Count - 1] = indicatorData;
                    }
                    else
                    {
                        values.Add(indicatorData);
                    }
                }
            }

            // Reached only when there was data, because the empty-data case returns before this
            // point.
            base.Update(isHistoricalUpdate);
        }

        #endregion

        #region public static List<IndicatorData> CalculateAll(OrderedStockDataCollection osd, decimal period, ATRType atrType, List<decimal> trList)

        public static List<IndicatorData> CalculateAll(OrderedStockDataCollection osd, decimal period, ATRType atrType,
                                                       List<decimal> trList)
        {
            var datas = new List<IndicatorData>();
            if (osd == null || osd.Count == 0)
            {
                return datas;
            }
            // trList belongs to the caller and is cleared and refilled here, which is how Update's
            // instance list gets primed for CalculateLast.
            trList.Clear();
            // The first bar has no previous close, so its true range is just high minus low.
            var tr = osd[0].High - osd[0].Low;
            trList.Add(tr);
            for (var i = 1; i < osd.Count; i++)
            {
                var highLow = osd[i].High - osd[i].Low;
                var highClosePre = Math.Abs(osd[i].High - osd[i - 1].Close);
                var lowClosePre = Math.Abs(osd[i].Low - osd[i - 1].Close);
                // tr becomes the largest of the three distances. For example, high 12, low 10 and
                // previous close 9 give 2, 3 and 1, so tr is 3.
                tr = 0;

                if (tr < highLow)
                    tr = highLow;
                if (tr < highClosePre)
                    tr = highClosePre;
                if (tr < lowClosePre)
                    tr = lowClosePre;
                trList.Add(tr);
            }

            // val is declared outside the loop, so it stays null until the first full window at
            // index period - 1.
            decimal? val = null;

            for (var i = 0; i < trList.Count; i++)
            {
                tr = 0;

                // True once at least period true ranges end at i, that is when i >= period - 1.
                if (i - period + 1 > -1)
                {
                    for (var j = (int) (i - period + 1); j < i + 1; j++)
                    {
                        tr += trList[j];
                    }

                    if (atrType == ATRType.Normal)
                    {
                        val = tr/period;
                    }
                    else
                    {
                        // Percent mode divides by the bar's close. For example, true ranges 2, 3
                        // and 1 with period 3 give 2, and a close of 10 turns that into 20. A zero
                        // close makes this decimal division throw.
                        val = tr/period/osd[i].Close*100;
                    }
                }

                AddValue(osd[i].Date, val, datas);
            }

            return datas;
        }

        #endregion

        #region public static List<IndicatorData> CalculateLast(OrderedStockDataCollection osd, decimal period, ATRType atrType, List<decimal> trList)

        public static List<IndicatorData> CalculateLast(OrderedStockDataCollection osd, decimal period, ATRType atrType,
                                                        List<decimal> trList)
        {
            var datas = new List<IndicatorData>();
            // With fewer than two bars there is no incremental output.
            if (osd == null || osd.Count < 2)
            {
                return datas;
            }
            // trPre counts bars added since trList was last filled: 0 when only the last bar
            // changed, 1 after a new bar. start then points at the last bar trList already held,
            // so that bar is recomputed along with any new ones. For example, 100 bars and 99
            // stored true ranges give trPre 1 and start 98.
            var trPre = osd.Count - trList.Count;

            var start = osd.Count - 1 - trPre;
            decimal tr;
            for (var i = start; i < osd.Count; i++)
            {
                var highLow = osd[i].High - osd[i].Low;
                var highClosePre = i > 0 ? Math.Abs(osd[i].High - osd[i - 1].Close) : 0m;
                var lowClosePre = i > 0 ? Math.Abs(osd[i].Low - osd[i - 1].Close) : 0m;

                tr = 0;

                if (tr < highLow)
                    tr = highLow;
                if (tr < highClosePre)
                    tr = highClosePre;
                if (tr < lowClosePre)
                    tr = lowClosePre;

                // Existing slots are overwritten and later ones appended, which keeps trList
                // aligned index for index with osd.
                if (i < trList.Count)
                {
                    trList[i] = tr;
                }
                else
                {
                    trList.Add(tr);
                }
            }

            decimal? val = null;

            // Only bars from start onward are returned, one point per recomputed bar, for Update
            // to merge into values.
            for (var i = start; i < trList.Count; i++)
            {
                tr = 0;

                if (i - period + 1 > -1)
                {
                    for (var j = (int) (i - period + 1); j < i + 1; j++)
                    {
                        tr += trList[j];
                    }

                    if (atrType == ATRType.Normal)
                    {
                        val = tr/period;
                    }
                    else
                    {
                        val = tr/period/osd[i].Close*100;
                    }
                }

                AddValue(osd[i].Date, val, datas);
            }

            return datas;
        }

        #endregion

        #region public override void UpdateAdapter()

        public override void UpdateAdapter()
        {
            // Copies the current settings into the existing Adapter instance; CreateAdapter builds
            // a separate instance with the same fields.
            Adapter.Type = this.ToIndicatorType();
            Adapter.ColorString = Color.Color.ToSerializableString();
            Adapter.ATRType = ATRType;
            Adapter.BaseLineWidth = BaseLineWidth;
            Adapter.Period = Period;
        }

        public PersistencyAdapter CreateAdapter()
        {
            return new PersistencyAdapter
                {
                    Type = this.ToIndicatorType(),
                    ColorString = Color.Color.ToSerializableString(),
                    ATRType = ATRType,
                    BaseLineWidth = BaseLineWidth,
                    Period = Period
                };
        }

        #endregion

        #region public override void RestoreFromAdapter()

        public override void RestoreFromAdapter()
        {
            // The colour is stored as a string and turned back into a new solid brush.
            Color = new SolidColorBrush(Adapter.ColorString.ToColor());
            ATRType = Adapter.ATRType;
            BaseLineWidth = Adapter.BaseLineWidth;
            Period = Adapter.Period;
        }

        #endregion
    }
}
