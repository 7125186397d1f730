/*
 * Animatable wrapper around a Rect so that a zoom can be animated. Each time the Rect changes, its
 * top and bottom are applied to the host's secondary axis viewport and its left and right to the
 * main axis viewport.
 */
using System.Windows;
using System.Windows.Media.Animation;
using Markers.View.Charting.Panels;

namespace Markers.View.Charting
{
    public class ZoomAnimatable : Animatable
    {
        #region Properties

        public Rect Rect
        {
            get { return (Rect) GetValue(RectProperty); }
            set { SetValue(RectProperty, value); }
        }

        #endregion

        #region Fields
        protected readonly ChartPanel host;

        public static readonly DependencyProperty RectProperty =
            DependencyProperty.Register("Rect", typeof (System.Windows.Rect), typeof (Zoomer),
                                        new UIPropertyMetadata(new Rect(0d, 0d, 0d, 0d)));
        #endregion
        #region Constructor

        public ZoomAnimatable(ChartPanel host)
        {
            this.host = host;
        }
        #endregion
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Runs on each property change; for example, a Rect spanning (10,20) to (110,80) sets
            // the main axis to 10–110 and the secondary axis to 20–80.
            base.OnPropertyChanged(e);

            var rect = (Rect) e.NewValue;
            host.SecondaryAxis.ResizeViewport((float)rect.Top, (float)rect.Bottom);
            host.MainAxis.ResizeViewport((float)rect.Left, (float)rect.Right);
        }

        protected override System.Windows.Freezable CreateInstanceCore()
        {
            // Copies made by the animation system share the same host.
            return new ZoomAnimatable(host);
        }
    }
}
