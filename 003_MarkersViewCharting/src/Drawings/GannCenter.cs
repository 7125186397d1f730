/*
 * A Fibonacci variant that replaces its ratio list with quarter levels 0.25, 0.5 and 0.75. Each
 * level is labelled with its ratio and the Y value at that line, to two decimals.
 */
namespace Markers.View.Charting.Drawings
{
    using Markers.View.Charting.Panels;
    using Markers.View.Charting.Resources;
    using System.Drawing;

      
	internal class GannCenter : Fibonacci
    {
        public GannCenter(ChartPanel host, AnchorPoint startPoint)
            : base(host, startPoint)
        {
            PercentList.Clear();
            PercentList.Add(0.25f);
            PercentList.Add(0.5f);
            PercentList.Add(0.75f);
            DefaultCursor = ChartCursors.GannCenter;
        }

        protected override void DrawPercent(Graphics g, double percent, PointF point, bool isvisible)
        {
            if (!isvisible)
                return;
            string text = percent + " (" + Host.Adjust(point).Y.ToString("F2") + ")";
            Font f = new Font("Verdana", 11, GraphicsUnit.Pixel);
            SizeF textSize = g.MeasureString(text, f);
            float w = textSize.Width;
            float h = textSize.Height;


            // The label is right-aligned 5 pixels left of RightX and sits just above the level
            // line.
            PointF tp = new PointF(RightX - w - 5, point.Y - h - 2);
            g.DrawString(text, f, Pen.Brush, tp);
        }
    }
}
