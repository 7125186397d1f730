/*
 * Paints a hue-by-shade field and turns pointer positions back into colours with the same HSV
 * mapping used to paint it. OnRender lays a horizontal hue gradient and covers it with a vertical
 * overlay that runs from white through transparent to black. The mouse handlers pass the pointer
 * to Pick. Pick clamps the point into the control, maps x to hue and y to saturation and value,
 * and raises SelectedColorChanged with a frozen brush.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Markers.View.Charting
{
    /// <summary>
    /// A colour field: hue runs from left to right, the upper half fades from white to the full
    /// colour and the lower half from the full colour to black. Pressing or dragging on it picks the
    /// colour under the pointer and raises SelectedColorChanged.
    /// </summary>
    public class ColorPicker : FrameworkElement
    {
        /// <summary>
        /// Carries the picked colour.
        /// </summary>
        public class CurrentColorChangeEventArgs : EventArgs
        {
            public CurrentColorChangeEventArgs(SolidColorBrush newColor)
            {
                NewColor = newColor;
            }

            public SolidColorBrush NewColor { get; private set; }
        }

        public delegate void SelectedColorChangedEventHandler(CurrentColorChangeEventArgs e);

        public event SelectedColorChangedEventHandler SelectedColorChanged;

        public ColorPicker()
        {
            Width = 120;
            Height = 60;
            Cursor = Cursors.Cross;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var area = new Rect(0, 0, ActualWidth, ActualHeight);

            var hues = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
            // Seven stops at 0, 60, … 360 degrees. FromHsv wraps 360 back to red, so both edges
            // are red.
            for (int i = 0; i <= 6; i++)
            {
                hues.GradientStops.Add(new GradientStop(FromHsv(i * 60.0, 1, 1), i / 6.0));
            }
            drawingContext.DrawRectangle(hues, null, area);

            var shades = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(0, 1) };
            shades.GradientStops.Add(new GradientStop(Colors.White, 0));
            // Both stops at 0.5 are fully transparent, so the middle row shows the pure hues. The
            // colour switches there from a white tint to a black shade.
            shades.GradientStops.Add(new GradientStop(Color.FromArgb(0, 255, 255, 255), 0.5));
            shades.GradientStops.Add(new GradientStop(Color.FromArgb(0, 0, 0, 0), 0.5));
            shades.GradientStops.Add(new GradientStop(Colors.Black, 1));
            drawingContext.DrawRectangle(shades, new Pen(Brushes.Gray, 1), area);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Pick(e.GetPosition(this));
            // Marking the press handled stops it from bubbling on to handlers of the ancestors.
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Only a move with the left button held picks a colour; plain hovering does nothing
            // here.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Pick(e.GetPosition(this));
            }
        }

        /// <summary>
        /// The colour drawn at the point, by the same rule as OnRender.
        /// </summary>
        private void Pick(Point p)
        {
            if (ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }
            // Points past the edges clamp to 0..1, so they give the edge colour.
            double x = Math.Max(0, Math.Min(1, p.X / ActualWidth));
            double y = Math.Max(0, Math.Min(1, p.Y / ActualHeight));
            // In the upper half saturation rises from 0 to 1 at value 1, and in the lower half
            // value falls from 1 to 0 at saturation 1. For example, y = 0.25 gives saturation 0.5
            // and value 1, and y = 0.75 gives saturation 1 and value 0.5.
            double saturation = y < 0.5 ? y * 2 : 1;
            double value = y < 0.5 ? 1 : 1 - (y - 0.5) * 2;

            var brush = new SolidColorBrush(FromHsv(x * 360.0, saturation, value));
            // Freezing makes the brush read-only and usable from any thread by the receivers.
            brush.Freeze();

            // A local copy makes the null check and the call use the same delegate.
            var handler = SelectedColorChanged;
            if (handler != null)
            {
                handler(new CurrentColorChangeEventArgs(brush));
            }
        }

        private static Color FromHsv(double hue, double saturation, double value)
        {
            // x = 1 yields hue 360, which wraps to 0, matching the red right edge drawn by
            // OnRender.
            hue = hue % 360;
            double c = value * saturation;
            // c is the chroma, x the middle channel rising or falling within each 60-degree
            // sector, and m the offset added to every channel. For example, hue 90 with s = v = 1
            // gives c = 1 and x = 1 − |1.5 − 1| = 0.5. That is (0.5, 1, 0), or RGB (128, 255, 0).
            double x = c * (1 - Math.Abs(hue / 60 % 2 - 1));
            double m = value - c;
            double r, g, b;
            if (hue < 60) { r = c; g = x; b = 0; }
            else if (hue < 120) { r = x; g = c; b = 0; }
            else if (hue < 180) { r = 0; g = c; b = x; }
            else if (hue < 240) { r = 0; g = x; b = c; }
            else if (hue < 300) { r = x; g = 0; b = c; }
            else { r = c; g = 0; b = x; }
            return Color.FromRgb((byte)Math.Round((r + m) * 255), (byte)Math.Round((g + m) * 255), (byte)Math.Round((b + m) * 255));
        }
    }
}
