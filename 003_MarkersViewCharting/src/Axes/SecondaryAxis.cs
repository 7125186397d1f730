/*
 * Vertical value axis drawn as a 55-pixel strip to the right of the host panel's plot rectangle.
 * It keeps a value viewport between ViewportMin and ViewportMax. PrepareForDrawing fits that
 * viewport to the series extremes or to fixed indicator ranges, then UpdateTicks turns it into
 * gridline and minor-tick screen positions that Draw renders. plotArea is set only in Draw, and
 * UpdateTicks and ConvertToScreen read it, so ticks use the strip from the most recent Draw.
 * Dragging on the strip stretches the viewport and turns auto-focus off. Logarithmic mapping
 * applies only when the host is a ComplexChartPanel and IsLogarithmEnabled is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Markers.Base;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Indicators;
using Markers.View.Charting.Panels;

namespace Markers.View.Charting.Axes
{
    public class SecondaryAxis : ChartElement, IAxis
    {
        #region Members
        private System.Drawing.Font labelFont;
        protected RectangleF plotArea;

        public float ViewportMin { get; protected set; }

        public float ViewportMax { get; protected set; }

        public float ViewportSize
        {
            get { return ViewportMax - ViewportMin; }
        }


        /// <summary>
        /// On a panel whose first element is Volume, a shift that would push ViewportMin below zero
        /// is ignored, but the panel is still redrawn.
        /// </summary>
        public void MoveViewport(float difference)
        {
            if (!(Host.ChartElements[0] is Volume) ||
                !(ViewportMin + difference < 0))
            {
                ViewportMin += difference;
                ViewportMax += difference;
            }

            Host.DrawAll(UpdateReason.PlotAreaInvalidated);
        }

        public void ResizeViewport(float min, float max)
        {
            ViewportMax = max;
            ViewportMin = min;

            Host.DrawAll(UpdateReason.PlotAreaInvalidated);
        }

        public bool IsSourceInvalidated { get; internal set; }
        
        /// <summary>
        /// Widens the viewport by d at the top and, usually, by d at the bottom; a negative d
        /// narrows it. Volume panels keep their minimum. In log mode the minimum stays put when
        /// lowering it would reach zero or below. No redraw happens here; callers such as
        /// OnMouseMove trigger it.
        /// </summary>
        public void ResizeViewport(float d)
        {
            ViewportMax += d;
            if (!(Host.ChartElements[0] is Volume))
            {
                if (!(Host is ComplexChartPanel) || !IsLogarithmEnabled || !(ViewportMin - d <= 0))
                {
                    ViewportMin -= d;
                }
            }
        }
        
        
        public IEnumerable<GridLine> GridlinePositions
        {
            get { return gridlinePositions; }
        }

        [Category("Markers Settings")]
        public bool IsAutoFocusEnabled
        {
            get { return (bool) GetValue(IsAutoFocusEnabledProperty); }
            set { SetValue(IsAutoFocusEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsAutoFocusEnabledProperty =
            DependencyProperty.Register("IsAutoFocusEnabled", typeof (bool),
                                        typeof (SecondaryAxis), new UIPropertyMetadata(true, OnIsAutoFocusEnabledPropertyChanged));

        private static void OnIsAutoFocusEnabledPropertyChanged(DependencyObject source,
                                                                DependencyPropertyChangedEventArgs e)
        {
            // Redraws only when auto-focus is switched on; switching it off, as a mouse drag does,
            // leaves the current viewport in place.
            if (e.NewValue != null && (bool) e.NewValue)
                (source as SecondaryAxis).Host.DrawAll(UpdateReason.ViewportItemsChanged);
        }

        [Category("Markers Settings")]
        public bool IsLogarithmEnabled
        {
            get { return (bool)GetValue(IsLogarithmEnabledProperty); }
            set { SetValue(IsLogarithmEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsLogarithmEnabledProperty =
            DependencyProperty.Register("IsLogarithmEnabled", typeof(bool),
                                        typeof(SecondaryAxis), new UIPropertyMetadata(true, OnIsLogarithmEnabledPropertyChanged));

        private static void OnIsLogarithmEnabledPropertyChanged(DependencyObject source,
                                                                DependencyPropertyChangedEventArgs e)
        {
            (source as SecondaryAxis).Host.DrawAll(UpdateReason.ViewportItemsChanged);
        }

        public bool IsResizing { get; protected set; }

        internal bool IsFrozen { get; set; }

        /// <summary>
        /// GridLine entries carry the screen y and the absolute axis value that DrawTicks prints;
        /// tickPositions hold only the points for unlabelled minor ticks.
        /// </summary>
        protected List<GridLine> gridlinePositions = new List<GridLine>();             // координаты засечек у горизонтальных линий сетки
        protected List<PointF> tickPositions = new List<PointF>();                   // координаты засечек горизонтальных линий на оси Y
        
        #endregion

        public SecondaryAxis(ChartPanel host) : base(host)
        {
            ViewportMin = 0;
            ViewportMax = 0;
            IsAutoFocusEnabled = true;
            IsSourceInvalidated = true;
            // The registered default is true, so this change fires
            // OnIsLogarithmEnabledPropertyChanged and its Host.DrawAll while the constructor is
            // still running.
            IsLogarithmEnabled = false;
            Cursor = Cursors.SizeNS;

            labelFont = SetFonts();
        }

        /// <summary>
        /// Reads Host.ChartElements[0], so the host must have at least one element. RSI, Stochastic
        /// and ADX panels get fixed ranges, and other panels are fitted to the data only while
        /// IsSourceInvalidated is true. Otherwise the method returns before UpdateTicks, keeping
        /// the previous ticks.
        /// </summary>
        internal void PrepareForDrawing()
        {
            var e = Host.ChartElements[0];
            if (IsAutoFocusEnabled &&
                !(e is RSI) && !(e is Stochastic) && !(e is ADX))
            {
                if (IsSourceInvalidated == false)
                    return;

                var ptExtremum = Host.GetMinMaxSeriesValues();

                // The padding is 5% of the value span on each side. With a minimum of 100 and a
                // maximum of 200 it is 5, giving a viewport of 95..205.
                var topBottomOffset = Math.Abs((ptExtremum.Y - ptExtremum.X) * 0.05f);
                var topBottomLogOffset = Math.Abs(Math.Log10(ptExtremum.Y) - Math.Log10(ptExtremum.X)) * 0.05;

                if (e is Volume)
                {
                    ViewportMin = 0;
                }
                else if (Host is ComplexChartPanel && IsLogarithmEnabled)
                {
                    // In log mode the padding is 5% of the span in decades. For 10..1000 that is
                    // 0.1 decade, giving about 7.94 at the bottom and about 1258.9 at the top.
                    var logViewportMin = Math.Pow(10, Math.Log10(ptExtremum.X) - topBottomLogOffset);
                    ViewportMin = (float) logViewportMin;
                }
                else
                {
                    ViewportMin = ptExtremum.X - topBottomOffset;
                }

                if (Host is ComplexChartPanel && IsLogarithmEnabled)
                {
                    var logViewportMax = Math.Pow(10, Math.Log10(ptExtremum.Y) + topBottomLogOffset);
                    ViewportMax = (float) logViewportMax;
                }
                else
                {
                    ViewportMax = ptExtremum.Y + topBottomOffset;
                }
            }
            else if (IsAutoFocusEnabled && e is RSI)
            {
                ViewportMin = -5;
                ViewportMax = 105;
            }
            else if (IsAutoFocusEnabled && e is Stochastic)
            {
                ViewportMin = -5;
                ViewportMax = 105;
            }
            else if (IsAutoFocusEnabled && e is ADX)
            {
                ViewportMin = -5;
                ViewportMax = 65;
            }

            // Logarithmic mapping cannot take a non-positive minimum, so it is raised to 1.
            if (Host is ComplexChartPanel && IsLogarithmEnabled)
            {
                if (ViewportMin <= 0)
                {
                    ViewportMin = 1;
                }
            }

            UpdateTicks();
        }

        /// <summary>
        /// Rebuilds the gridline and tick lists from the viewport and plotArea. An empty plotArea
        /// or an empty viewport makes c zero, NaN or infinite, and the lists stay empty.
        /// </summary>
        protected void UpdateTicks()
        {
            gridlinePositions.Clear();
            tickPositions.Clear();

            // c is pixels per value unit. The two loops double or halve it until it falls between
            // a fifteenth and a tenth of the host height. It is then clamped to at least 20 pixels
            // and at most half the strip height.
            double c = plotArea.Height/ViewportSize;
            if (c <= 0 || double.IsNaN(c) || double.IsInfinity(c)) return;
            var screenMin = Host.ActualHeight/15;
            var screenMax = Host.ActualHeight/10;
            for (; c < screenMin; c *= 2)
            {
            }
            for (; c > screenMax; c /= 2)
            {
            }
            if (c < 20) c = 20;
            if (c > plotArea.Height/2.0f) c = plotArea.Height/2.0f;
            // num1 is the number of major intervals that fit, and num3 is the value each one
            // spans.
            var num1 = (int) (plotArea.Height/c);
            if (num1 == 0)
                num1 = 1;
            var num3 = (decimal) (ViewportSize/num1);
            int num4 = 0;
            float step;
            if (num3 == decimal.One)
            {
                num4 = 1;
            }
            // Steps above 1 are rounded up on their leading digit with GetFirst and keep their
            // digit count: 347.2 gives leading 3, which becomes 5, so the step is 500.
            if (num3 > decimal.One)
            {
                var num5 = (int) num3;
                var str = num5.ToString();
                num4 = Convert.ToInt32(str[0].ToString());
                num4 = GetFirst(num4);
                var s = num4.ToString();
                for (var index = 1; index < str.Length; ++index)
                    s += "0";
                step = float.Parse(s);
            }
            else
            {
                // Fractions scan the digits after the decimal separator for the first non-zero
                // one: 0.037 gives 3 at the second place, so the step is 5 / 100 = 0.05. An
                // interval of exactly 1 also lands here, with no digits to scan, and gives a step
                // of 2.
                float num5 = 1;
                var str = num3.ToString();
                for (var index = 2; index < str.Length; ++index)
                {
                    num5 *= 10f;
                    if (str[index].ToString() != "0")
                    {
                        num4 = Convert.ToInt32(str[index].ToString());
                        break;
                    }
                }
                num4 = GetFirst(num4);
                step = num4/num5;
            }
            // Offsets are measured from ViewportMin. num6 is the offset of the step multiple
            // nearest ViewportMin, and num7 is the minor spacing of a tenth of a step. The loop
            // steps back by num7 until the offset falls below one minor step, so minor ticks begin
            // near the bottom of the viewport.
            var num14 = (int) Math.Round(ViewportMin/step)*step - ViewportMin;
            var num6 = num14;
            var num7 = step/10f;
            for (; num14 >= num7; num14 -= num7)
            {
            }
            SetFonts(false);
            var num8 = -1;
            // num8 stays -1 until the offset reaches num6 and then counts minor steps, so every
            // tenth one is a labelled gridline. With ViewportMin 95 and step 50: num6 = 5, marks
            // run from 95 as ticks, and 100 and 150 become gridlines.
            for (; num14 + ViewportMin <= ViewportMax; num14 += num7)
            {
                if (num14 >= num6)
                    ++num8;
                var y = ConvertToScreen((float) num14);
                var pointF = new PointF(plotArea.Left, y);
                // In log mode, when LogarithmMax has more than two digits beyond LogarithmMin, the
                // first two minor steps after the aligned gridline also become gridlines.
                if (num8%10 == 0 || (Host is ComplexChartPanel && IsLogarithmEnabled && (num8 == 1 || num8 == 2) && LogarithmMax.ToString().Length > LogarithmMin.ToString().Length + 2))
                {
                    var value = (float) (num14 + ViewportMin);
                    gridlinePositions.Add(new GridLine(y, false, value));
                }
                else
                    tickPositions.Add(pointF);
            }
        }

        #region drawing
        public override void Draw(Graphics g, UpdateReason reason)
        {
            base.Draw(g, reason);

            // The strip starts one pixel right of the plot rectangle and spans its full height.
            // The background and border are drawn even when there is no charting source.
            var leftBorderPosition = Host.PlotRect.Width + 1;
            const int axisWidth = 55;
            plotArea = new RectangleF(leftBorderPosition, 0, axisWidth, Host.PlotRect.Height);

            
            Brush fillBrush = new SolidBrush(Host.bgColor);
            g.FillRectangle(fillBrush, plotArea);
            g.DrawLine(Pen, new PointF(leftBorderPosition, plotArea.Top), new PointF(leftBorderPosition, plotArea.Bottom));

            if (!Host.HasChartingSource) return;

            DrawTicks(g);

            DrawLastPriceRect(g);
            
            // The host's upper layer is drawn only for pointer types from VLine upward, and only
            // on panels that are not following another in their group.
            if (Host.MainAxis.CurrentPointerType < PointerType.VLine ||
                Host.StatusInGroup == ChartPanel.HierarchyStatus.Follow)
                return;

            Host.DrawUpperLayer();

        }

        protected override bool PointInObject(PointF pointF)
        {
            return plotArea.Contains(pointF);
        }

        protected override void AddDrawElement()
        {
        }





        /// <summary>
        /// Host.PointerPosition.Y is treated as an axis value. It is formatted as a price and
        /// converted back to screen y to centre a yellow box on the pointer.
        /// </summary>
        public void DrawInfoRect(Graphics g)
        {
            float y = Host.PointerPosition.Y;
            if (Single.IsNaN(y)) return;
            var details = GetIsTickerCurrency();
            string yNum = NumberExtensions.PricingFormat(y, details);
            SizeF numSize = g.MeasureString(yNum, labelFont);
            float y_num = ConvertToScreen(y - ViewportMin) - numSize.Height / 2.0f;
            
            RectangleF drawRect = new RectangleF(plotArea.Left, y_num, numSize.Width + 4, numSize.Height + 4);
           
            g.FillRectangle(Brushes.Yellow, drawRect);
            g.DrawRectangle(Pen, drawRect.Left, drawRect.Top, drawRect.Width, drawRect.Height);

            g.DrawString(yNum, labelFont, Pen.Brush, drawRect.Left + 2, drawRect.Top + 2);
        }

        /// <summary>
        /// True only for a ComplexChartPanel whose active ticker is a currency; PricingFormat
        /// receives this flag to choose its number format.
        /// </summary>
        internal bool GetIsTickerCurrency()
        {
            bool details = false;
            if (Host is ComplexChartPanel)
            {
                ComplexChartPanel chart = Host as ComplexChartPanel;
                if (chart.ActiveTicker != null && chart.ActiveTicker.Type == InstrumentType.Currency)
                {
                    details = true;
                }
            }
            return details;
        }

        private void DrawLastPriceRect(Graphics g)
        {
            if (Host is ComplexChartPanel)
            {
                if (((ComplexChartPanel)Host).LastPriceLevel.IsVisible)
                {
                    float last = ((ComplexChartPanel)Host).LastPriceLevel.Value;

                    if (Single.IsNaN(last)) return;

                    var details = GetIsTickerCurrency();
                    string lastPrice = NumberExtensions.PricingFormat(last, details);

                    SizeF numSize = g.MeasureString(lastPrice, labelFont);
                    float lastPosition = ConvertToScreen(last - ViewportMin) - numSize.Height / 2f;

                    // Skips drawing when the position cannot be computed, for example when log
                    // conversion yields NaN or infinity.
                    if (Single.IsNaN(lastPosition) || Single.IsInfinity(lastPosition)) return;

                    RectangleF drawRect = new RectangleF(plotArea.Left, lastPosition, numSize.Width + 4, numSize.Height + 4);

                    g.FillRectangle(Brushes.White, drawRect);

                    Pen lastPricePen = new Pen(new SolidBrush(((ComplexChartPanel)Host).LastPriceLevel.Color), 1F);
                    
                    g.DrawRectangle(lastPricePen, drawRect.Left, drawRect.Top, drawRect.Width, drawRect.Height);
                    g.DrawString(lastPrice, labelFont, lastPricePen.Brush, drawRect.Left + 2, drawRect.Top + 2);
                }
            }
        }


        #endregion

        #region Dynamic_Fonts

        /// <summary>
        /// At design time no application resources are available, so Verdana at 11 or 10 pixels is
        /// used. At run time both resources must exist, because the double and string casts cannot
        /// take a missing entry.
        /// </summary>
        private System.Drawing.Font SetFonts(bool isLarger = true)
        {
            double size;
            string fontStyle;

            if (DesignerProperties.GetIsInDesignMode((DependencyObject)this))
            {
                fontStyle = "Verdana";
                size = (isLarger) ? 11 : 10; 
            }
            else
            {
                 size = (double)Application.Current.TryFindResource(
                    (isLarger)
                        ? Markers.View.Charting.Resources.UILabelFormats.AxesInfoFontSize
                        : Markers.View.Charting.Resources.UILabelFormats.LabelFontSize);

                 fontStyle = (string)Application.Current.TryFindResource(
                    Markers.View.Charting.Resources.UILabelFormats.FontFamily);
            }
            return new System.Drawing.Font(fontStyle, (float)size,
                System.Drawing.GraphicsUnit.Pixel);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Minor ticks are 3 pixels long and gridline ticks 6. Labels sit 8 pixels right of the
        /// strip edge and 6 pixels above the gridline.
        /// </summary>
        private void DrawTicks(Graphics g)
        {
           
          
            // tick marks drawing
            foreach (PointF p in tickPositions)
            {
                PointF p2 = new PointF(plotArea.Left + 3, p.Y);
                g.DrawLine(Pen, p, p2);
            }


            Font font = SetFonts(false);  

            // draw gridlines and their values
            foreach (GridLine gridline in gridlinePositions)
            {
                float yValue = gridline.YValue;
                float yScreen = gridline.Position;
                var details = GetIsTickerCurrency();
                string yNum = NumberExtensions.PricingFormat(yValue, details);
                g.DrawString(yNum, font, Pen.Brush, plotArea.Left + 8, yScreen-6);

                PointF P1 = new PointF(plotArea.Left, gridline.Position);
                PointF P2 = new PointF(plotArea.Left + 6, gridline.Position);
                g.DrawLine(Pen, P1, P2);
            }
        }




        #endregion

        #region mouseevents

        /// <summary>
        /// Rounds a leading digit up to the next of 2, 5 or 10, so 1 becomes 2, 2 to 4 become 5,
        /// and 5 to 9 become 10; values below 1 come back unchanged.
        /// </summary>
        private static int GetFirst(int first)
        {
            if (first == 1)
                first = 2;
            else if (first > 1 && first < 5)
                first = 5;
            else if (first >= 5)
                first = 10;
            return first;
        }

        private bool Residual(double num1, double num2)
        {
            double num = num1 * 1000.0 / (num2 * 1000.0);
            double num4 = Math.Abs(num - ((int)num));
            return num4 < 0.000001 || Math.Abs((double)(num4 - 1.0)) < 0.000001;
        }

        private PointF startPoint;
        /// <summary>
        /// Both drag points are converted to values and their difference widens or narrows the
        /// viewport. The change is applied only while the new span stays above 0.0002 or dy is
        /// positive, so the viewport cannot collapse. startPoint then moves to the current point,
        /// so each move applies only the change since the last event.
        /// </summary>
        public override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && !IsFrozen)
            {
                
                PointF p = new PointF
                    (
                        (float)e.GetPositionScaleTransform(Host, Host.ScaleTransform).X,
                        (float)e.GetPositionScaleTransform(Host, Host.ScaleTransform).Y
                    );

                
                float startY = ConvertToValue(this.startPoint.Y);
                float endY = ConvertToValue(p.Y);

                float dy = startY - endY;

                if (this.ViewportMax + dy - (this.ViewportMin - dy) > 0.0002 || dy > 0)
                {
                    IsAutoFocusEnabled = false;
                    ResizeViewport(dy);
                }


                Host.DrawAll(UpdateReason.PlotAreaInvalidated);

                this.startPoint.X = p.X;
                this.startPoint.Y = p.Y;
            }
        }

        /// <summary>
        /// Frozen axes record no start point, so a later drag uses whatever startPoint was stored
        /// before.
        /// </summary>
        public override void OnMouseDown(System.Windows.Input.MouseEventArgs e)
        {
            if (!IsFrozen)
            {
                IsResizing = true;
                startPoint = new PointF
                    (
                        (float)e.GetPositionScaleTransform(Host, Host.ScaleTransform).X,
                        (float)e.GetPositionScaleTransform(Host, Host.ScaleTransform).Y
                    );
            }
            
        }

        public override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            IsResizing = false;
        }

        public override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            Host.UpdateCursor(null);
        }
        public override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            Host.UpdateCursor(Cursor);
        }

        #endregion

        #region translations
        /// <summary>
        /// Ten to the number of digits in the integer part of ViewportMax: 1258.9 gives 10000.
        /// </summary>
        private int LogarithmMax
        {
            get
            {
                return (int) Math.Pow(10, ((int)ViewportMax).ToString().Length);
            }
        }

        /// <summary>
        /// Ten to one less than the digit count of the integer part of ViewportMin: 7.94 gives 1.
        /// </summary>
        private int LogarithmMin
        {
            get
            {
                return (int)Math.Pow(10, ((int)ViewportMin).ToString().Length - 1);
            }
        }

        /// <summary>
        /// Strip height divided by the number of decades those digit counts span: 4 - 0 gives a
        /// quarter of the height per decade for 7.94..1258.9.
        /// </summary>
        private float LogarithmUnitHeight
        {
            get
            {
                return plotArea.Height /
                       ((((int) ViewportMax).ToString().Length) -
                        ((((int) ViewportMin).ToString().Length - 1)));
            }
        }

        private float LogarithmViewPortMaxY 
        {
            get
            {
                return LogarithmUnitHeight * 
                    ( 1 - (float)(Math.Log10((double)ViewportMax) - ((int)ViewportMax).ToString().Length - 1));
            }
        }

        /// <summary>
        /// Takes a value relative to ViewportMin, which is why callers pass value - ViewportMin or
        /// use Adjust. In log mode ViewportMin is added back before Log10, and a zero sum maps to
        /// log 0.
        /// </summary>
        public float ConvertToScreen(float value)
        {
            if (Host is ComplexChartPanel && IsLogarithmEnabled)
            {
                double logY = ((value + ViewportMin) == 0) ? 0 : Math.Log10(value + ViewportMin);

                return (LogarithmUnitHeight * (LogarithmMax.ToString().Length + (1 - (float) logY)) - LogarithmViewPortMaxY) * 
                       (float)((Math.Log10(LogarithmMax) - Math.Log10(LogarithmMin)) / (Math.Log10(ViewportMax) - Math.Log10(ViewportMin)));
            }
            else
            {
                return value.ConvertToScreenY(ViewportSize, plotArea.Height);
            }
        }

        /// <summary>
        /// Returns a value relative to ViewportMin, matching the input ConvertToScreen expects. The
        /// log branch undoes the same scale factor and LogarithmViewPortMaxY shift before taking
        /// the power of ten.
        /// </summary>
        public float ConvertToValue(float y)
        {
            float result = y.ConvertToValueY(ViewportSize, plotArea.Height);
            if (Host is ComplexChartPanel && IsLogarithmEnabled)
            {
                var initialY = y/(float) ((Math.Log10(LogarithmMax) - Math.Log10(LogarithmMin))/(Math.Log10(ViewportMax) - Math.Log10(ViewportMin))) + LogarithmViewPortMaxY;
                var logY = -1 * ((initialY / LogarithmUnitHeight) - (LogarithmMax.ToString().Length - 1f));
                return (float) Math.Pow(10, logY + 2) - ViewportMin;
            }
            else
            {
                return result;
            }
        }


        /// <summary>
        /// Converts an absolute axis value to screen y by first making it relative to ViewportMin.
        /// </summary>
        internal float Adjust(float value)
        {
            return ConvertToScreen(value - ViewportMin);
        }
        #endregion

        /// <summary>
        /// Both ends are inclusive.
        /// </summary>
        public bool IsInViewport(float idx)
        {
            return (ViewportMin <= idx && ViewportMax >= idx);
        }
    }
}
