/*
 * Draws a Fibonacci time-zone study from one anchor: a full-height vertical line at the anchor,
 * plus up to ten more at the anchor's rounded axis value plus 8, 13, 21, 34, 55, 89, 144, 233, 377
 * and 610. DrawBase turns the anchor into screen positions and hands them to a callback. Draw,
 * DrawHitTest, DrawGroupSelection and AddDrawElement each repeat the same offset loop with their
 * own pen or path. Only Draw labels the lines, through DrawText.
 */
namespace Markers.View.Charting.Drawings
{
    using Markers.View.Charting.Resources;
    using System;
    using System.Drawing;
    using System.Linq;
    using Markers.View.Charting.Panels;
    using Markers.Compatibility.Charting;

      
	public class FibonacciTimes : SingleClickDrawing
    {
        public FibonacciTimes(ChartPanel host, AnchorPoint startPoint)
            : base(host, startPoint, ChartCursors.FibonacciTime)
        { 
        }

        /// <summary>
        /// The callback gets the top and bottom of the vertical at the anchor, the anchor's axis
        /// value rounded to an int, and the plot's top and bottom Y. Nothing is drawn if any point
        /// fails IsAnchorable.
        /// </summary>
        protected virtual void DrawBase(Action<PointF, PointF, int, float, float> action)
        {
            if (points.Any(d => !IsAnchorable(d.X)))
                return;

            PointF p = Host.Adjust(points[0]);
            // GetValuePoint maps the screen position back to axis values, and rounding X gives the
            // base for the offsets, e.g. 12.6 becomes 13.
            PointF np = Host.GetValuePoint(p.X, p.Y);
            int valueX = (int)Math.Round(np.X, 0);

            float y1 = Host.PlotRect.Top;
            float y2 = Host.PlotRect.Bottom;

            PointF point1 = new PointF(p.X, y1);
            PointF point2 = new PointF(p.X, y2);

            action(point1, point2, valueX, y1, y2);
        }

        public override void Draw(System.Drawing.Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            base.Draw(g, reason);

            DrawBase((point1, point2, valueX, y1, y2) =>
            {
                g.DrawLine(Pen, point1, point2);

                DrawText(g, point1, 0);

                // Starting from 3 and 5, the first sum is 8 and the pair then slides forward, so
                // ten passes give 8 through 610.
                int a = 3;
                int b = 5;

                for (int i = 0; i < 10; i++)
                {
                    int c = a + b;
                    a = b;
                    b = c;

                    float x = Host.MainAxis.ConvertToScreen(valueX + c);

                    // A line whose screen X falls outside the primary viewport is skipped, but the
                    // sequence still advances, so later offsets stay correct.
                    if (!IsInPrimaryViewport(x))
                        continue;

                    point1 = new PointF(x, y1);
                    point2 = new PointF(x, y2);

                    g.DrawLine(Pen, point1, point2);

                    DrawText(g, point1, c);
                }
            });
        }

        public override void DrawHitTest(System.Drawing.Graphics g)
        {
            DrawBase((point1, point2, valueX, y1, y2) =>
                {
                    if (IsHitTested)
                        g.DrawLine(HitTestPen, point1, point2);

                    int a = 3;
                    int b = 5;

                    for (int i = 0; i < 10; i++)
                    {
                        int c = a + b;
                        a = b;
                        b = c;

                        float x = Host.MainAxis.ConvertToScreen(valueX + c);

                        if (!IsInPrimaryViewport(x))
                            continue;

                        point1 = new PointF(x, y1);
                        point2 = new PointF(x, y2);

                        if (IsHitTested)
                            g.DrawLine(HitTestPen, point1, point2);
                    }
                });
        }

        public override void DrawGroupSelection(System.Drawing.Graphics g)
        {
            DrawBase((point1, point2, valueX, y1, y2) =>
            {
                g.DrawLine(GroupSelectionPen, point1, point2);

                int a = 3;
                int b = 5;

                for (int i = 0; i < 10; i++)
                {
                    int c = a + b;
                    a = b;
                    b = c;

                    float x = Host.MainAxis.ConvertToScreen(valueX + c);

                    if (!IsInPrimaryViewport(x))
                        continue;

                    point1 = new PointF(x, y1);
                    point2 = new PointF(x, y2);

                    g.DrawLine(GroupSelectionPen, point1, point2);
                }
            });
        }

        private void DrawText(Graphics g, PointF p, int valueX)
        {
            string atext;
            // Host.Adjust converts the screen point back, and its X is shown as a short date for
            // daily and longer intervals, otherwise with its default string.
            if (Host.MainAxis.CurrentInterval >= Markers.Base.Interval.Daily)
                atext = Host.Adjust(p).X.ToShortDateString();
            else
                atext = Host.Adjust(p).X.ToString();

            string text = valueX + " (" + atext + ")";
            Font f = new Font("Verdana", 11, GraphicsUnit.Pixel);
            SizeF textSize = g.MeasureString(text, f);

            float w = textSize.Width;
            float h = textSize.Height;

            // After the -90 degree rotation the text reads bottom to top and its height extends
            // right of the origin. Shifting left by the height plus 2 keeps it just left of the
            // line, and shifting down by the width plus 5 makes it end 5 pixels below the plot
            // top.
            PointF tp = new PointF(p.X - h - 2, p.Y + w + 5);

            g.TranslateTransform(tp.X, tp.Y);
            g.RotateTransform(-90);
            g.DrawString(text, f, Pen.Brush, 0, 0);
            g.ResetTransform();
        }

        protected override void AddDrawElement()
        {
            if (AreaPath == null)
                return;

            DrawBase((point1, point2, valueX, y1, y2) =>
                {
                    // Each line is closed as its own figure, so the hit area never joins
                    // neighbouring lines.
                    AreaPath.AddLine(point1, point2);
                    AreaPath.CloseFigure();

                    int a = 3;
                    int b = 5;

                    for (int i = 0; i < 10; i++)
                    {
                        int c = a + b;
                        a = b;
                        b = c;

                        float x = Host.MainAxis.ConvertToScreen(valueX + c);

                        if (!IsInPrimaryViewport(x))
                            continue;

                        point1 = new PointF(x, y1);
                        point2 = new PointF(x, y2);

                        AreaPath.AddLine(point1, point2);
                        AreaPath.CloseFigure();
                    }
                }
            );
        }

        /// <summary>
        /// Resize requests leave the single anchor where it is.
        /// </summary>
        public override void Resize(AnchorPoint ap)
        {
        }
    }
}
