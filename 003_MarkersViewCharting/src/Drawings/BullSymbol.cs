using System.Drawing;
using System.Linq;
using Markers.Base;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;

namespace Markers.View.Charting.Drawings
{
    /// <summary>
    /// Bull or bear marker: the Bull or Bear icon drawn centred on the anchor. Its own
    /// BaseLineWidth is the icon size in pixels; it hides the base one so the pens keep their width.
    /// </summary>
    public class BullSymbol : Symbol
    {
        private float size;

        /// <summary>
        /// DrawingType.Bull or DrawingType.Bear; the friendly name is looked up by it.
        /// </summary>
        public DrawingType BullType { get; protected set; }

        public new float BaseLineWidth
        {
            get { return this.size; }
            set
            {
                if (this.size != value)
                {
                    if (this.CurrentStatus != DrawingStatus.Setup)
                    {
                        this.Host.ChartElementChanged(this, ChartDrawingOperationType.Change);
                    }

                    this.size = value;
                    this.Host.DrawAll(UpdateReason.PlotAreaInvalidated);
                }
            }
        }

        public BullSymbol(ChartPanel host, AnchorPoint startPoint, DrawingType bullType)
            : base(host, startPoint)
        {
            this.BullType = bullType;
            this.BaseLineWidth = 20;
            this.DefaultCursor = bullType == DrawingType.Bear ? ChartCursors.Bear : ChartCursors.Bull;
            // The base constructor set the headers before BullType was known.
            this.SetHeaders();
        }

        protected void DrawBase(System.Action<RectangleF> action)
        {
            if (this.points.Count != 1 || this.points.Any(d => !this.IsAnchorable(d.X)))
            {
                return;
            }

            var p = this.Host.Adjust(this.points[0]);
            action(new RectangleF(p.X - this.size / 2, p.Y - this.size / 2, this.size, this.size));
        }

        public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            base.Draw(g, reason);
            this.DrawBase(r =>
            {
                var icon = this.BullType == DrawingType.Bear ? GraphicsResourcesHelper.Bear : GraphicsResourcesHelper.Bull;
                g.DrawIcon(icon, Rectangle.Round(r));
            });
        }

        public override void DrawHitTest(Graphics g)
        {
            if (this.IsHitTested)
            {
                this.DrawBase(r => g.DrawRectangle(this.HitTestPen, r.X, r.Y, r.Width, r.Height));
            }
        }

        public override void DrawGroupSelection(Graphics g)
        {
            this.DrawBase(r => g.DrawRectangle(this.GroupSelectionPen, r.X, r.Y, r.Width, r.Height));
        }

        protected override void AddDrawElement()
        {
            if (this.AreaPath != null)
            {
                this.DrawBase(r => this.AreaPath.AddRectangle(r));
            }
        }
    }
}
