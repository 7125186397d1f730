/*
 * Computes pivot levels for intraday charts. At the first bar of each new trading day, it derives
 * a pivot point and four levels from the previous session's high, low and last close. DrawBase
 * turns each stored entry into screen segments and a full-height vertical marker. Draw,
 * DrawHitTest and AddDrawElement all take their geometry from DrawBase, so painted, hit-test and
 * area lines coincide. All three do nothing at Daily or longer intervals. The legend hooks are
 * empty, and the badge shows only the name.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Markers.View.Charting.Axes;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Series;
using Markers.View.Charting.UserControls;

namespace Markers.View.Charting.Indicators
{
    public class Pivot : IndicatorSeries
    {
        #region Dependency Properties

        /// <summary>
        /// Color2 paints value slots 1 and 2, and Color3 paints slots 3 and 4. Neither has a
        /// default brush, so both stay null until default settings or a caller set them.
        /// </summary>
        public static readonly DependencyProperty Color2Property =
            DependencyProperty.Register("Color2", typeof(SolidColorBrush), typeof(Pivot),
                new UIPropertyMetadata(null, OnColor2PropertyChanged));

        public static readonly DependencyProperty Color3Property =
            DependencyProperty.Register("Color3", typeof(SolidColorBrush), typeof(Pivot),
                new UIPropertyMetadata(null, OnColor3PropertyChanged));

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
            Pivot obj = source as Pivot;
            obj.OnColor2Changed((SolidColorBrush)e.NewValue);
        }

        /// <summary>
        /// Pens are built from Color2 and Color3 on every Draw, so a colour change only needs a
        /// redraw.
        /// </summary>
        private void OnColor2Changed(SolidColorBrush value)
        {
            Host.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
        }

        [System.ComponentModel.Category("Markers Settings")]
        public SolidColorBrush Color3
        {
            get
            {
                return (SolidColorBrush)GetValue(Color3Property);
            }

            set
            {
                SetValue(Color3Property, value);
            }
        }

        private static void OnColor3PropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            Pivot obj = source as Pivot;
            obj.OnColor3Changed((SolidColorBrush)e.NewValue);
        }

        private void OnColor3Changed(SolidColorBrush value)
        {
            Host.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
        }
        #endregion
        /// <summary>
        /// The color argument goes to the base series, but a stored default-settings entry
        /// overrides it, along with the width, Color2 and Color3.
        /// </summary>
        public Pivot(ChartPanel host, SolidColorBrush color) : base(host, color)
        {
            InitLineTypes(new[] { SeriesLineType.Pivot });

            var settings = DefaultSettings.Instance.IndicatorsDefaultSettings
                .FirstOrDefault(c => c.Type == IndicatorTypeExtensions.ToIndicatorType(this));
            if (settings != null)
            {
                BaseLineWidth = settings.BaseLineWidth;
                Color = settings.Color;
                Color2 = settings.Color2;
                Color3 = settings.Color3;
            }
        }

        /// <summary>
        /// Walks the bars once, tracking the running high and low of the current session. A session
        /// closes when the calendar date changes, except that Saturday bars are folded into the
        /// open session. The last session never produces an entry, because no later day closes it.
        /// </summary>
        public override void Update(bool isHistoricalUpdate = true)
        {
            values.Clear();
            var osd = ItemsSource;
            if(osd == null || osd.Count == 0)
            {
                return;
            }

            // Starting from bar 0 sends the first iteration into the else branch, since that bar's
            // date equals current.
            var current = osd[0].Date;
            var high = osd[0].High;
            var low = osd[0].Low;
            for (int i = 0; i < osd.Count; i++)
            {
                if (osd[i].Date.Date != current.Date && osd[i].Date.DayOfWeek != DayOfWeek.Saturday)
                {
                    // Uses the session's high and low plus the close of the bar just before the
                    // new day. For example, high 110, low 100 and close 105 give pivot 105, r1
                    // 110, r2 100, r3 115 and s3 95.
                    var pivotPoint = (high + low + osd[i - 1].Close) / 3;
                    var r1 = 2 * pivotPoint - low;
                    var r2 = 2 * pivotPoint - high;
                    var r3 = pivotPoint + (r1 - r2);
                    var s3 = pivotPoint - (r1 - r2);
                    // Slot order is pivot, r1, r3, r2, s3; DrawBase hands slots 1 to 4 on in that
                    // order as r1, r2, s1 and s2.
                    IndicatorSeries.AddValue(osd[i].Date, pivotPoint, values);
                    var count = values.Count - 1;
                    values[count].Values.Add(r1);
                    values[count].Values.Add(r3);
                    values[count].Values.Add(r2);
                    values[count].Values.Add(s3);
                    // The new day's first bar seeds the next session's range.
                    low = osd[i].Low;
                    high = osd[i].High;
                    current = osd[i].Date;
                }
                else
                {
                    if (low > osd[i].Low)
                    {
                        low = osd[i].Low;
                    }
                    if (high < osd[i].High)
                    {
                        high = osd[i].High;
                    }
                }
            }

            base.Update();
        }

        /// <summary>
        /// Releases resources first. At Daily or longer intervals, nothing is painted and the
        /// series is deselected.
        /// </summary>
        public override void Draw(Graphics g, UpdateReason reason)
        {
            this.ReleaseResources();
            if (((ComplexChartPanel)Host).CurrentInterval >= Markers.Base.Interval.Daily)
            {
                IsSelected = false;
                return;
            }

            this.DrawBase((i, pp_start, b, t, pp_end, r1_start, r1_end, r2_start, r2_end, s1_start, s1_end, s2_start, s2_end) =>
            {
                // Pen width follows selection: SelectionPen's width while the series is selected,
                // otherwise the default pen's.
                var levelPen = new System.Drawing.Pen(Color2.Color.ToDrawingColor(), IsSelected ? SelectionPen.Width : defaultPen.Width);
                //Draw r1 and r2
                g.DrawLine(levelPen, r1_start, r1_end);
                DrawString((float)values[i].Values[1].Value, r1_start, g, levelPen);

                g.DrawLine(levelPen, r2_start, r2_end);
                DrawString((float)values[i].Values[2].Value, r2_start, g, levelPen);

                //Draw s1 and s2
                levelPen = new System.Drawing.Pen(Color3.Color.ToDrawingColor(), IsSelected ? SelectionPen.Width : defaultPen.Width);

                g.DrawLine(levelPen, s1_start, s1_end);
                DrawString((float)values[i].Values[3].Value, s1_start, g, levelPen);

                g.DrawLine(levelPen, s2_start, s2_end);
                DrawString((float)values[i].Values[4].Value, s2_start, g, levelPen);

                //Draw Main ones last to make them look cleaner
                levelPen = new System.Drawing.Pen(Pen.Brush, IsSelected ? SelectionPen.Width : defaultPen.Width);

                //Draw draw point line
                g.DrawLine(levelPen, b, t);

                g.DrawLine(levelPen, pp_start, pp_end);
                DrawString((float)values[i].Values[0].Value, pp_start, g, levelPen);
            });
        }

        /// <summary>
        /// Traces the same segments with HitTestPen, but only while IsHitTested is set.
        /// </summary>
        public override void DrawHitTest(Graphics g)
        {
            if (((ComplexChartPanel)Host).CurrentInterval >= Markers.Base.Interval.Daily)
            {
                return;
            }

            this.DrawBase((i, pp_start, b, t, pp_end, r1_start, r1_end, r2_start, r2_end, s1_start, s1_end, s2_start, s2_end) =>
            {
                if (IsHitTested)
                {
                    g.DrawLine(HitTestPen, pp_start, pp_end);
                    g.DrawLine(HitTestPen, r1_start, r1_end);
                    g.DrawLine(HitTestPen, r2_start, r2_end);
                    g.DrawLine(HitTestPen, s1_start, s1_end);
                    g.DrawLine(HitTestPen, s2_start, s2_end);
                    g.DrawLine(HitTestPen, b, t);
                }
            });
        }

        /// <summary>
        /// Adds the same segments to AreaPath when it exists, so the area matches the painted
        /// lines.
        /// </summary>
        protected override void AddDrawElement()
        {
            if (((ComplexChartPanel)Host).CurrentInterval >= Markers.Base.Interval.Daily)
            {
                return;
            }

            if (AreaPath != null)
            {
                this.DrawBase((i, pp_start, b, t, pp_end, r1_start, r1_end, r2_start, r2_end, s1_start, s1_end, s2_start, s2_end) =>
                {
                    this.AreaPath.AddLine(pp_start, pp_end);
                    this.AreaPath.AddLine(r1_start, r1_end);
                    this.AreaPath.AddLine(r2_start, r2_end);
                    this.AreaPath.AddLine(s1_start, s1_end);
                    this.AreaPath.AddLine(s2_start, s2_end);
                    this.AreaPath.AddLine(b, t);
                });
            }
        }

        /// <summary>
        /// Formats the value with the secondary axis's currency-aware pricing format. Places the
        /// text so its bottom edge sits at p, just above the start of the line.
        /// </summary>
        private void DrawString(float value, PointF p, Graphics g, System.Drawing.Pen pen)
        {
            bool bTickerIsCurrency = Host.SecondaryAxis.GetIsTickerCurrency();
            string str = value.PricingFormat(bTickerIsCurrency);

            Font drawFont = new Font("Verdana", 11, GraphicsUnit.Pixel);
            SizeF strSize = g.MeasureString(str, drawFont);
            float height = strSize.Height;

            PointF strPoint = new PointF(p.X, p.Y - height);
            g.DrawString(str, drawFont, pen.Brush, strPoint);
        }

        /// <summary>
        /// Calls action once for each stored entry dated after the viewport start. It passes the
        /// entry index and the screen points: pivot start, the bottom and top of the vertical
        /// marker at that X, pivot end, then the start and end of slots 1 to 4. Nothing happens
        /// without a main axis or a viewport start date.
        /// </summary>
        private void DrawBase(Action<int, PointF, PointF, PointF, PointF, PointF, PointF, PointF, PointF, PointF, PointF, PointF, PointF> action)
        {
            MainAxis mainAxis = Host.MainAxis;

            if (mainAxis == null || values == null)
            {
                return;
            }

            DateTime from;
            if ((Host.MainAxis.GetViewportStartDate().HasValue))
            {
                from = mainAxis.GetViewportStartDate().Value;
            }
            else
            {
                return;
            }

            for (int i = 0; i < values.Count; i++)
            {
                if (from < values[i].DateTime)
                {
                    PointF pp_start = Host.GetScreenPoint(values[i].DateTime, (float)values[i].Values[0]);
                    PointF b = new PointF(pp_start.X, Host.PlotRect.Bottom);
                    PointF t = new PointF(pp_start.X, Host.PlotRect.Top);
                    // Each level is a flat segment at its own price from this entry's date to the
                    // next entry's date; the last entry's segments extend to the right edge of the
                    // plot.
                    PointF pp_end = i != values.Count - 1 ? Host.GetScreenPoint(values[i+1].DateTime, (float)values[i].Values[0]) : new PointF(Host.PlotRect.Right, pp_start.Y);

                    PointF r1_start = Host.GetScreenPoint(values[i].DateTime, (float)values[i].Values[1]);
                    PointF r1_end = i != values.Count - 1 ? Host.GetScreenPoint(values[i + 1].DateTime, (float)values[i].Values[1]) : new PointF(Host.PlotRect.Right, r1_start.Y);

                    PointF r2_start = Host.GetScreenPoint(values[i].DateTime, (float)values[i].Values[2]);
                    PointF r2_end = i != values.Count - 1 ? Host.GetScreenPoint(values[i + 1].DateTime, (float)values[i].Values[2]) : new PointF(Host.PlotRect.Right, r2_start.Y);

                    PointF s1_start = Host.GetScreenPoint(values[i].DateTime, (float)values[i].Values[3]);
                    PointF s1_end = i != values.Count - 1 ? Host.GetScreenPoint(values[i + 1].DateTime, (float)values[i].Values[3]) : new PointF(Host.PlotRect.Right, s1_start.Y);

                    PointF s2_start = Host.GetScreenPoint(values[i].DateTime, (float)values[i].Values[4]);
                    PointF s2_end = i != values.Count - 1 ? Host.GetScreenPoint(values[i + 1].DateTime, (float)values[i].Values[4]) : new PointF(Host.PlotRect.Right, s2_start.Y);

                    action(i, pp_start, b, t, pp_end, r1_start, r1_end, r2_start, r2_end, s1_start, s1_end, s2_start, s2_end);
                }
            }
        }

        protected override void InitLegend()
        {
        }

        internal override void UpdateLegend(int valueX)
        {
        }

        /// <summary>
        /// Uses the plain Name for both the full and short badge names, since this series has no
        /// periods to show.
        /// </summary>
        protected override void UpdateBadgeInfoItem()
        {
            BadgeName = Name;
            BadgeInfoValues = GetBadgeInfoValues();
            ShortBadgeName = Name;
        }
    }
}
