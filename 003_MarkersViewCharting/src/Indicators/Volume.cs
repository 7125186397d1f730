/*
 * Draws trading volume as two coloured column series, one for bars that closed at or above their
 * open and one for bars that closed below it, plus an optional moving-average line of volume.
 * Update rescales every volume by Scales (set from the largest volume) and stores three values per
 * bar: the up column, the down column and the average. GetDrawingPen picks a pen for each line.
 * DrawColumns and AddColumn share DrawBase to size the rectangles. The legend multiplies the
 * stored value back by Scales. The nested adapter class persists colours, width, period and
 * average visibility.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Media;
using Markers.Base;
using Markers.Persistency;
using Markers.Compatibility.Charting;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;
using Markers.View.Charting.Series;
using Markers.View.Charting.UserControls;
using Pen = System.Drawing.Pen;

namespace Markers.View.Charting.Indicators
{
	public class Volume : IndicatorSeries
	{
		/// <summary>
		/// Pen for line index 0, the up-bar column, coloured by Color2. altPen2 draws the average
		/// line, is coloured by Color3, and takes its width from BaseLineWidth.
		/// </summary>
		protected Pen altPen;
		protected Pen altPen2;

		#region THE DEPENDENCY PROPERTIES

		public static readonly DependencyProperty Color2Property = DependencyProperty.Register("Color2",
		                                                                                       typeof (SolidColorBrush),
		                                                                                       typeof (Volume),
		                                                                                       new UIPropertyMetadata(null,
		                                                                                                              OnColor2PropertyChanged));

		[Category("Markers Settings")]
		public SolidColorBrush Color2
		{
			get { return (SolidColorBrush) GetValue(Color2Property); }
			set { SetValue(Color2Property, value); }
		}

		private static void OnColor2PropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			(source as Volume).OnColor2Changed((SolidColorBrush) e.NewValue);
		}

		/// <summary>
		/// Converts the WPF colour to a System.Drawing colour, because the chart paints with GDI+
		/// pens, then redraws the plot area so the new colour shows at once.
		/// </summary>
		private void OnColor2Changed(SolidColorBrush value)
		{
			System.Drawing.Color color = value.Color.ToDrawingColor();
			altPen.Color = color;
			Host.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
		}

		public static readonly DependencyProperty Color3Property = DependencyProperty.Register("Color3",
		                                                                                       typeof (SolidColorBrush),
		                                                                                       typeof (Volume),
		                                                                                       new UIPropertyMetadata(null,
																															  OnColor3PropertyChanged));

		[Category("Markers Settings")]
		public SolidColorBrush Color3
		{
			get { return (SolidColorBrush) GetValue(Color3Property); }
			set { SetValue(Color3Property, value); }
		}

		private static void OnColor3PropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			(source as Volume).OnColor3Changed((SolidColorBrush)e.NewValue);
		}

		private void OnColor3Changed(SolidColorBrush value)
		{
			System.Drawing.Color color = value.Color.ToDrawingColor();
			altPen2.Color = color;
			Host.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
		}

		public static readonly DependencyProperty IsAverageVisibleProperty = DependencyProperty.Register("IsAverageVisible",
																											 typeof(bool),
																											 typeof(Volume),
																											 new UIPropertyMetadata(true,
																																OnPropertyChanged));

		[Category("Markers Settings")]
		public bool IsAverageVisible
		{
			get { return (bool)GetValue(IsAverageVisibleProperty); }
			set { SetValue(IsAverageVisibleProperty, value); }
		}

		#endregion

		[SerializationTarget]
		public PersistencyAdapter Adapter { get; set; }

		/// <summary>
		/// Besides the base width, also resizes altPen2 so the average line follows the configured
		/// width.
		/// </summary>
		public override float BaseLineWidth
		{
			get { return base.BaseLineWidth; }
			set
			{
				base.BaseLineWidth = value;
				altPen2.Width = value;
			}
		}

		public Volume(ChartPanel host)
			: base(host, null)
		{
			Adapter = new PersistencyAdapter();

			// Three lines per bar, matching the three values Update stores: up column, down
			// column, average line.
			InitLineTypes(new[]
				{
					SeriesLineType.Column, SeriesLineType.Column, SeriesLineType.ViceSolid
				});

			// The pens must exist before the defaults below are applied, because the BaseLineWidth
			// setter and the Color2 and Color3 change callbacks write into altPen and altPen2.
			altPen = new Pen(defaultPen.Brush, BaseLineWidth);
			altPen2 = new Pen(defaultPen.Brush, BaseLineWidth);

			IndicatorDefaultSettings settings = DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(
				c => c.Type == this.ToIndicatorType());

			if (settings != null)
			{
				BaseLineWidth = settings.BaseLineWidth;
				Color = settings.Color;
				Color2 = settings.Color2;
				Color3 = settings.Color3;
				Period = settings.Period;
				IsAverageVisible = settings.IsAverageVisible;
			}
		}

		public override void Update(bool isHistoricalUpdate = true)
		{
			// Recomputes every bar on each call. Because values is emptied first, each AddValue
			// call appends the entry at index i that the Values.Add calls below extend.
			values.Clear();
			OrderedStockDataCollection osd = ItemsSource;
			if (osd == null || osd.Count == 0)
			{
				return;
			}

			decimal period = Period;
			decimal maxVolume = osd.Max(stockData => stockData.Volume);
			SetScales(maxVolume);

			for (int i = 0; i < osd.Count; i++)
			{
				StockDataItem item = osd[i];

				// Exactly one of the two column values is set per bar and the other is null, so
				// each bar draws in only one colour.
				if (item.Close >= item.Open)
				{
					IndicatorSeries.AddValue(item.Date, item.Volume / (decimal)Scales, values);
					values[i].Values.Add(null);
				}
				else
				{
					IndicatorSeries.AddValue(item.Date, null, values);
					values[i].Values.Add(item.Volume / (decimal)Scales);
				}

				decimal sum = 0;
				decimal? avg = null;
				// The average is the plain mean of the last Period scaled volumes and stays null
				// until enough bars exist. With Period 3, bars 0 and 1 get null and bar 2 averages
				// bars 0 to 2.
				if (i - period + 1 > -1)
				{
					for (int j = (int)(i - period + 1); j < i + 1; j++)
					{
						sum += osd[j].Volume / (decimal)Scales;
					}
					avg = sum / period;
				}
				values[i].Values.Add(avg);
			}

			base.Update();
		}

		public override Pen GetDrawingPen(SeriesLineType lineType, int lineIdx)
		{
			// The ViceSolid average line uses altPen2. Column index 0, the up bars, uses altPen.
			// Any other column uses the base Pen.
			if (lineType == SeriesLineType.ViceSolid)
			{
				return altPen2;
			}

			return lineIdx == 0 ? altPen : Pen;
		}

		public override void DrawLines(Graphics g, Pen pen, List<PointF> points)
		{
			// Lines come only from the average series, so hiding the average suppresses all line
			// drawing and leaves the columns.
			if (IsAverageVisible)
			{
				base.DrawLines(g, pen, points);
			}
		}

		public override void DrawColumns(Graphics g, Pen pen, List<PointF> points)
		{
			base.DrawColumns(g, pen, points);

			DrawBase(
				points,
				(point, p, height, candleWidth) =>
					{
						// For the hit-test pen, the rectangle is widened by half a column on each
						// side and on top and bottom, so clicks near a thin column still hit it.
						// With candleWidth 4, x runs from point.X-4 over 8 pixels.
						float adjustment = (pen == hitTestPen) ? candleWidth / 2 : 0;
						PointF p1 = new PointF(point.X - candleWidth / 2 - adjustment, 0);
						p1.Y = (p.Y > point.Y ? point.Y : p.Y) - adjustment;
						g.FillRectangle(pen.Brush, p1.X, p1.Y, candleWidth + 2 * adjustment, height + 2 * adjustment);
					});
		}

		/// <summary>
		/// Adds the same rectangles to AreaPath, without the hit-test widening, when a path is
		/// present.
		/// </summary>
		protected override void AddColumn(List<PointF> points)
		{
			if (AreaPath != null)
			{
				DrawBase(
					points,
					(point, p, height, candleWidth) =>
						{
							PointF p1 = new PointF(point.X - candleWidth / 2, 0);
							p1.Y = p.Y > point.Y ? point.Y : p.Y;
							AreaPath.AddRectangle(new RectangleF(p1.X, p1.Y, candleWidth, height));
						});
			}
		}

		private void DrawBase(List<PointF> points, Action<PointF, PointF, float, float> action)
		{
			var axis = Host.MainAxis;

			// A column is half the screen distance of one axis unit, with a floor of 2 pixels. At
			// 10 pixels per unit it is 5 pixels; at 3 pixels per unit it would be 1.5, so it
			// becomes 2.
			float candleWidth = Math.Abs(axis.ConvertToScreen(1) - axis.ConvertToScreen(0)) / 2;
			if (candleWidth < 2)
			{
				candleWidth = 2;
			}

			for (int i = 0; i < points.Count; i++)
			{
				PointF point = points[i];

				// Screen position of value 0, the column base. Only its Y is used, so the date
				// passed has no effect on the height or top.
				PointF p = Host.GetScreenPoint(default(DateTime), 0);
				float height = Math.Abs(p.Y - point.Y);

				action(point, p, height, candleWidth);
			}
		}

		protected override void UpdateLegendValues(IndicatorData currentValue)
		{
			LegendItem legendItem = legendItems.First();
			legendItem.Name = string.Format("{0} ({1})", ShortName, Period);
			// One of the two column values is always null, so this picks whichever is set.
			// Multiplying by Scales restores the raw volume: a stored 2.5 with Scales 1000 shows
			// 2500.
			decimal? value = currentValue.Values[0] ?? currentValue.Values[1];
			legendItem.Price = (value != null ? (value.Value * (decimal)Scales).PricingFormat() : UILabelFormats.UnknownValueToString);
		}

		#region PERSISTENCY

		/// <summary>
		/// Gives this nested class its own XML type name, since the base nested class it derives
		/// from has the same simple name.
		/// </summary>
		[XmlType(TypeName = "VolumePersistencyAdapter")]
		public class PersistencyAdapter : IndicatorSeries.PersistencyAdapter
		{
			[SerializationTarget]
			public string ColorString2 { get; set; }

			[SerializationTarget]
			public bool IsAverageVisible { get; set; }
		}

		public override void UpdateAdapter()
		{
			Adapter.Type = this.ToIndicatorType();
			Adapter.ColorString = Color.Color.ToSerializableString();
			Adapter.ColorString2 = Color2.Color.ToSerializableString();
			Adapter.IsAverageVisible = IsAverageVisible;
			Adapter.BaseLineWidth = BaseLineWidth;
			Adapter.Period = Period;
		}

		/// <summary>
		/// Unlike UpdateAdapter, builds a new adapter and leaves the Adapter property untouched.
		/// </summary>
		public PersistencyAdapter CreateAdapter()
		{
			return new PersistencyAdapter
			{
				Type = this.ToIndicatorType(),
				ColorString = Color.Color.ToSerializableString(),
				ColorString2 = Color2.Color.ToSerializableString(),
				IsAverageVisible = IsAverageVisible,
				BaseLineWidth = BaseLineWidth,
				Period = Period,
			};
		}

		/// <summary>
		/// Setting these properties fires their change handlers, so pens and the plot refresh as
		/// each value is restored.
		/// </summary>
		public override void RestoreFromAdapter()
		{
			Color = new SolidColorBrush(Adapter.ColorString.ToColor());
			Color2 = new SolidColorBrush(Adapter.ColorString2.ToColor());
			IsAverageVisible = Adapter.IsAverageVisible;
			BaseLineWidth = Adapter.BaseLineWidth;
			Period = Adapter.Period;
		}

		#endregion
	}
}
