/*
 * Draws a horizontal line across the whole plot at the anchor's screen height. An optional price
 * label is placed according to the Alignment dependency property. The constructor seeds Alignment
 * from default settings for this drawing type, and any change to it redraws the host. Move shifts
 * Y directly but holds back small horizontal moves until they add up. UpdateAdapter and
 * RestoreFromAdapter copy colour, width, points and alignment to and from the nested adapter.
 */
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Markers.View.Charting.Drawings;
using Markers.View.Charting.Resources;
using Markers.View.Charting.Panels;
using Markers.View.Charting.UserControls;
using System.Collections.Generic;
using Markers.View.Charting.Extensions;
using System.Xml.Serialization;
using Markers.Persistency;

namespace Markers.View.Charting.Drawings
{
    public class HorizontalLine : SingleClickDrawing
    {
        #region Persistency

        /// <summary>
        /// An object used for serialization of internal data of this chart drawing.
        /// </summary>
        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }

        /// <summary>
        /// The explicit XML type name keeps this adapter apart from
        /// ChartDrawing.PersistencyAdapter, which has the same class name, when XmlSerializer maps
        /// types.
        /// </summary>
        [XmlType(TypeName = "HorizontalLinePersistencyAdapter")]
        public class PersistencyAdapter : ChartDrawing.PersistencyAdapter
        {
            [SerializationTarget]
            public DrawElementTextHorizontalAlignment Alignment { get; set; }

            /// <summary>
            /// Builds a new list of new AnchorPoint objects, so edits to the clone's points do not
            /// reach the source. A null Points list gives an empty one.
            /// </summary>
            public object Clone()
            {
                var adapter = new PersistencyAdapter();
                adapter.BaseLineWidth = this.BaseLineWidth;
                adapter.ColorString = this.ColorString;
                adapter.State = this.State;
                adapter.Type = this.Type;
                adapter.Points = new List<AnchorPoint>();
                if (this.Points != null)
                {
                    foreach (AnchorPoint point in this.Points)
                    {
                        adapter.Points.Add(new AnchorPoint { X = point.X, Y = point.Y });
                    }
                }
                adapter.Alignment = this.Alignment;
                
                return adapter;
            }
        }
        #endregion
        
        public DrawElementTextHorizontalAlignment Alignment
        {
            get { return (DrawElementTextHorizontalAlignment)GetValue(AlignmentProperty); }
            set { SetValue(AlignmentProperty, value); }
        }

        /// <summary>
        /// The default is Right; the callback forwards the new value to OnAlignmentChanged, which
        /// repaints the host with PlotAreaInvalidated.
        /// </summary>
        public static readonly DependencyProperty AlignmentProperty = DependencyProperty.Register("Alignment", typeof(DrawElementTextHorizontalAlignment), typeof(HorizontalLine), new UIPropertyMetadata(DrawElementTextHorizontalAlignment.Right, OnAlignmentPropertyChanged));

        private static void OnAlignmentPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((HorizontalLine)source).OnAlignmentChanged((DrawElementTextHorizontalAlignment)e.NewValue);
        }

        private void OnAlignmentChanged(DrawElementTextHorizontalAlignment alignment)
        {
            this.Host.DrawAll(UpdateReason.PlotAreaInvalidated);
        }

        public HorizontalLine(ChartPanel host, AnchorPoint startPoint)
            : base(host, startPoint, ChartCursors.HorizontalLine)
        {
            Adapter = new PersistencyAdapter();

            // The first default-settings entry whose type matches this drawing supplies the
            // alignment; with no entry the property keeps Right. WPF runs the change callback, and
            // so a host redraw, only if the value actually differs.
            var defaults = DefaultSettings.Instance.ChartDrawingsDefaultSettings
                                        .Where(c => c.Type == DrawingTypeExtensions.ToDrawingType(this))
                                        .FirstOrDefault();

            if (defaults != null)
            {
                Alignment = defaults.Alignment;
            }

        }

        protected virtual void DrawBase(System.Action<PointF, PointF> action)
        {
            // A zero viewport distance on the main axis skips every pass that goes through
            // DrawBase, including the AreaPath build.
            if (Host.MainAxis.MaxViewPortDistance == 0)
            {
                return;
            }

            // Only the anchor's screen Y is used; the line always runs from the plot's left edge
            // to its right edge, whatever X the anchor has.
            var focusPoint = Host.Adjust(points[0]);
            var minX = Host.PlotRect.Left;
            var maxX = Host.PlotRect.Right;
            var point1 = new PointF(minX, focusPoint.Y);
            var point2 = new PointF(maxX, focusPoint.Y);

            action(point1, point2);
        }

        /// <summary>
        ///     Draw the DrawElement object
        /// </summary>
        /// <param name="g"></param>
        /// <param name="reason"></param>
        public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            base.Draw(g, reason);

            DrawBase((point1, point2) =>
            {

                g.DrawLine(this.Pen, point1, point2);
                // The label takes only the Y of the right end point.
                DrawValue(g, point2);
            });
        }

        private void DrawValue(Graphics g, PointF p)
        {
            // With None, the line is still drawn and only the label is skipped.
            if (Alignment == DrawElementTextHorizontalAlignment.None)
            {
                return;
            }

            // The price is read back from the line's screen Y through Host.Adjust and formatted by
            // PricingFormat with the secondary axis's ticker-currency flag.
            bool isTickerCurrency = this.Host.SecondaryAxis.GetIsTickerCurrency();
            var value = this.Host.Adjust(p).Y.PricingFormat(isTickerCurrency);

            var font = new Font("Verdana", 11, GraphicsUnit.Pixel);
            var size = g.MeasureString(value, font);
            var labelWidth = size.Width;
            var labelHeight = size.Height;

            // The bottom of the label sits 2 px above the line.
            var y = p.Y - labelHeight - 2;
            PointF point = new PointF();

            switch (Alignment)
            {
                case DrawElementTextHorizontalAlignment.Left:
                    {
                        // Left-aligned text starts 5 px inside the plot's left edge.
                        point = new PointF(Host.PlotRect.Left +5, y);
                        break;
                    }
                case DrawElementTextHorizontalAlignment.Center:
                    {
                        // Centres against half the plot width without adding PlotRect.Left. If the
                        // plot does not start at zero, Center is measured from the control's left
                        // edge.
                        var x = Host.PlotRect.Width / 2 - labelWidth / 2;
                        point = new PointF(x, y);
                        break;
                    }
                case DrawElementTextHorizontalAlignment.Right:
                    {
                        // Right-aligned text ends 5 px inside the plot, so with Right 800 and a
                        // label width of 40 it starts at 755.
                        point = new PointF(Host.PlotRect.Right - labelWidth - 5, y);
                        break;
                    }

            }

            g.DrawString(value, font, Pen.Brush, point);
          
            
        }

        /// <summary>
        ///     Draw this dow DrawElement object when hit test is on.
        /// </summary>
        /// <param name="g"></param>
        public override void DrawHitTest(Graphics g)
        {
            DrawBase((point1, point2) =>
            {
                if (IsHitTested)
                {
                    g.DrawLine(HitTestPen, point1, point2);
                }
            });
        }

        /// <summary>
        ///     Draw this dow DrawElement object when group selection is on
        /// </summary>
        /// <param name="g"></param>
        public override void DrawGroupSelection(Graphics g)
        {
            DrawBase((point1, point2) =>
            {
                g.DrawLine(GroupSelectionPen, point1, point2);
            });
        }

        protected override void AddDrawElement()
        {
            if (AreaPath == null)
            {
                return;
            }

            DrawBase((point1, point2) =>
            {
                // Only this one segment is added, so the path holds just the line.
                AreaPath.AddLine(point1, point2);
            });
        }

        public override void Resize(AnchorPoint ap)
        {}
        
        /// <summary>
        /// Y follows every vertical delta, but X moves only in steps. The current and pending pixel
        /// deltas go through the main axis's ConvertToValue. X moves by both together once either
        /// result lies outside -1 to 1; otherwise X stays and the delta is added to pendingDeltaX.
        /// For example, converted values 0.4 and 0.7 keep X still, while 1.3 moves it by deltaX
        /// plus the pending pixels. Each point is taken to screen space, shifted and mapped back
        /// through Host.Adjust.
        /// </summary>
        protected override void Move(float deltaX, float deltaY)
        {
            var axis = Host.MainAxis;
            if (axis.MaxViewPortDistance == 0)
            {
                return;
            }

            var pointX = axis.ConvertToValue(deltaX);
            var pendingX = axis.ConvertToValue(pendingDeltaX);
            var checkMove = pointX > 1f || pointX < -1f || pendingX > 1f || pendingX < -1f;
            for (int i = 0; i < points.Count; i++)
            {
                var point = points[i];
                var pointLocation = Host.Adjust(point);
                var newPoint = Host.Adjust(new PointF(checkMove ? pointLocation.X + deltaX + pendingDeltaX : pointLocation.X, pointLocation.Y + deltaY));                
                points[i] = newPoint;
            }
            // The pending pixels reset once they are applied, or grow by this delta while X is
            // held.
            pendingDeltaX = checkMove ? 0 : pendingDeltaX + deltaX;
        }

        /// <summary>
        /// Updates the adapter for the persistency activity.
        /// </summary>
        public override void UpdateAdapter()
        {
            this.Adapter.Type = DrawingTypeExtensions.ToDrawingType(this);
            this.Adapter.ColorString = this.Color.Color.ToSerializableString();
            this.Adapter.BaseLineWidth = this.BaseLineWidth;
            this.Adapter.Points = new List<AnchorPoint>();
            this.Adapter.Points.Clear();
            // The points are added one by one into a fresh list, so later adds or removals on the
            // points list do not change the adapter's list.
            this.points.ForEach((p) => { this.Adapter.Points.Add(p); });

            this.Adapter.Alignment = this.Alignment;
        }

        /// <summary>
        /// Restores the drawing object from the adapter after deserialization.
        /// </summary>
        public override void RestoreFromAdapter()
        {
            this.Color = new SolidColorBrush(this.Adapter.ColorString.ToColor());
            this.BaseLineWidth = this.Adapter.BaseLineWidth;
            this.points.Clear();
            // Points are restored before Alignment, so a Host.DrawAll set off by an alignment
            // change already sees the restored points. The status is set to Default last.
            this.points.AddRange(this.Adapter.Points);

            this.Alignment = this.Adapter.Alignment;

            this.CurrentStatus = DrawingStatus.Default;
        }
        
    }
}
