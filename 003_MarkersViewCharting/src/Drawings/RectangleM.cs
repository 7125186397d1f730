using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;
using Markers.View.Charting.UserControls;

namespace Markers.View.Charting.Drawings
{
    /// <summary>
    /// Rectangle given by four corner anchors, in order around the rectangle: 0 and 1 share their
    /// X, 1 and 2 their Y, 2 and 3 their X, and 3 and 0 their Y, so 0-2 and 1-3 are the diagonals.
    /// All four start at the first click. The list holds more points than the two required, so
    /// during setup the last corner, 3, follows the pointer while corner 1 stays at the click, and
    /// the second click finishes the drawing. Dragging any corner keeps the opposite one in place.
    /// </summary>
    public class RectangleM : ChartDrawing
    {
        public RectangleM(ChartPanel host, AnchorPoint startPoint)
            : base(host, startPoint, null)
        {
            this.points.Add(new AnchorPoint(startPoint.X, startPoint.Y));
            this.points.Add(new AnchorPoint(startPoint.X, startPoint.Y));
            this.points.Add(new AnchorPoint(startPoint.X, startPoint.Y));
            this.requiredAnchorPoints = 2;

            var drawingDefaultSettings = DefaultSettings.Instance.ChartDrawingsDefaultSettings.FirstOrDefault(c => c.Type == this.ToDrawingType());
            if (drawingDefaultSettings != null)
            {
                this.BaseLineWidth = drawingDefaultSettings.BaseLineWidth;
                this.Color = drawingDefaultSettings.Color;
            }

            this.DefaultCursor = ChartCursors.Rectangle;
        }

        /// <summary>
        /// Passes the four corners in screen coordinates, in anchor order. Nothing is drawn while
        /// any anchor date cannot be placed on the axis.
        /// </summary>
        protected virtual void DrawBase(Action<PointF, PointF, PointF, PointF> action)
        {
            if (this.points.Count < 4 || this.points.Any(d => !this.IsAnchorable(d.X)))
            {
                return;
            }

            action(this.Host.Adjust(this.points[0]), this.Host.Adjust(this.points[1]), this.Host.Adjust(this.points[2]), this.Host.Adjust(this.points[3]));
        }

        public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            base.Draw(g, reason);
            this.DrawBase((point, point2, point3, point4) =>
            {
                g.DrawPolygon(this.Pen, new[] { point, point2, point3, point4 });
                this.DrawGripElement(g);
            });
        }

        public override void DrawHitTest(Graphics g)
        {
            this.DrawBase((point, point2, point3, point4) =>
            {
                if (this.IsHitTested)
                {
                    g.DrawPolygon(this.HitTestPen, new[] { point, point2, point3, point4 });
                }

                this.DrawGripElementHitTest(g);
            });
        }

        public override void DrawGroupSelection(Graphics g)
        {
            this.DrawBase((point, point2, point3, point4) =>
            {
                g.DrawPolygon(this.GroupSelectionPen, new[] { point, point2, point3, point4 });
                this.DrawGripElementGroupSelection(g);
            });
        }

        protected override void AddDrawElement()
        {
            if (this.AreaPath == null)
            {
                return;
            }

            this.DrawBase((point, point2, point3, point4) =>
            {
                // Identical corners give a path with no size to hit, so only the grips are added.
                if (this.ContainsDistinctPoints(new List<PointF> { point, point2, point3, point4 }))
                {
                    this.AreaPath.AddPolygon(new[] { point, point2, point3, point4 });
                }

                this.AddGripElement();
            });
        }

        /// <summary>
        /// Moves the held corner to the new point; the opposite corner stays, and the two corners
        /// beside the held one take its X and its Y. The change is reported once per resize.
        /// </summary>
        public override void Resize(AnchorPoint ap)
        {
            if (this.gripHolderIndex.HasValue && this.points.Count == 4)
            {
                if (!this.resizeStart && (this.CurrentStatus == DrawingStatus.Resizing))
                {
                    this.Host.ChartElementChanged(this, ChartDrawingOperationType.Change);
                    this.resizeStart = true;
                }

                int held = this.gripHolderIndex.Value;
                AnchorPoint opposite = this.points[(held + 2) % 4];
                this.points[held] = ap;
                // The corner sharing the X of the held one (0-1, 2-3) and the one sharing its Y
                // (0-3, 1-2).
                this.points[held ^ 1] = new AnchorPoint(ap.X, opposite.Y);
                this.points[3 - held] = new AnchorPoint(opposite.X, ap.Y);
            }
        }
    }
}
