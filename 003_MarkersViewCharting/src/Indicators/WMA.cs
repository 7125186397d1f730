/*
 * Computes a linearly weighted moving average of one price field (close, open, low or high) for a
 * chart series. The newest bar in the window gets weight Period and the oldest gets 1. Update
 * either recomputes the whole series with CalculateAll or, for live updates, computes only the
 * latest bar with CalculateLast and replaces or appends it.
 */
using System;
using System.Collections.Generic;
using Markers.Base;
using Markers.Compatibility.Charting;
using Markers.View.Charting.Panels;

using System.Windows.Media;
using Markers.View.Charting.Series;

namespace Markers.View.Charting.Indicators
{
	class WMA : MASeries
	{
		public WMA(ChartPanel host, SolidColorBrush color )
			: base(host, color )
		{
			// A zero period would make the divisor 0, so a default of 5 is used.
			if (Period == 0)
			{
				Period = 5;
			}
		}

		public override void Update(bool isHistoricalUpdate = true)
		{
			if (isHistoricalUpdate)
			{
				values.Clear();
			}
			
			// A historical update has already cleared values here; a live update on an empty
			// source leaves the existing values alone.
			if (ItemsSource == null || ItemsSource.Count == 0)
			{
				return;
			}

			if (isHistoricalUpdate)
			{
				values = CalculateAll(this.ItemsSource, Period, this.MVAType);
			}
			else
			{
				// CalculateLast returns null when there are fewer bars than Period, and then
				// values stays as it was.
				IndicatorData item = CalculateLast(this.ItemsSource, Period, this.MVAType);
				if (item != null)
				{
					// A live update for the same date replaces the last value (the bar is still
					// forming); a new date appends one, as does any item when values is still
					// empty.
					if (values.Count > 0 && item.DateTime == values[values.Count - 1].DateTime)
					{
						values[values.Count - 1] = item;
					}
					else
					{
						values.Add(item);
					}
				}
			}

			base.Update(isHistoricalUpdate);
		}

		public static List<IndicatorData> CalculateAll(OrderedStockDataCollection osd, decimal period, MVASource mvaType)
		{
			var list = new List<IndicatorData>();
			if (osd == null || osd.Count == 0)
			{
				return list;
			}
			// The divisor is 1+2+...+Period, so the weights sum to 1; for Period 5 it is 15.
			int divisor = 0;
			for (int i = 1; i < period + 1; i++)
			{
				divisor += i;
			}

			for (int j = 0; j < osd.Count; j++)
			{
				int iter = 0;

				decimal? val = null;
				// Bars before the first full window get a null value. With Period 3, closes 10,
				// 20, 30 and divisor 6, bar 2 gets 10·1/6 + 20·2/6 + 30·3/6 = 140/6 ≈ 23.33. Any
				// source outside the four cases below adds nothing, leaving 0.
				if (j - period + 1 > -1)
				{
					val = 0;
					for (int i = (int)(j - period + 1); i < j + 1; i++)
					{
						iter++;
						switch (mvaType)
						{
							case MVASource.Close:
								val += (osd[i].Close * iter) / divisor;
								break;
							case MVASource.Open:
								val += (osd[i].Open * iter) / divisor;
								break;
							case MVASource.Low:
								val += (osd[i].Low * iter) / divisor;
								break;
							case MVASource.High:
								val += (osd[i].High * iter) / divisor;
								break;
						}
					}
				}

				AddValue(osd[j].Date, val, list);
			}
			return list;
		}

		public static IndicatorData CalculateLast(OrderedStockDataCollection osd, decimal period, MVASource mvaType)
		{
			if (osd == null || osd.Count == 0)
			{
				return null;
			}

			int divisor = 0;
			for (int i = 1; i < period + 1; i++)
			{
				divisor += i;
			}

			// The window is the last Period bars. If Count is 4 and Period is 5, start is -1 and
			// there is no value yet.
			int start = (int)(osd.Count - period);
			if (start < 0)
			{
				return null;
			}

			int iter = 0;
			decimal? val = 0;
			for (int i = start; i < osd.Count; i++)
			{
				iter++;
				switch (mvaType)
				{
					case MVASource.Close:
						val += (osd[i].Close * iter) / divisor;
						break;
					case MVASource.Open:
						val += (osd[i].Open * iter) / divisor;
						break;
					case MVASource.Low:
						val += (osd[i].Low * iter) / divisor;
						break;
					case MVASource.High:
						val += (osd[i].High * iter) / divisor;
						break;
				}
			}

			// Returns a single value dated at the last bar, matching the entry shape CalculateAll
			// builds for each bar.
			List<decimal?> data = new List<Decimal?>() { val };
			return new IndicatorData(osd[osd.Count - 1].Date, data);
		}
	}
}
