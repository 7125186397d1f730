/*
 * Draws a single digit marker centred on one anchor point, and gives hit testing, group selection
 * and the clickable area the same square around that anchor. DrawBase converts the anchor to
 * screen coordinates and hands the square to the action it is passed, so all four drawing methods
 * share one placement rule.
 */
using System.Drawing;
using System.Linq;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;

namespace Markers.View.Charting.Drawings
{
    /// <summary>
    /// A digit from 0 to 9 written centred on the anchor in the drawing colour. BaseLineWidth is
    /// the character height in pixels.
    /// </summary>
    public class NumericSymbol : Symbol
    {
        /// <summary>
        /// Also picks the cursor here and, in DrawingTypeExtensions, the DrawingType as an offset
        /// from Num0, so it has to be 0 to 9.
        /// </summary>
        public int NumericValue { get; protected set; }

        public NumericSymbol(ChartPanel host, AnchorPoint startPoint, int numericValue)
            : base(host, startPoint)
        {
            this.NumericValue = numericValue;
            this.BaseLineWidth = 20;
            // The array is indexed by the digit, so a value outside 0 to 9 throws here.
            this.DefaultCursor = new[] { ChartCursors.Num0, ChartCursors.Num1, ChartCursors.Num2, ChartCursors.Num3, ChartCursors.Num4,
                ChartCursors.Num5, ChartCursors.Num6, ChartCursors.Num7, ChartCursors.Num8, ChartCursors.Num9 }[numericValue];
            // The base constructor set the headers before NumericValue was known.
            this.SetHeaders();
        }

        protected void DrawBase(System.Action<RectangleF> action)
        {
            // Nothing is drawn unless there is exactly one anchor and its date can be placed on
            // the axis.
            if (this.points.Count != 1 || this.points.Any(d => !this.IsAnchorable(d.X)))
            {
                return;
            }

            var p = this.Host.Adjust(this.points[0]);
            // Example: an anchor at screen (100, 50) with a width of 20 gives a 20 by 20 square
            // starting at (90, 40).
            action(new RectangleF(p.X - this.BaseLineWidth / 2, p.Y - this.BaseLineWidth / 2, this.BaseLineWidth, this.BaseLineWidth));
        }

        public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            base.Draw(g, reason);
            this.DrawBase(r =>
            {
                // A pixel-sized font is built for each draw from the current width and disposed
                // right after.
                using (var font = new Font("Verdana", this.BaseLineWidth, FontStyle.Bold, GraphicsUnit.Pixel))
                using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                {
                    // The square's centre is the anchor itself, and centre alignment puts the
                    // middle of the digit there.
                    g.DrawString(this.NumericValue.ToString(), font, this.Pen.Brush, new PointF(r.X + r.Width / 2, r.Y + r.Height / 2), format);
                }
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
                // The hit area is the whole square, not the outline of the digit.
                this.DrawBase(r => this.AreaPath.AddRectangle(r));
            }
        }
    }
}
