/*
 * A horizontal chart line at a price Value on the host's secondary axis, which can be dragged
 * vertically with the left mouse button unless it is anchored. Draw and DrawHitTest both map Value
 * to a screen Y and span the full plot width, and AddDrawElement adds the same segment to the base
 * class's hit area. OnMouseMove runs the inverse mapping to turn the pointer's Y back into a
 * Value. Mouse enter and leave switch the hover highlight and the resize cursor. Persistence
 * extends the base adapter with Value.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Markers.Persistency;
using Markers.View.Charting.Axes;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;
using Color = System.Windows.Media.Color;
using DashStyle = System.Drawing.Drawing2D.DashStyle;
using Pen = System.Drawing.Pen;

namespace Markers.View.Charting
{
    public class MarkerLine : ChartElement, IMultiBadgeSource
    {
        #region Fields

        public static readonly DependencyProperty BadgeNameProperty = DependencyProperty.Register("BadgeName", typeof (string)
                                                                                                                , typeof (
                                                                                                                      MarkerLine)
                                                                                                                , new UIPropertyMetadata(
                                                                                                                      string
                                                                                                                          .
                                                                                                                          Empty));

        /// <summary>
        /// Backing field; the constructor sets it directly so the initial value does not trigger a
        /// redraw.
        /// </summary>
        float value;

        #endregion

        #region Properties

        public float Value
        {
            get { return value; }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    Host.DrawAll(UpdateReason.PlotAreaInvalidated);
                }
            }
        }

        /// <summary>
        /// Stored on the default pen; Draw copies it onto the pen it creates for each draw.
        /// </summary>
        public DashStyle DashStyle
        {
            get { return Pen.DashStyle; }
            set { Pen.DashStyle = value; }
        }

        [Category("Markers Settings")]
        public string BadgeName
        {
            get { return (string) GetValue(BadgeNameProperty); }
            set { SetValue(BadgeNameProperty, value); }
        }
        /// <summary>
        /// A separate property from the inherited Adapter; this class's persistency methods read
        /// and write this one.
        /// </summary>
        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }

        public bool IsAnchored { get; set; }

        #endregion Properties




        #region Constructor

        public MarkerLine(ChartPanel host, bool isAnchored = false, DashStyle dash = DashStyle.Solid, float? value = null) : base(host)
        {
            Adapter = new PersistencyAdapter();
            // Setting Color here runs the base color callback, so the pens turn black for anchored
            // lines and orange otherwise, and the host redraws.
            Color = new SolidColorBrush(isAnchored ? Colors.Black : Colors.Orange);
            IsAnchored = isAnchored;
            DashStyle = dash;
            if (value != null)
                this.value = (float) value;
            Cursor = System.Windows.Input.Cursors.SizeNS;
            // BadgeName starts out equal to the header name.
            Name = GetHeader();
            BadgeName = Name;
        }

        #endregion

        protected string GetHeader()
        {
            var name = UILabelFormats.MarkerLineHeader;
            // The label format constant is used as a resource key; if the lookup finds nothing or
            // an empty string, the key itself becomes the name.
            var result = (string) Application.Current.TryFindResource(name);
            return result != null && !string.IsNullOrEmpty(result) ? result : name;
        }



        public override void Draw(Graphics g, UpdateReason reason)
        {
            base.Draw(g, UpdateReason.PlotAreaInvalidated);
            var axis = Host.SecondaryAxis;
            // Value is offset by the viewport minimum before conversion; a negative result is
            // treated as off-screen and nothing is drawn.
            var posValue = axis.ConvertToScreen((Value - axis.ViewportMin));
            if (posValue >= 0)
            {
                // A new pen is built on each draw, one unit wider when selected (selection width
                // is base + 1), and it keeps the current dash style.
                var pen = new Pen(Pen.Brush, IsSelected ? SelectionPen.Width : defaultPen.Width) { DashStyle = Pen.DashStyle };
                g.DrawLine(pen, new PointF(0, posValue), new PointF(Host.PlotRect.Width, posValue));
            }
        }

        public override void DrawHitTest(Graphics g)
        {
            if (IsHitTested)
            {
                base.DrawHitTest(g);
                var axis = Host.SecondaryAxis;
                var posValue = axis.ConvertToScreen((Value - axis.ViewportMin));
                if (posValue >= 0)
                {
                    g.DrawLine(HitTestPen, new PointF(0, posValue), new PointF(Host.PlotRect.Width, posValue));
                }
            }
        }

        protected override void AddDrawElement()
        {
            // Anchored lines add nothing, leaving an empty path with no Region, so PointInObject
            // never reports a hit for them.
            if (IsAnchored || AreaPath == null)
            {
                return;
            }

            var axis = Host.SecondaryAxis;
            float posValue = axis.ConvertToScreen((Value - axis.ViewportMin));
            AreaPath.AddLine(0, posValue, Host.PlotRect.Width, posValue);
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            if (IsAnchored || e.LeftButton != MouseButtonState.Pressed)
                return;

            var axis = Host.SecondaryAxis;
            var currentMouseScreenPosition = new PointF((float)(e.GetPositionScaleTransform(Host, Host.ScaleTransform).X), (float)(e.GetPositionScaleTransform(Host, Host.ScaleTransform).Y));
            // Inverse of the Draw mapping: the pointer's Y, corrected for the host's scale
            // transform, becomes an axis value, and the viewport minimum is added back. The Value
            // setter then redraws.
            Value = axis.ConvertToValue(currentMouseScreenPosition.Y) + axis.ViewportMin;

        }

        public override void OnMouseDown(MouseEventArgs e)
        {

        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {

        }

        public override void OnMouseLeave(MouseEventArgs e)
        {
            if (IsAnchored)
                return;

            // Clearing the flag repaints the upper layer only in Play mode (see IsHitTested), and
            // the host cursor is reset.
            IsHitTested = false;
            Host.UpdateCursor(null);
        }

        public override void OnMouseEnter(MouseEventArgs e)
        {
            if (IsAnchored)
                return;

            IsHitTested = true;
            Host.UpdateCursor(Cursor);
        }
        #region Persistency Function

        public override void UpdateAdapter()
        {
            // Writes the same fields as CreateAdapter, but into the existing adapter.
            Adapter.Value = Value;
            Adapter.ColorString = Color.Color.ToSerializableString();
            Adapter.BaseLineWidth = BaseLineWidth;
        }

    /// <summary>
    /// Hides rather than overrides the base CreateAdapter, so a call through a ChartElement
    /// reference gets the base adapter without Value.
    /// </summary>
    public PersistencyAdapter CreateAdapter()
        {
            return new PersistencyAdapter { Value = Value, ColorString = Color.Color.ToSerializableString(), BaseLineWidth = BaseLineWidth };
        }

        public override void RestoreFromAdapter()
        {
            // Value is restored first, then Color and width through their setters, each of which
            // redraws.
            Value = Adapter.Value;
            Color = new SolidColorBrush(Adapter.ColorString.ToColor());
            BaseLineWidth = Adapter.BaseLineWidth;
        }
        #endregion Persistency Function

        [System.Xml.Serialization.XmlType(TypeName = "MarkerLineAdapter")]
        public class PersistencyAdapter : ChartElement.PersistencyAdapter
        {
            [SerializationTarget]
            public float Value { get; set; }
        }
    }
}
