/*
 * Computes and draws a Parabolic SAR series as one dot per bar. Update either rebuilds the whole
 * series through CalculateAll or replaces or appends only the newest point through CalculateLast,
 * which replays the same step logic over a trailing window of bars. Period is both the starting
 * acceleration factor and its increment, and Period2 caps it. DrawDots and AddDrawElement share
 * DrawBase to visit the visible points, and the nested adapter persists color and both periods.
 */
namespace Markers.View.Charting.Indicators
{
	using System;
	using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
	using System.Windows;
    using System.Windows.Media;
    using System.Xml.Serialization;
	using Markers.Compatibility.Charting;
	using Persistency;
    using Persistency.Adapters;
    using Charting.Series;
    using Charting.Panels;
    using Charting.Extensions;
    using Charting.UserControls;
    using Pen = System.Drawing.Pen;

	/// <summary>
    /// Represents the Parabolic SAR Indicator
	/// </summary>
	public class SAR : IndicatorSeries
	{
		/// <summary>
		/// The second period register
		/// </summary>
		public static readonly DependencyProperty Period2Property =
            DependencyProperty.Register("Period2", typeof(decimal), typeof(SAR),
			                            new UIPropertyMetadata(0.2m, OnPropertyChanged));

		/// <summary>
        /// Gets or sets the adapter.
		/// </summary>
        /// <value>
        /// The adapter.
        /// </value>
		[SerializationTarget]
		public new PersistencyAdapter Adapter { get; set; }
		
		/// <summary>
		/// The second period for this indicator
        /// <para/>Is is used to determine the step sensitivity.
		/// </summary>
		[Category("Markers Settings")]
		public decimal Period2
		{
            get { return (decimal)GetValue(Period2Property); }
            set { SetValue(Period2Property, value); }
		}
		
        /// <summary>
		/// Initializes a new instance of the <see cref="SAR"/> class.
		/// </summary>
        /// <param name="host">The panel the indicator needs to be attached to.</param>
        /// <param name="color">The color to be used together with this indicator.</param>
        public SAR(ChartPanel host, SolidColorBrush color) : base(host, color)
		{
			// The nested SAR adapter adds Period2 to what the base adapter persists.
			Adapter = new PersistencyAdapter();
			// A single dot line type, so rendering goes through the DrawDots override below.
			InitLineTypes(SeriesLineType.Dot);

            // Shared defaults are matched by indicator type; if none match, the registered
            // defaults stay in place, such as 0.2 for Period2.
            var ids = DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(c => c.Type == this.ToIndicatorType());
            if (ids != null)
            {
                BaseLineWidth = ids.BaseLineWidth;
                Color = ids.Color;
                Period = ids.Period;
                Period2 = ids.Period2;
            }
		}
		
		protected override string GetBadgeInfoPeriods()
		{
			// For example, Period 0.02 and Period2 0.2 give "0.02; 0.2" under a culture that uses
			// a point as the decimal separator.
			return string.Format("{0}; {1}",
			                     Period.ToString(),
			                     Period2.ToString());
		}
        /// <summary>
        /// Updates the indicator's contents.
        /// </summary>
        public override void Update(bool isHistoricalUpdate = true)
        {
            if (isHistoricalUpdate)
            {
                values.Clear();
            }

            var localItemsSource = ItemsSource;
            // The first two bars only seed the calculation, so two or fewer bars produce nothing;
            // after a historical clear, values stays empty.
            if (localItemsSource.Count <= 2)
            {
                return;
            }
            // A live update must compare against the last stored entry, so an empty list forces a
            // full recalculation instead.
            if (isHistoricalUpdate || values.Count == 0)
            {
                values = CalculateAll(localItemsSource, Period, Period2);
            }
            else
            {
                var lastValue = CalculateLast(localItemsSource, Period, Period2);
                if (lastValue != null)
                {
                    // A matching date means the newest bar is still forming, so its point is
                    // overwritten; otherwise a new bar has started and its point is appended.
                    if (lastValue.DateTime == values[values.Count - 1].DateTime)
                    {
                        values[values.Count - 1] = lastValue;
                    }
                    else
                    {
                        values.Add(lastValue);
                    }
                }
            }
            base.Update(isHistoricalUpdate);
		}

        /// <summary>
        /// Runs a two-phase state machine over every bar; period is the starting and incremental
        /// acceleration factor, and period2 is its ceiling.
        /// </summary>
        public static List<IndicatorData> CalculateAll(OrderedStockDataCollection osd, decimal period, decimal period2)
		{
			var values = new List<IndicatorData>();
			var c = osd.Count;
			if(c <= 2)
			{
				return values;
			}
			
			// af holds one stop value per bar; bar 0 is seeded with its Close and bar 1 with its
			// High.
			var af = new decimal[c];
			af[0] = osd[0].Close;
			af[1] = osd[1].High;
			
			// While flag is true, the stop climbs toward ep, the highest High seen; while false,
			// it falls toward ep1, the lowest Low seen.
			var flag = true;
			decimal af2 = period;
            var low = osd[0].Low;
            var ep = osd[0].High;
            var ep1 = low;
			
			for (int i = 2; i < c; i++)
			{
                var OHLC = osd[i];
				if(flag)
				{
					// Example: af[i-1] = 10, ep = 12, af2 = 0.02 gives 10 + 0.02 * 2 = 10.04.
					af[i] = af[i-1] + af2 * (ep - af[i-1]);
				}
				else
				{
					af[i] = af[i-1] + af2 * (ep1 - af[i-1]);
				}
				var flag1 = false;
				if(flag)
				{
					// A Low that pierces the rising stop reverses the phase: the stop jumps to the
					// extreme high, ep1 restarts at this bar's Low and the factor resets to
					// period.
					if(OHLC.Low < af[i])
					{
						flag = false;
						flag1 = true;
						af[i] = ep;
						ep1 = OHLC.Low;
						af2 = period;
					}
				}
				else
				{
					// Mirror of the rising case: a High above the falling stop flips back to
					// rising and restarts ep at this bar's High.
					if(OHLC.High > af[i])
					{
						flag = true;
						flag1 = true;
						af[i] = ep1;
						ep = OHLC.High;
						af2 = period;
					}
				}
				// Only a bar with no reversal can extend the extreme and raise the factor; with
				// period 0.02 and period2 0.2, nine new extremes bring it from 0.02 to the cap.
				if(!flag1)
				{
					if(flag)
					{
						if(OHLC.High > ep)
						{
							ep = OHLC.High;
							af2 = Math.Min(af2 + period, period2);
						}
						// The rising stop is clamped to the lowest of the two previous Lows; the
						// loop starts at 2, so i-2 is always a valid index.
						af[i] = Math.Min(Math.Min(af[i], osd[i-1].Low), osd[i-2].Low); 
					}
					else
					{
						if(OHLC.Low < ep1)
						{
							ep1 = OHLC.Low;
							af2 = Math.Min(af2 + period, period2);
						}
						// The falling stop is clamped to the highest of the two previous Highs.
						af[i] = Math.Max(Math.Max(af[i], osd[i-1].High), osd[i-2].High); 
					}
				}
			}
			//ahora insertamos los datos correspondientes en AF
			for(int i = 0; i < af.Length; ++ i)
			{
				// Makes one call per bar in bar order, including both seed bars.
				AddValue(osd[i].Date, af[i], values);
			}
			return values;
		}

        /// <summary>
        /// Starts the same state machine fresh at the window start with a rising phase and factor
        /// period, so its last value can differ from CalculateAll's when earlier bars would have
        /// set a different phase or factor.
        /// </summary>
        public static new IndicatorData CalculateLast(OrderedStockDataCollection osd, decimal period, decimal period2)
        {
            var c = osd.Count;
            // The array is sized to the full count, but only indices from start onward are written
            // and read.
            var af = new decimal[c];
            // With fewer than 50 bars, start is 0 and the replay covers the same bars as
            // CalculateAll.
            var start = osd.Count - 50; // 50 is normally sufficient
            if (start < 0)
            {
                start = 0;
            }
            af[start] = osd[start].Close;
            af[start + 1] = osd[start + 1].High;

            var flag = true;
            decimal af2 = period;
            var low = osd[start].Low;
            var ep = osd[start].High;
            var ep1 = low;

            for (int i = start + 2; i < c; i++)
            {
                var OHLC = osd[i];
                if (flag)
                {
                    af[i] = af[i - 1] + af2 * (ep - af[i - 1]);
                }
                else
                {
                    af[i] = af[i - 1] + af2 * (ep1 - af[i - 1]);
                }
                var flag1 = false;
                if (flag)
                {
                    if (OHLC.Low < af[i])
                    {
                        flag = false;
                        flag1 = true;
                        af[i] = ep;
                        ep1 = OHLC.Low;
                        af2 = period;
                    }
                }
                else
                {
                    if (OHLC.High > af[i])
                    {
                        flag = true;
                        flag1 = true;
                        af[i] = ep1;
                        ep = OHLC.High;
                        af2 = period;
                    }
                }
                if (!flag1)
                {
                    if (flag)
                    {
                        if (OHLC.High > ep)
                        {
                            ep = OHLC.High;
                            af2 = Math.Min(af2 + period, period2);
                        }
                        af[i] = Math.Min(Math.Min(af[i], osd[i - 1].Low), osd[i - 2].Low);
                    }
                    else
                    {
                        if (OHLC.Low < ep1)
                        {
                            ep1 = OHLC.Low;
                            af2 = Math.Min(af2 + period, period2);
                        }
                        af[i] = Math.Max(Math.Max(af[i], osd[i - 1].High), osd[i - 2].High);
                    }
                }
            }
            // Only the newest bar's stop is returned, as a single value.
            var values = new List<decimal?> { af[osd.Count - 1] };
            return new IndicatorData(osd[osd.Count - 1].Date, values);
        }

        #region Drawing

        /// <summary>
        /// Uses the specified Graphics instance to draw the dot-type indicator
        /// <para/>This override adds base functionality for level updates.
        /// </summary>
        public override void DrawDots(Graphics /* Drawing */g, Pen pen, List<PointF> points)
        {
            // The base drawing runs first; the dots are then painted over it.
            base.DrawDots(g, pen, points);
            // draw dots
            DrawBase((candleWidth, i) =>
                {
                    // DrawBase passes only indices whose first value is present, so .Value does
                    // not throw here.
                    var px = Host.GetScreenPoint(values[i].DateTime, (float)values[i].Values[0].Value);
                    var radius = 0f;
                    // The hit-test pen gets a full candle-width radius for a larger clickable
                    // area, while normal drawing uses half, plus 0.5 when selected.
                    if (pen == HitTestPen)
                    {
                        radius = candleWidth;
                    }
                    else
                    {
                        radius = candleWidth / 2;
                        if (IsSelected)
                        {
                            radius += 0.5f;
                        }
                    }
                    // The square passed to FillEllipse is centered on the point, so the dot is
                    // too.
                    g.FillEllipse(pen.Brush, px.X - radius, px.Y - radius, radius * 2, radius * 2);
                });
        }
        /// <summary>
        /// Creates the path geometry required for hit testing.
        /// <para/>For this specific class is adds a circle to the path every time the indicator's area is computed.
        /// </summary>
        protected override void AddDrawElement()
        {
            // Without an AreaPath, nothing is added for hit testing.
            if (AreaPath != null)
            {
                DrawBase((candleWidth, i) =>
                    {
                        var px = Host.GetScreenPoint(values[i].DateTime, (float)values[i].Values[0].Value);
                        // Adds a circle of diameter candleWidth + 4 centered on the point,
                        // slightly larger than the drawn dot.
                        AreaPath.AddEllipse(px.X - (candleWidth + 4) / 2, px.Y - (candleWidth + 4) / 2, candleWidth + 4, candleWidth + 4);
                    });
            }
        }
        /// <summary>
        /// Visits each visible index that has a first value and passes the computed dot size and
        /// index to the given action.
        /// </summary>
        private void DrawBase(Action<float, int> action)
        {
            var mainAxis = Host.MainAxis;
            if (mainAxis == null || values.Count == 0)
            {
                return;
            }
            // A third of the screen distance of one axis unit; for example, 12 pixels per bar
            // gives 4.
            var candleWidth = Math.Abs(mainAxis.ConvertToScreen(1.0f) - mainAxis.ConvertToScreen(0)) / 3;
            if (candleWidth < 3)
            {
                // The minimum of 3 keeps dots and hit circles usable when zoomed far out.
                candleWidth = 3; // for hit testing
            }
            // The viewport is widened by one index on each side and clamped to the stored range;
            // for example, ViewportMin 10.7 gives start 9.
            var startIdx = Math.Max(0, (int)mainAxis.ViewportMin - 1);
            var endIdx = Math.Min((int)mainAxis.ViewportMax + 1, values.Count);
            for (int i = startIdx; i < endIdx; i++)
            {
                // Skips entries with no values or a null first value, such as seed or gap points.
                if (values[i].Values.Count > 0)
                {
                    if (values[i].Values[0].HasValue)
                    {
                        action(candleWidth, i);
                    }
                }
            }
        }

        #endregion

        #region PersistencyAdapter

        /// <summary>
        /// Updates the content of an adapter on the serialization event.
        /// </summary>
        public override void UpdateAdapter()
        {
            Adapter.Type = this.ToIndicatorType();
            Adapter.ColorString = Color.Color.ToSerializableString();
            Adapter.Period = Period;
            Adapter.Period2 = Period2;
        }

        /// <summary>
        /// Builds a new adapter with the same fields that UpdateAdapter writes, leaving the Adapter
        /// property untouched.
        /// </summary>
        public new PersistencyAdapter CreateAdapter()
        {
            var adapter = new PersistencyAdapter();
            adapter.Type = this.ToIndicatorType();
            adapter.ColorString = Color.Color.ToSerializableString();
            adapter.Period = Period;
            adapter.Period2 = Period2;
            return adapter;
        }

        /// <summary>
        /// Updates the series using the current adapter value.
        /// </summary>
        public override void RestoreFromAdapter()
        {
            Color = new SolidColorBrush(Adapter.ColorString.ToColor());
            Period = Adapter.Period;
            Period2 = Adapter.Period2;
        }
        /// <summary>
        /// The SAR indicator adapter.
        /// </summary>
        [XmlType(TypeName="SARPersistencyAdapter")]
        public class PersistencyAdapter : IndicatorSeries.PersistencyAdapter
        {
            /// <summary>
            /// Gets or sets the period2.
            /// </summary>
            /// <value>
            /// The period2.
            /// </value>
            [SerializationTarget]
            public decimal Period2 { get; set; }
        }

        #endregion
	}
}
