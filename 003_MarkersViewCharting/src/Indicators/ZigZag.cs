/*
 * Plots a zigzag indicator as an IndicatorSeries, with one value per bar that is null except at
 * alternating swing highs and lows. A full recalculation (CalculateAll) walks every bar with a
 * fresh ZigZagState. A real-time update (CalculateLast) applies the same rules to the newest bar
 * only, editing the existing value list in place and continuing from the state the full pass left
 * behind. Period is the lookback window used to pick an extreme, and Period2 is the minimum
 * distance in bars from the current extreme before the direction may flip. Settings come from
 * per-type defaults at construction and are saved and restored through the nested
 * PersistencyAdapter.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using Markers.Compatibility.Charting;
using Markers.Persistency;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Series;
using Markers.View.Charting.UserControls;

#endregion

namespace Markers.View.Charting.Indicators
{
    public class ZigZag : IndicatorSeries
    {
        /// <summary>
        /// Period2 defaults to 1, and changes are routed to OnPropertyChanged like the other
        /// indicator settings.
        /// </summary>
        public static readonly DependencyProperty Period2Property =
            DependencyProperty.Register("Period2", typeof (decimal), typeof (ZigZag),
                                        new UIPropertyMetadata(Decimal.One, OnPropertyChanged));


        /// <summary>
        /// Minimum number of bars after the current swing point before the opposite swing may be
        /// marked.
        /// </summary>
        [Category("Markers Settings")]
        public decimal Period2
        {
            get { return (decimal) GetValue(Period2Property); }
            set { SetValue(Period2Property, value); }
        }

        /// <summary>
        /// Holds the persisted form of the settings; UpdateAdapter fills it and RestoreFromAdapter
        /// reads it back.
        /// </summary>
        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }

        /// <summary>
        /// Stores the state of the last identified high and low
        /// </summary>
        public ZigZagState ZigZagState { get; set; }

        /// <summary>
        /// Loads the first matching per-type default settings; if none exist, the dependency
        /// property defaults stay in effect, such as Period2 = 1.
        /// </summary>
        public ZigZag(ChartPanel host, SolidColorBrush color = null)
            : base(host, color)
        {
            Adapter = new PersistencyAdapter();
            
            InitLineTypes(SeriesLineType.MainDash);

            IndicatorDefaultSettings data = DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(
                c => c.Type == this.ToIndicatorType());
            if (data != null)
            {
                BaseLineWidth = data.BaseLineWidth;
                Color = data.Color;
                Period = data.Period;
                Period2 = data.Period2;
            }
        }

        /// <summary>
        /// Badge text shows both settings, for example "5; 2" for Period 5 and Period2 2.
        /// </summary>
        protected override string GetBadgeInfoPeriods()
        {
            return string.Format("{0}; {1}", Period, Period2);
        }

        /// <summary>
        /// calculate / update the series. 
        /// </summary>
        /// <param name="isHistoricalUpdate">Represents a non-real time update. If this is the case, no extrapolation will take place</param>
        public override void Update(bool isHistoricalUpdate = true)
        {
            // Nothing to plot without bars, so the state and values are left untouched.
            if (ItemsSource == null || ItemsSource.Count == 0)
                return;

            OrderedStockDataCollection osd = ItemsSource;
            if (isHistoricalUpdate)
            {
                // A historical pass always restarts from an empty state, so the swing points are
                // rebuilt from bar 0.
                ZigZagState = new ZigZagState();
                values = CalculateAll(osd, Period, Period2, ZigZagState);
            }
            else if (ZigZagState != null)
            {
                // Real-time updates run only after a historical pass has created the state,
                // because CalculateLast depends on the values list and on the indices that pass
                // stored.
                CalculateLast(osd, Period, Period2, ZigZagState, values);
            }

            base.Update(isHistoricalUpdate);
        }

        /// <summary>
        /// Calculate the values (static)
        /// </summary>
        /// <param name="osd">The OrderedStockDataCollection to process</param>
        /// <param name="period">The period (lookback) by which to search for a new extremum</param>
        /// <param name="period2"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public static List<IndicatorData> CalculateAll(OrderedStockDataCollection osd, decimal period, decimal period2, ZigZagState state)
        {
            // Returns an empty list for null or empty input; otherwise it returns exactly one
            // entry per bar, in bar order.
            var retval = new List<IndicatorData>();
            if (osd == null || osd.Count == 0)
                return retval;

            // helper[i] holds the zigzag value of bar i, or null; at most one pending extreme is
            // moved or added per bar.
            decimal?[] helper = new decimal?[osd.Count];

            for (int i = 0; i < osd.Count; i++)
            {
                // While no first extreme has been chosen, the code waits until a full Period
                // window exists, which first happens at bar Period-1.
                if (!state.LastIsHigh.HasValue)
                {
                    if (i - period + Decimal.One > Decimal.MinusOne)
                    {
                        // The running max and min start from the sentinels in ZigZagState, and a
                        // strict comparison keeps the earliest bar on ties.
                        decimal maxHigh = state.LastHigh;
                        for (int j = (int)(i - period + Decimal.One); j < i + 1; j++)
                        {
                            state.LastHigh = Math.Max(state.LastHigh, osd[j].High);
                            if (state.LastHigh > maxHigh)
                            {
                                state.LastHighId = j;
                                maxHigh = state.LastHigh;
                            }
                        }

                        decimal minLow = state.LastLow;
                        for (int j = (int)(i - period + Decimal.One); j < i + 1; j++)
                        {
                            state.LastLow = Math.Min(state.LastLow, osd[j].Low);
                            if (state.LastLow < minLow)
                            {
                                state.LastLowId = j;
                                minLow = state.LastLow;
                            }
                        }

                        // The extreme that occurred earlier becomes the first swing point; if the
                        // high and the low fall on the same bar, the low wins. Example with Period
                        // 3, highs 10,12,11 and lows 9,8,10: at bar 2 both extremes sit on bar 1,
                        // so helper[1] = 8 and the next swing sought is a high.
                        if (state.LastHighId < state.LastLowId)
                        {
                            state.LastIsHigh = true;
                            helper[state.LastHighId] = state.LastHigh;
                        }
                        else
                        {
                            state.LastIsHigh = false;
                            helper[state.LastLowId] = state.LastLow;
                        }
                    }
                }
                else if (state.LastIsHigh.Value)
                {
                    // A new higher high moves the current swing high forward to this bar instead
                    // of adding a second point, so consecutive highs collapse into one.
                    if (osd[i].High > helper[state.LastHighId])
                    {
                        if (helper.Select(n => n.HasValue).Count() > 1)
                        {
                            helper[state.LastHighId] = null;
                            helper[i] = osd[i].High;
                            state.LastHigh = osd[i].High;
                            state.LastHighId = i;
                        }
                    }
                    else if (i >= state.LastHighId + period2)
                    {
                        // Once at least Period2 bars have passed since the swing high, the lowest
                        // low is chosen and the direction flips to low.
                        int newLastLowId = -1;
                        // The search starts at the later of the lookback start and LastHighId +
                        // Period2. Example: LastHighId 10, Period2 2, Period 5, i 12 gives kMin =
                        // max(8, 12) = 12, so only bar 12 is examined.
                        int kMin = (int)(i - period + Decimal.One);
                        if (kMin < state.LastHighId + period2)
                        {
                            kMin = (int)(state.LastHighId + period2);
                        }
                        // Resetting LastLow to the MaxValue sentinel makes any real low replace
                        // it; the earliest lowest bar is kept.
                        decimal minLow = Decimal.MaxValue;
                        state.LastLow = minLow;
                        for (int k = kMin; k < i + 1; k++)
                        {
                            state.LastLow = Math.Min(state.LastLow, osd[k].Low);
                            if (state.LastLow < minLow)
                            {
                                newLastLowId = k;
                                minLow = state.LastLow;
                            }
                        }
                        helper[newLastLowId] = state.LastLow;
                        state.LastLowId = newLastLowId;
                        state.LastIsHigh = false;
                    }
                }
                else
                {
                    // Mirror of the high branch: a lower low moves the current swing low to this
                    // bar.
                    if (osd[i].Low < helper[state.LastLowId])
                    {
                        if (helper.Select(n => n.HasValue).Count() > 1)
                        {
                            helper[state.LastLowId] = null;
                            helper[i] = osd[i].Low;
                            state.LastLow = osd[i].Low;
                            state.LastLowId = i;
                        }
                    }
                    else if (i >= state.LastLowId + period2)
                    {
                        int newLastHighId = -1;
                        // Mirror of the low search: the window starts no earlier than LastLowId +
                        // Period2.
                        int kMax = (int)(i - period + Decimal.One);
                        if (kMax < state.LastLowId + period2)
                        {
                            kMax = (int)(state.LastLowId + period2);
                        }
                        // -1 is the starting value for the search, so any nonnegative high
                        // replaces it.
                        decimal maxHigh = Decimal.MinusOne;
                        state.LastHigh = maxHigh;
                        for (int k = kMax; k < i + 1; k++)
                        {
                            state.LastHigh = Math.Max(state.LastHigh,
                                                      osd[k].High);
                            if (state.LastHigh > maxHigh)
                            {
                                newLastHighId = k;
                                maxHigh = state.LastHigh;
                            }
                        }
                        helper[newLastHighId] = state.LastHigh;
                        state.LastHighId = newLastHighId;
                        state.LastIsHigh = true;
                    }
                }

            }

            // Emits one entry per bar, including null gaps, so indices in the returned list match
            // bar indices in osd.
            for (int i = 0; i < osd.Count; i++)
            {
                AddValue(osd[i].Date, helper[i], retval);
            }

            return retval;
        }

        /// <summary>
        /// Applies one step of the CalculateAll rules to the last bar and mutates both state and
        /// values, returning the same list; it may run repeatedly on the same bar as it updates.
        /// </summary>
        public static List<IndicatorData> CalculateLast(OrderedStockDataCollection osd, decimal period, decimal period2, ZigZagState state, List<IndicatorData> values)
        {
            if (osd != null && osd.Count != 0)
            {
                // Only the newest bar is evaluated, and values earlier than it change only when a
                // swing point moves or is marked inside the search window.
                int i = osd.Count - 1;

                //ensure that there are enough entries in the value array (in case of new data)
                for (int v = values.Count; v < osd.Count; v++)
                {
                    // Bars added since the last pass get null entries, so values[i] exists for
                    // every bar index used below.
                    AddValue(osd[v].Date, null, values);
                }

                // Same first-extreme logic as in CalculateAll, but it writes into
                // values[...].Values[0] instead of a helper array.
                if (!state.LastIsHigh.HasValue)
                {
                    if (i - period + Decimal.One > Decimal.MinusOne)
                    {
                        decimal maxHigh = state.LastHigh;
                        for (int j = (int)(i - period + Decimal.One); j < i + 1; j++)
                        {
                            state.LastHigh = Math.Max(state.LastHigh, osd[j].High);
                            if (state.LastHigh > maxHigh)
                            {
                                state.LastHighId = j;
                                maxHigh = state.LastHigh;
                            }
                        }

                        decimal minLow = state.LastLow;
                        for (int j = (int)(i - period + Decimal.One); j < i + 1; j++)
                        {
                            state.LastLow = Math.Min(state.LastLow, osd[j].Low);
                            if (state.LastLow < minLow)
                            {
                                state.LastLowId = j;
                                minLow = state.LastLow;
                            }
                        }

                        if (state.LastHighId < state.LastLowId)
                        {
                            state.LastIsHigh = true;
                            values[state.LastHighId].Values[0] = state.LastHigh;
                        }
                        else
                        {
                            state.LastIsHigh = false;
                            values[state.LastLowId].Values[0] = state.LastLow;
                        }
                    }
                }
                else if (state.LastIsHigh.Value)
                {
                    // Same rule as in CalculateAll: a higher high relocates the current swing high
                    // to the newest bar.
                    if (osd[i].High > values[state.LastHighId].Values[0])
                    {
                        if (values.Select(n => n.Values[0].HasValue).Count() > 1)
                        {
                            values[state.LastHighId].Values[0] = null;
                            values[i].Values[0] = osd[i].High;
                            state.LastHigh = osd[i].High;
                            state.LastHighId = i;
                        }
                    }
                    else if (i >= state.LastHighId + period2)
                    {
                        int newLastLowId = -1;
                        int kMin = (int)(i - period + Decimal.One);
                        if (kMin < state.LastHighId + period2)
                        {
                            kMin = (int)(state.LastHighId + period2);
                        }
                        decimal minLow = Decimal.MaxValue;
                        state.LastLow = minLow;
                        for (int k = kMin; k < i + 1; k++)
                        {
                            state.LastLow = Math.Min(state.LastLow, osd[k].Low);
                            if (state.LastLow < minLow)
                            {
                                newLastLowId = k;
                                minLow = state.LastLow;
                            }
                        }
                        // The chosen low is written into the existing entry for that bar, which
                        // can lie earlier than the newest bar.
                        values[newLastLowId].Values[0] = state.LastLow;
                        state.LastLowId = newLastLowId;
                        state.LastIsHigh = false;
                    }
                }
                else
                {
                    if (osd[i].Low < values[state.LastLowId].Values[0])
                    {
                        if (values.Select(n => n.Values[0].HasValue).Count() > 1)
                        {
                            values[state.LastLowId].Values[0] = null;
                            values[i].Values[0] = osd[i].Low;
                            state.LastLow = osd[i].Low;
                            state.LastLowId = i;
                        }
                    }
                    else if (i >= state.LastLowId + period2)
                    {
                        int newLastHighId = -1;
                        int kMax = (int)(i - period + Decimal.One);
                        if (kMax < state.LastLowId + period2)
                        {
                            kMax = (int)(state.LastLowId + period2);
                        }
                        decimal maxHigh = Decimal.MinusOne;
                        state.LastHigh = maxHigh;
                        for (int k = kMax; k < i + 1; k++)
                        {
                            state.LastHigh = Math.Max(state.LastHigh,
                                                      osd[k].High);
                            if (state.LastHigh > maxHigh)
                            {
                                newLastHighId = k;
                                maxHigh = state.LastHigh;
                            }
                        }
                        values[newLastHighId].Values[0] = state.LastHigh;
                        state.LastHighId = newLastHighId;
                        state.LastIsHigh = true;
                    }
                }

            }

            // Returns the same list instance it was given, now updated.
            return values;
        }

        /// <summary>
        /// Copies the current settings into the existing Adapter so it can be serialized.
        /// </summary>
        public override void UpdateAdapter()
        {
            Adapter.Type = this.ToIndicatorType();
            Adapter.ColorString = Color.Color.ToSerializableString();
            Adapter.BaseLineWidth = BaseLineWidth;
            Adapter.Period = Period;
            Adapter.Period2 = Period2;
        }

        /// <summary>
        /// Builds a separate adapter from the current settings and leaves the Adapter property
        /// unchanged.
        /// </summary>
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

        /// <summary>
        /// Reverses UpdateAdapter; it needs Adapter to have been populated, including ColorString.
        /// </summary>
        public override void RestoreFromAdapter()
        {
            Color = new SolidColorBrush(Adapter.ColorString.ToColor());
            BaseLineWidth = Adapter.BaseLineWidth;
            Period = Adapter.Period;
            Period2 = Adapter.Period2;
        }

        /// <summary>
        /// Adds Period2 to the base adapter fields, and the XmlType gives it an XML name distinct
        /// from the base adapter, which shares the class name.
        /// </summary>
        [XmlType(TypeName = "ZigZagPersistencyAdapter")]
        public class PersistencyAdapter : IndicatorSeries.PersistencyAdapter
        {
            [SerializationTarget]
            public decimal Period2 { get; set; }
        }
    }
}
