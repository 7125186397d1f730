/*
 * Holds a list of per-bar IndicatorData, each with one nullable value per plotted line, and
 * renders it on a chart panel. Drawing, hit testing and area-path building all go through
 * TransformPointMatrix, which turns the visible slice of values into one screen-point list per
 * line index. lineTypes is indexed by that same line index. Changing Period runs Update for the
 * badge text and then redraws the host. Legend and badge text show values multiplied by Scales,
 * and persistence copies color, line width and Period to and from a PersistencyAdapter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using Markers.Base;
using Markers.Persistency;
using Markers.View.Charting.Axes;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Indicators;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;
using Point = System.Windows.Point;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace Markers.View.Charting.Series
{
	public class IndicatorSeries : Series, IMultiBadgeSource, IPersistencyAdapterProvider<IndicatorSeries.PersistencyAdapter>
    {
		/// <summary>
		/// Wraps a single value in a one-element list, so the new entry only feeds line index 0.
		/// </summary>
		protected static void AddValue(DateTime dateTime, decimal? value, List<IndicatorData> datas)
        {
			var baseList = new List<decimal?>();
			baseList.Add(value);
			var newData = new IndicatorData(dateTime, baseList);
			datas.Add(newData);
        }

		[System.ComponentModel.Category("Markers Settings")]
		public decimal Period
		{
			get { return (decimal)GetValue(PeriodProperty); }
			set { SetValue(PeriodProperty, value); }
		}

		public static readonly DependencyProperty PeriodProperty =
            DependencyProperty.Register("Period", typeof(decimal), typeof(IndicatorSeries), new UIPropertyMetadata(0M, new PropertyChangedCallback(OnPropertyChanged)));

		/// <summary>
		/// Every Period change comes here, so a new period recomputes the badge text and redraws
		/// the whole plot area.
		/// </summary>
		protected static void OnPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			var series = source as IndicatorSeries;
			series.OnInvalidated();
		}

		/// <summary>
		/// Update is virtual, so a subclass's recalculation finishes before the host redraws with
		/// PlotAreaInvalidated.
		/// </summary>
		private void OnInvalidated()
		{
			this.Update();
			Host.DrawAll(UpdateReason.PlotAreaInvalidated);
		}

        [System.ComponentModel.Category("Markers Settings")]
        public string BadgeName
        {
            get { return (string)GetValue(BadgeNameProperty); }
            set { SetValue(BadgeNameProperty, value); }
        }

        public static readonly DependencyProperty BadgeNameProperty =
            DependencyProperty.Register("BadgeName", typeof(string), typeof(IndicatorSeries), new UIPropertyMetadata(string.Empty));

        [System.ComponentModel.Category("Markers Settings")]
        public string ShortBadgeName
        {
            get { return (string)GetValue(ShortBadgeNameProperty); }
            set { SetValue(ShortBadgeNameProperty, value); }
        }

        public static readonly DependencyProperty ShortBadgeNameProperty =
            DependencyProperty.Register("ShortBadgeName", typeof(string), typeof(IndicatorSeries), new UIPropertyMetadata(string.Empty));

		public string BadgeInfoValues
		{
			get { return (string)GetValue(BadgeInfoValuesProperty); }
			set { SetValue(BadgeInfoValuesProperty, value); }
		}
		
		public static readonly DependencyProperty BadgeInfoValuesProperty =
			DependencyProperty.Register("BadgeInfoValues", typeof(string), typeof(IndicatorSeries), new UIPropertyMetadata(string.Empty));
		
		/// <summary>
		/// Multiplier applied to values shown in legend and badge text; the default of 1 leaves
		/// them unchanged.
		/// </summary>
		[System.ComponentModel.Category("Markers Settings")]
		public int Scales
		{
			get { return (int)GetValue(ScalesProperty); }
			set { SetValue(ScalesProperty, value); }
		}

		public static readonly DependencyProperty ScalesProperty =
			DependencyProperty.Register("Scales", typeof(int), typeof(IndicatorSeries), new UIPropertyMetadata(1));

		#region IPersistencyAdapterProvider<PersistencyAdapter> Members

		[SerializationTarget]
		public PersistencyAdapter Adapter { get; set; }

		public string ShortName { get; protected set; }

		[XmlType(TypeName = "IndicatorSeriesAdapter")]
		public class PersistencyAdapter : ChartElement.PersistencyAdapter
		{
			[SerializationTarget]
			public decimal Period { get; set; }

			[SerializationTarget]
			public IndicatorType Type { get; set; }
		}
		#endregion

		/// <summary>
		/// Indexed by bar position, the same index the main axis viewport uses; each entry's Values
		/// list has one slot per line, and null slots are skipped when drawing.
		/// </summary>
		protected List<IndicatorData> values = new List<IndicatorData>();
		/// <summary>
		/// One entry per line index, added in order through InitLineTypes; Draw and AddDrawElement
		/// read lineTypes[i] for every matrix row that has points, so each such row needs an entry.
		/// </summary>
		protected List<SeriesLineType> lineTypes = new List<SeriesLineType>();

        public IndicatorSeries(ChartPanel host, SolidColorBrush color = null)
            : base(host, color)
		{
			// Created first so UpdateAdapter and RestoreFromAdapter always have an adapter to
			// write to and read from.
			Adapter = new PersistencyAdapter();

			SetHeaders();

			if (color != null)
			{
				this.Color = color;
			}

			// Period still holds its default of 0 here, so the first legend name ends in "(0)"
			// until UpdateLegendValues rewrites it.
			if (legendItems.Count > 0)
			{
				legendItems.First().Name = string.Format("{0} ({1})", ShortName, Period);
			}
		}

		protected void InitLineTypes(params SeriesLineType[] list)
		{
			foreach (var type in list)
			{
				lineTypes.Add(type);
			}
		}

		protected void SetHeaders()
		{
			var nameFormat = UILabelFormats.IndicatorsFriendlyNameMask;
			var shortNameFormat = UILabelFormats.IndicatorsFriendlyShortNameMask;
			var typeName = this.GetType().Name;
			// The key is built from the runtime type name, so each subclass looks up its own
			// resource; a missing resource gives null and the type name is used instead.
			var name = (string)Application.Current.TryFindResource(string.Format(nameFormat, typeName));
			var shortName = (string)Application.Current.TryFindResource(string.Format(shortNameFormat, typeName));
			this.Name = string.IsNullOrEmpty(name) ? typeName : name;
			this.ShortName = string.IsNullOrEmpty(shortName) ? typeName : shortName;
		}

        /// <summary>
        /// Scales becomes 10^(digits − 7) when the integral part of max has more than 7 characters,
        /// e.g. 123456789 has 9 digits and gives 100, while 9999999 gives 1; a minus sign counts as
        /// a character.
        /// </summary>
        protected void SetScales(decimal max)
        {
			Scales = 1;
			var s = ((long)max).ToString();
			var n = s.Length;
			if (n > 7)
			{
				Scales = (int)Math.Pow(10, n - 7);
			}
        }

		protected override void InitLegend()
        {
			this.legendItems.Add(new LegendItem()
			{
				Name = this.ShortName,
				Color = this.Color,
			});
        }

		internal override void UpdateLegend(int valueX)
        {
			// Colors are refreshed first so that legend items get the current brush even when
			// valueX is out of range.
			var brush = new SolidColorBrush { Color = Color.Color };

			foreach (var item in this.legendItems)
			{
				item.Color = brush;
			}

			// valueX is an index into values; outside the range, every legend item shows the
			// unknown-value text.
			if (valueX < 0 || valueX >= values.Count)
            {
				foreach (var item in this.legendItems)
				{
					item.Price = UILabelFormats.UnknownValueToString;
				}
			}
			else
			{
				UpdateLegendValues(values[valueX]);
			}
		}

		/// <summary>
		/// The base version fills only the first legend item from Values[0], scaled by Scales;
		/// series with more lines override it.
		/// </summary>
		protected virtual void UpdateLegendValues(IndicatorData currentValue)
		{
			var item = legendItems.First();
			item.Name = string.Format("{0} ({1})", ShortName, Period); 
			var value = currentValue.Values[0]; 
			item.Price = value.HasValue ? (value.Value * Scales).PricingFormat() : UILabelFormats.UnknownValueToString;
		}

		#region IChartSeries Members

		public virtual void Update(bool isHistoricalUpdate = true)
		{
			UpdateBadgeInfoItem();
		}

        protected virtual void UpdateBadgeInfoItem()
        {
            BadgeName = string.Format("{0} ({1})", Name, GetBadgeInfoPeriods());
			BadgeInfoValues = GetBadgeInfoValues();
			ShortBadgeName = string.Format("{0} ({1})", Name, GetBadgeInfoPeriods());
        }

		protected virtual string GetBadgeInfoPeriods()
        {
            return Period.ToString();
        }

		/// <summary>
		/// Only the last entry is used, nulls are dropped and the trailing separator is trimmed,
		/// e.g. {1.234, null, 5} with Scales 1 gives "1.23;5.00".
		/// </summary>
		protected virtual string GetBadgeInfoValues()
		{
			string format = "{0:F2};";
			string output = string.Empty;
			if (values.Count == 0)
				return output;

			foreach ( var value in values.Last().Values)
			{
				if (value.HasValue)
				{
					output += string.Format(format, value.Value * Scales);
				}
			}

			if (output != string.Empty)
				output = output.Remove(output.Length - 1);

			return output;
		}

		public override void Draw(Graphics g, UpdateReason reason)
		{
            base.Draw(g, reason);

			if (Host.MainAxis == null || values == null)
				return;

			// Rebuilt on every draw, so points follow the current viewport and host scaling.
			var pointMatrix = TransformPointMatrix();
			int linesCount = pointMatrix.Count;
			if (linesCount < 1)
				return;

			for (int i = 0; i < linesCount; i++ )
			{
				// Rows with no visible points are skipped before lineTypes is read.
				if (pointMatrix[i].Count == 0)
					continue;

				var lineType = lineTypes[i];
				// A new pen is made per line, taking its brush from GetDrawingPen and the
				// selection width while selected, so the dash style set below never touches the
				// shared pens.
				var linePen = new Pen(GetDrawingPen(lineType, i).Brush, IsSelected ? SelectionPen.Width : defaultPen.Width);
				switch (lineType)
				{
					case SeriesLineType.MainSolid:
					case SeriesLineType.ViceSolid:
						DrawLines(g, linePen, pointMatrix[i]);
						break;
					case SeriesLineType.MainDash:
					case SeriesLineType.ViceDash:
						linePen.DashStyle = DashStyle.Dash;
						DrawLines(g, linePen, pointMatrix[i]);
						break;
					case SeriesLineType.Column:
						DrawColumns(g, linePen, pointMatrix[i]);
						break;
					case SeriesLineType.Dot:
						DrawDots(g, linePen, pointMatrix[i]);
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Draws only while IsHitTested, which mouse enter and leave switch; dot and column lines
		/// use their own routines with HitTestPen, and every other type is drawn as lines.
		/// </summary>
		public override void DrawHitTest(Graphics g)
		{
			if (Host.MainAxis == null || values == null)
				return;

			var pointMatrix = TransformPointMatrix();
			int linesCount = pointMatrix.Count;
			if (linesCount < 1)
				return;

			for (int i = 0; i < linesCount; i++)
			{
				if (this.IsHitTested)
				{
					var lineType = lineTypes[i];
					if (lineType == SeriesLineType.Dot)
					{
						DrawDots(g, HitTestPen, pointMatrix[i]);
					}
					else if (lineType == SeriesLineType.Column)
					{
						this.DrawColumns(g, HitTestPen, pointMatrix[i]);
					}
					else
					{
						DrawLines(g, HitTestPen, pointMatrix[i]);
					}
				}
			}
		}

		public virtual Pen GetDrawingPen(SeriesLineType lineType, int lineIdx)
		{
			return this.Pen;
		}

		/// <summary>
		/// Does nothing here; series that use Column or Dot line types override these to draw.
		/// </summary>
		public virtual void DrawColumns(Graphics g, Pen pen, List<PointF> points)
		{ 
		}

		public virtual void DrawDots(Graphics g, Pen pen, List<PointF> points)
		{ 
		}

		public virtual void DrawLines(Graphics g, Pen pen, List<PointF> points)
		{
			// At least two points are needed for a polyline, so a single visible point draws
			// nothing.
			if (points.Count > 1)
			{
				g.DrawLines(pen, points.ToArray());
			}
		}

		/// <summary>
		/// Rows equal the largest Values count across all entries, not just the visible ones. The
		/// range extends one bar past each viewport edge and is clipped to the list, e.g.
		/// ViewportMin 10.4, ViewportMax 20.7 and 15 values give indices 9 to 14. Null values are
		/// skipped, so a line's neighbouring points join across gaps.
		/// </summary>
		protected List<List<PointF>> TransformPointMatrix()
		{
			List<List<PointF>> matrix = new List<List<PointF>>(); 

			if (values.Count != 0)
			{
				var axis = Host.MainAxis;
				int minRange = Math.Max(0, (int)axis.ViewportMin - 1);
				int maxRange = Math.Min((int)axis.ViewportMax + 1, values.Count); 
				var max = values.Max(subValues => subValues.Values.Count);

				for (int lineIdx = 0; lineIdx < max; lineIdx++)
				{
					matrix.Add(new List<PointF>());
					for (int itemIdx = minRange; itemIdx < maxRange; itemIdx++)
					{
						if (values[itemIdx].Values.Count > lineIdx)
						{
							var value = values[itemIdx].Values[lineIdx];
							if (value.HasValue)
							{
								var point = Host.GetScreenPoint(values[itemIdx].DateTime, (float)value.Value);
								matrix[lineIdx].Add(point);
							}
						}
					}
				}
			}
			return matrix;
		}

		protected override void AddDrawElement()
        {
            // Standalone panels get no area path from this series.
            if (Host is StandalonePanel)
            {
                return;
            }
			if (Host.MainAxis == null || values == null || AreaPath == null)
				return;
			if (values.Count < 1)
				return;

			var points = TransformPointMatrix();
			for (int i = 0; i < points.Count; i++)
			{
				if (points[i].Count == 0)
					continue;

				// Line types add their polyline to AreaPath, Column is handed to AddColumn, and
				// Dot adds nothing.
				switch (lineTypes[i])
				{
					case SeriesLineType.MainSolid:
					case SeriesLineType.MainDash:
					case SeriesLineType.ViceSolid:
					case SeriesLineType.ViceDash:
						AreaPath.AddLines(points[i].ToArray());
						break;
					case SeriesLineType.Column:
						AddColumn(points[i]);
						break;
					default:
						break;
				}
			}
        }

		protected virtual void AddColumn(List<PointF> points)
		{ 
		}

		public override decimal GetMinYValue()
		{
			// Nullable Min ignores null values, and a null entry counts as 0.
			return (from ind in values
					select ind == null ? 0 : ind.Values.Min()).Min().Value;
		}

		public override decimal GetMaxYValue()
		{
			return (from ind in values
					select ind == null ? 0 : ind.Values.Max()).Max().Value;
		}

		public override double GetVisibleMinYValue()
		{
			// Starts from 1000000, so with no visible values that number is returned, and the
			// result never goes above it.
			var minValue = 1000000d;
			foreach (var item in GetVisibleItems())
			{
				if (item == null)
					continue;
				foreach (var value in item.Values)
				{
					if (value.HasValue)
						minValue = Math.Min(minValue, (double)value.Value);
				}
			}
    
			return minValue;
		}

		public override double GetVisibleMaxYValue()
		{
			// Starts from 0, so when every visible value is negative the result is 0.
			var maxValue = 0d;
			foreach (var item in GetVisibleItems())
			{
				if (item == null)
					continue;
				foreach (var value in item.Values)
				{
					if (value.HasValue)
						maxValue = Math.Max(maxValue, (double)value.Value);
				}
			}

			return maxValue;
		}

		protected IEnumerable<IndicatorData> GetVisibleItems()
		{
			// The viewport start is truncated and clamped to 0, and the count is limited to what
			// remains, e.g. ViewportMin 5.8, ViewportSize 30.2 and 20 values give index 5 and
			// count 15.
			int index = Math.Max((int)Host.MainAxis.ViewportMin, 0);
			int count = Math.Min((int)Host.MainAxis.ViewportSize, values.Count - index);
			if (count <= 0)
				return new List<IndicatorData>();
			// GetRange works on a copied list.
			return values.ToList().GetRange(index, count);
		}

		public override void OnMouseEnter(MouseEventArgs e)
		{
			this.IsHitTested = true;
		}

		public override void OnMouseLeave(MouseEventArgs e)
		{
			this.IsHitTested = false;
		}
		#endregion


		#region RegionSerialization
		public override void UpdateAdapter()
		{
			// Refreshes the existing adapter in place, while CreateAdapter below builds a new one
			// with the same fields.
			Adapter.Type = this.ToIndicatorType();
			Adapter.ColorString = Color.Color.ToSerializableString();
			Adapter.BaseLineWidth = this.BaseLineWidth;
			Adapter.Period = this.Period;
		}

		public PersistencyAdapter CreateAdapter()
		{
			var result = new PersistencyAdapter()
			{
				Type = this.ToIndicatorType(),
				ColorString = this.Color.Color.ToSerializableString(),
				BaseLineWidth = this.BaseLineWidth,
				Period = this.Period,
			};
			return result;
		}

		public override void RestoreFromAdapter()
		{
			// Type is not read back here; the series type comes from the class itself.
			Color = new SolidColorBrush(Adapter.ColorString.ToColor());
			BaseLineWidth = Adapter.BaseLineWidth;
			// Set last, because a changed Period fires OnPropertyChanged, which updates the badge
			// and redraws with the restored color and width already in place.
			Period = Adapter.Period;
		}
		#endregion
	}
}
