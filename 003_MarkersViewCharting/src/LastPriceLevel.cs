/*
 * Holds the display settings of a last-price line on a ComplexChartPanel: visibility, dash style,
 * width, price value and brush. Each setter redraws the host only when the value actually changes,
 * and, except for IsVisible, only while the line is shown. Initial settings come from
 * DefaultSettings. Everything except Value is saved to and restored from the nested adapter.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Media;
using Markers.Persistency;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.UserControls;
using Color = System.Windows.Media.Color;
using DashStyle = System.Drawing.Drawing2D.DashStyle;

namespace Markers.View.Charting
{
    public class LastPriceLevel
    {
        #region Fields

        /// <summary>
        /// Assigned before any setter runs in the constructor, since the setters can call
        /// Host.DrawAll.
        /// </summary>
        public readonly ComplexChartPanel Host;
        bool isVisible;
        DashStyle dashStyle;
        int width;
        float value;
        SolidColorBrush brush;

        #endregion

        #region Properties

        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (isVisible != value)
                {
                    isVisible = value;
                    // Unlike the other setters, this one redraws on every change, so hiding the
                    // line also repaints the plot.
                    Host.DrawAll(UpdateReason.PlotAreaInvalidated);
                }
            }
        }

        public DashStyle DashStyle
        {
            get { return dashStyle; }
            set
            {
                if (dashStyle != value)
                {
                    dashStyle = value;
                    if (IsVisible)
                    {
                        Host.DrawAll(UpdateReason.PlotAreaInvalidated);
                    }
                }
            }
        }

        public int Width
        {
            get { return width; }
            set
            {
                if (width != value)
                {
                    width = value;
                    if (IsVisible)
                    {
                        Host.DrawAll(UpdateReason.PlotAreaInvalidated);
                    }
                }
            }
        }

        public float Value
        {
            get { return value; }
            set
            {
                // Exact float comparison: any change, however small, causes a redraw while the
                // line is visible.
                if (this.value != value)
                {
                    this.value = value;
                    if (IsVisible)
                    {
                        Host.DrawAll(UpdateReason.PlotAreaInvalidated);
                    }
                }
            }
        }

        public SolidColorBrush Brush
        {
            get { return brush; }
            set
            {
                if (brush != value)
                {
                    brush = value;
                    if (IsVisible)
                    {
                        Host.DrawAll(UpdateReason.PlotAreaInvalidated);
                    }
                }
            }
        }

        internal System.Drawing.Color Color
        {
            // GDI+ copy of the brush color, for drawing code.
            get { return Brush.Color.ToDrawingColor(); }
        }

        #endregion Properties

        #region Constructor

        public LastPriceLevel(ComplexChartPanel host)
        {
            Adapter = new PersistencyAdapter();
            Host = host;

            // IsVisible is set last, so the line is still hidden while the other defaults are
            // applied and at most that final assignment redraws.
            Brush = DefaultSettings.Instance.LastPriceColor;
            DashStyle = DefaultSettings.Instance.LastPriceDashStyle.ToDrawingDashStyle();
            Width = DefaultSettings.Instance.LastPriceWidth;
            IsVisible = DefaultSettings.Instance.IsVisibleLastPrice;
        }

        #endregion

        #region Persistency functions

        public void UpdateAdapter()
        {
            // A missing adapter is recreated rather than failing.
            if (Adapter == null)
                Adapter = new PersistencyAdapter();

            Adapter.ColorString = Brush.Color.ToSerializableString();
            Adapter.Width = Width;
            // The enum is stored as a byte and cast back in RestoreFromAdapter.
            Adapter.DashStyle = (byte) DashStyle;
            Adapter.IsVisible = IsVisible;
        }

        public PersistencyAdapter CreateAdapter()
        {
            return new PersistencyAdapter
                {
                    ColorString = Brush.Color.ToSerializableString(),
                    Width = Width,
                    DashStyle = (byte) DashStyle,
                    IsVisible = IsVisible
                };
        }

        public void RestoreFromAdapter()
        {
            // With no adapter the current settings are kept. Value is not part of the adapter, so
            // it is never restored.
            if (Adapter != null)
            {
                Brush = new SolidColorBrush(Adapter.ColorString.ToColor());
                Width = Adapter.Width;
                DashStyle = (DashStyle) Adapter.DashStyle;
                IsVisible = Adapter.IsVisible;
            }
        }

        #endregion

        [System.Xml.Serialization.XmlType(TypeName = "LastPriceLevelAdapter")]
        public class PersistencyAdapter : Persistency.PersistencyAdapter
        {
            [SerializationTarget]
            public bool IsVisible { get; set; }

            [SerializationTarget]
            public byte DashStyle { get; set; }

            [SerializationTarget]
            public int Width { get; set; }

            [SerializationTarget]
            public string ColorString { get; set; }
        }
    }
}
