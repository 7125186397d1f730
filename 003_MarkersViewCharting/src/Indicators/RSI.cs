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
    using Charting.Axes;
    using Charting.Extensions;
    using Charting.UserControls;
    using Pen = System.Drawing.Pen;

    /// <summary>
    /// Represents the Relative Strength Indicator
    /// </summary>
    internal class RSI : MABasedSeries
	{
        protected Pen altPen;

		/// <summary>
		/// The second period register
		/// </summary>
		public static readonly DependencyProperty Period2Property =
            DependencyProperty.Register("Period2", typeof(decimal), typeof(RSI),
			                            new UIPropertyMetadata((decimal)2, OnPropertyChanged));


		[Category("Markers Settings")]
		public decimal Period2
		{
            get { return (decimal)GetValue(Period2Property); }
            set { SetValue(Period2Property, value); }
		}

        public static readonly DependencyProperty Color2Property =
            DependencyProperty.Register("Color2",
                                        typeof(SolidColorBrush),
                                        typeof(RSI),
                                        new UIPropertyMetadata(null, OnColor2PropertyChanged));

        [Category("Markers Settings")]
        public SolidColorBrush Color2
        {
            get { return (SolidColorBrush)GetValue(Color2Property); }
            set { SetValue(Color2Property, value); }
        }
        private static void OnColor2PropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((RSI)source).OnColor2Changed((SolidColorBrush)e.NewValue);
        }
        private void OnColor2Changed(SolidColorBrush value)
        {
            // This assumes a non-null brush; Color2 defaults to null in its metadata.
            var newValue = value.Color.ToDrawingColor();
            altPen.Color = newValue;
            Host.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
        }

		/// <summary>
		/// Gets or sets the adapter.
		/// </summary>
		/// <value>
		/// The adapter.
		/// </value>
		[SerializationTarget]
		public PersistencyAdapter2Period Adapter { get; set; }
		
		/// <summary>
        /// Initializes a new instance of the <see cref="RSI"/> class.
		/// </summary>
        /// <param name="host">The panel the series needs to be attached to.</param>
        public RSI(ChartPanel host)
            : base(host)
		{
			Adapter = new PersistencyAdapter2Period();
			InitLineTypes(SeriesLineType.MainSolid, SeriesLineType.ViceDash);

            // The signal-line pen starts with the main pen's brush until Color2 is set.
            altPen = new Pen(defaultPen.Brush, BaseLineWidth);
            var ids = DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(c => c.Type == this.ToIndicatorType());
            if (ids != null)
            {
                BaseLineWidth = ids.BaseLineWidth;
                Color = ids.Color;
                Color2 = ids.Color2;
                Period = ids.Period;
                Period2 = ids.Period2;
            }
		}

		protected override string GetBadgeInfoPeriods()
		{
			return string.Format("{0}; {1}",
			                     Period.ToString(),
			                     Period2.ToString());
		}
		/// <summary>
		/// The dashed signal line uses altPen, and every other line uses the main pen.
		/// </summary>
		public override Pen /* Drawing */ GetDrawingPen(SeriesLineType lineType, int lineIdx)
		{
			if (lineType == SeriesLineType.ViceDash)
			{
				return altPen;
			}
			
			return base.Pen;
		}
        /// <summary>
        /// Updates the series' contents.
        /// </summary>
        public override void Update(bool isHistoricalUpdate = true)
        {
            // A historical update always starts from an empty list, so an empty source leaves the
            // chart blank rather than stale.
            if (isHistoricalUpdate)
            {
                values.Clear();
            }

            var localItemsSource = ItemsSource;
            if (localItemsSource == null || localItemsSource.Count == 0)
            {
                return;
            }
            if (isHistoricalUpdate)
            {
                values = CalculateAll(localItemsSource, Period, Period2);
            }
            else
            {
                var lastValue = CalculateLast(localItemsSource, Period, Period2);
                if (lastValue != null)
                {
                    // The newest bar may still be forming; a matching date replaces the last
                    // entry, and a new date appends one.
                    if (values.Count > 0 && lastValue.DateTime == values[values.Count - 1].DateTime)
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
		/// Calculates the full set of data based on the speciefied historical data and periods.
		/// </summary>
		/// <param name="osd">The OHLC data.</param>
		/// <param name="period">The RSI period.</param>
		/// <param name="period2">The MA period.</param>
		/// <returns></returns>
		public static List<IndicatorData> CalculateAll(OrderedStockDataCollection osd, decimal period, decimal period2)
		{
			var values = new List<IndicatorData>();
			if (osd == null || osd.Count == 0)
			{
				return values;
			}
			var avgu = 0m;
			var avgd = 0m;
			var plast = 0m;
			var p = 0m;
			var RS = 0m;
			plast = osd[0].Close;
			//first value has a null rsi value
			AddValue(osd[0].Date, null, values);
			for (int i = 1; i < osd.Count; i++)
			{
				if(i > 1)
				{
					plast = p;
				}
				p = osd[i].Close;
				var U = 0m;
				if(p > plast)
				{
					U = p - plast;
				}
				var avgutemp = avgu;
				// Up-moves are smoothed by Wilder's rule, newAvg = (U + oldAvg*(period-1)) /
				// period; with period 14, oldAvg 1 and U 2 this gives 15/14 ≈ 1.07. Zero or
				// negative sums reset the average to 0.
				var Uperiod = U + avgutemp * (period-1);
				if(Uperiod > 0)
				{
					avgu = Uperiod / period;
				}
				else
				{
					avgu = 0m;
				}
				var D = 0m;
				if(plast > p)
				{
					D = plast - p;
				}
				var avgdtemp = avgd;
				var Dperiod = D + avgdtemp * (period-1);
				if(Dperiod > 0)
				{
					avgd = Dperiod / period;
				}
				else
				{
					avgd = 0;
				}
				// When avgd is 0, RS is not updated and keeps its previous value, so a run of flat
				// or rising bars repeats the last RSI instead of jumping to 100.
				if(avgd > 0)
				{
					RS = avgu / avgd;
				}
				// RSI = 100*RS/(1+RS), which is always in [0, 100); for example RS 3 gives 75.
				AddValue(osd[i].Date, (100 * RS) /( 1 + RS), values);
			}
			// The signal line is a moving average over dimension 0 (the RSI), appended as a second
			// value on each entry.
			AddValues(CalculateMVA(period2, GetValuesOfDimension(0, values)), values);
			return values;
		}
		/// <summary>
		/// Calculates the last data value based on the speciefied historical data and periods.
		/// Note: This version optimizes the calculus based on the fact that only the last value needs computing.
		/// </summary>
		/// <param name="osd">The OHLC data.</param>
		/// <param name="period">The RSI period.</param>
		/// <param name="period2">The MA period.</param>
		/// <returns></returns>
		public static new IndicatorData CalculateLast(OrderedStockDataCollection osd, decimal period, decimal period2)
		{
			// At least two bars are needed to form one price change.
			if (osd == null || osd.Count < 2)
			{
				return null;
			}
			var avgu = 0m;
			var avgd = 0m;
			var plast = 0m;
			var p = 0m;
			var RS = 0m;
            // Only the last 200 bars are replayed, so the smoothed averages start from zero there
            // and can differ a little from CalculateAll on long histories.
            var start = osd.Count - 200;
			if (start < 1)
			{
				start = 1;
			}
			plast = osd[start].Close;
            var items = new List<decimal>();
            for (int i = start + 1; i < osd.Count; i++)
			{
				if(i > start + 1)
				{
					plast = p;
				}
				p = osd[i].Close;
				var U = 0m;
				if(p > plast)
				{
					U = p - plast;
				}
				var avgutemp = avgu;
				var Uperiod = U + avgutemp * (period-1);
				if(Uperiod > 0)
				{
					avgu = Uperiod / period;
				}
				else
				{
					avgu = 0m;
				}
				var D = 0m;
				if(plast > p)
				{
					D = plast - p;
				}
				var avgdtemp = avgd;
				var Dperiod = D + avgdtemp * (period-1);
				if(Dperiod > 0)
				{
					avgd = Dperiod / period;
				}
				else
				{
					avgd = 0;
				}
				if(avgd > 0)
				{
					RS = avgu / avgd;
				}
                items.Add((100 * RS) / (1 + RS));
            }
            if (items.Count == 0)
            {
                return null;
            }
            var lastItem = 0m;
            // A simple average of the last period2 RSI values; the cast truncates, so with 10
            // items and period2 2.5 the loop starts at index 7 yet still divides by 2.5.
            for (int i = Math.Max(0, (int)(((decimal)items.Count) - period2)); i < items.Count; i++)
            {
                lastItem += items[i];
            }
            // The result holds RSI and signal in the same order that CalculateAll produces.
            // With fewer than period2 RSI values the signal stays null, as in CalculateAll.
            var values = new List<decimal?> { items[items.Count - 1], items.Count < period2 ? (decimal?)null : lastItem / period2 };
            return new IndicatorData(osd[osd.Count - 1].Date, values);
		}
        #region PersistencyAdapter

        /// <summary>
        /// Updates the content of an adapter on the serialization event.
        /// </summary>
        public override void UpdateAdapter()
        {
            Adapter.Type = this.ToIndicatorType();
            Adapter.ColorString = Color.Color.ToSerializableString();
            Adapter.ColorString2 = Color2.Color.ToSerializableString();
            Adapter.BaseLineWidth = BaseLineWidth;
            Adapter.Period = Period;
            Adapter.Period2 = Period2;
        }

        public new PersistencyAdapter2Period CreateAdapter()
        {
            var adapter = new PersistencyAdapter2Period();
            adapter.Type = this.ToIndicatorType();
            adapter.ColorString = Color.Color.ToSerializableString();
            adapter.ColorString2 = Color2.Color.ToSerializableString();
            adapter.BaseLineWidth = BaseLineWidth;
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
            if (Adapter.ColorString2 != null)
                Color2 = new SolidColorBrush(Adapter.ColorString2.ToColor());
            BaseLineWidth = Adapter.BaseLineWidth;
            Period = Adapter.Period;
            Period2 = Adapter.Period2;
        }

        #endregion
    }
}
