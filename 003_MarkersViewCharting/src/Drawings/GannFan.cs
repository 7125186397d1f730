/*
 * Draws a Gann fan from four screen points supplied by the base DrawBase, with pointList[3] as the
 * fan's origin. From the origin it draws a vertical line to the top or bottom plot edge and a
 * horizontal line to the left or right edge. It then draws seven rays whose end points come from
 * GannPointCalc: four toward the top at 0.25, 0.5, 0.75 and 1.0, and three toward the right at
 * 0.25, 0.5 and 0.75. Draw, DrawHitTest, DrawGroupSelection and AddDrawElement repeat this
 * geometry with their own pen, or with the hit-area path.
 */
namespace Markers.View.Charting.Drawings
{
    using System.Collections.Generic;
    using System.Drawing;
    using Markers.View.Charting.Panels;
    using Markers.View.Charting.Resources;

      
	public class GannFan : RectangleM
    {
        public GannFan(ChartPanel host, AnchorPoint startPoint)
            : base(host, startPoint)
        {
            DefaultCursor = ChartCursors.GannFan;
        }

        public override void Draw(System.Drawing.Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            ReleaseResources();

            DrawBase((point, point1, point2, point3) =>
                {
                    List<PointF> pointList = new List<PointF> { point, point1, point2, point3 };
                    //垂直
                    float y;
                    // The vertical goes up to the plot top when pointList[2] is at or above the
                    // origin on screen, otherwise down to the bottom. It ends at pointList[2].X.
                    if (pointList[2].Y <= pointList[3].Y)
                        y = Host.PlotRect.Top;
                    else
                        y = Host.PlotRect.Bottom;
                    PointF tempPoint = new PointF(pointList[2].X, y);
                    DrawLine(g, Pen, pointList[3], tempPoint);
                    //水平
                    float x;
                    // The horizontal runs to the right edge when the origin is at or left of
                    // pointList[0], otherwise to the left edge.
                    if (pointList[3].X <= pointList[0].X)
                        x = Host.PlotRect.Right;
                    else
                        x = Host.PlotRect.Left;
                    tempPoint = new PointF(x, pointList[3].Y);
                    DrawLine(g, Pen, pointList[3], tempPoint);
                    DrawLines(pointList, g, Pen);
                    DrawGripElement(g);
                });
        }

        public override void DrawHitTest(System.Drawing.Graphics g)
        {
            DrawBase((point, point1, point2, point3) =>
            {
                // The whole fan and its grips are drawn only while IsHitTested is set.
                if (IsHitTested)
                {
                    List<PointF> pointList = new List<PointF> { point, point1, point2, point3 };
                    //垂直
                    float y;
                    if (pointList[2].Y <= pointList[3].Y)
                        y = Host.PlotRect.Top;
                    else
                        y = Host.PlotRect.Bottom;
                    PointF tempPoint = new PointF(pointList[2].X, y);
                    DrawLine(g, HitTestPen, pointList[3], tempPoint);
                    //水平
                    float x;
                    if (pointList[3].X <= pointList[0].X)
                        x = Host.PlotRect.Right;
                    else
                        x = Host.PlotRect.Left;
                    tempPoint = new PointF(x, pointList[3].Y);
                    DrawLine(g, HitTestPen, pointList[3], tempPoint);
                    DrawLines(pointList, g, HitTestPen);
                    DrawGripElementHitTest(g);
                }
            });
        }

        public override void DrawGroupSelection(System.Drawing.Graphics g)
        {
            DrawBase((point, point1, point2, point3) =>
                {
                    List<PointF> pointList = new List<PointF> { point, point1, point2, point3 };
                    //垂直
                    float y;
                    if (pointList[2].Y <= pointList[3].Y)
                        y = Host.PlotRect.Top;
                    else
                        y = Host.PlotRect.Bottom;
                    PointF tempPoint = new PointF(pointList[2].X, y);
                    DrawLine(g, GroupSelectionPen, pointList[3], tempPoint);
                    //水平
                    float x;
                    if (pointList[3].X <= pointList[0].X)
                        x = Host.PlotRect.Right;
                    else
                        x = Host.PlotRect.Left;
                    tempPoint = new PointF(x, pointList[3].Y);
                    DrawLine(g, GroupSelectionPen, pointList[3], tempPoint);
                    DrawLines(pointList, g, GroupSelectionPen);
                    DrawGripElementGroupSelection(g);
                });
        }

        private void DrawLines(List<PointF> pointList, Graphics g, Pen drawPen)
        {
            // xDiff is the horizontal span from pointList[1] to pointList[2], and yDiff the
            // vertical span from pointList[0] to pointList[1]. Both keep their sign and pass
            // unchanged to GannPointCalc.
            float xDiff = pointList[2].X - pointList[1].X;
            float yDiff = pointList[1].Y - pointList[0].Y;
            float w;
            //获取 w
            if (xDiff <= 0)
                w = Host.PlotRect.Right - pointList[3].X;
            else
                w = -(pointList[3].X - Host.PlotRect.Left);

            DrawTopLine(pointList[3], g, drawPen, xDiff, yDiff, w, 0.25f);
            DrawTopLine(pointList[3], g, drawPen, xDiff, yDiff, w, 0.50f);
            DrawTopLine(pointList[3], g, drawPen, xDiff, yDiff, w, 0.75f);
            DrawTopLine(pointList[3], g, drawPen, xDiff, yDiff, w, 1.0f);

            DrawRightLine(pointList[3], g, drawPen, xDiff, yDiff, w, 0.25f);
            DrawRightLine(pointList[3], g, drawPen, xDiff, yDiff, w, 0.50f);
            DrawRightLine(pointList[3], g, drawPen, xDiff, yDiff, w, 0.75f);
        }

        /// <summary>
        /// Every ray starts at the origin; only its end point depends on GannPointCalc and the
        /// fraction.
        /// </summary>
        private void DrawTopLine(PointF point, Graphics g, Pen drawPen, float xDiff, float yDiff, float w, float percent)
        {
            PointF tempPoint = GannPointCalc.GetTopPoint(point, xDiff, yDiff, w, percent);
            DrawLine(g, drawPen, point, tempPoint);
        }

        private void DrawRightLine(PointF point, Graphics g, Pen drawPen, float xDiff, float yDiff, float w, float percent)
        {
            PointF tempPoint = GannPointCalc.GetRightPoint(point, xDiff, yDiff, w, percent);
            DrawLine(g, drawPen, point, tempPoint);
        }

        /// <summary>
        /// All fan lines from Draw, DrawHitTest and DrawGroupSelection pass through here with the
        /// caller's pen.
        /// </summary>
        private void DrawLine(Graphics g, Pen drawPen, PointF point1, PointF point2)
        {
            g.DrawLine(drawPen, point1, point2);
        }

        protected override void AddDrawElement()
        {
            if (AreaPath == null)
                return;

            DrawBase((point, point1, point2, point3) =>
                {
                    List<PointF> pointList = new List<PointF> { point, point1, point2, point3 };
                    // Fan lines are added only when ContainsDistinctPoints accepts the four
                    // points; the grips are added either way. Each line is closed as its own
                    // figure, so separate lines never connect.
                    if (ContainsDistinctPoints(pointList))
                    {
                        float y;
                        if (pointList[2].Y <= pointList[3].Y)
                            y = Host.PlotRect.Top;
                        else
                            y = Host.PlotRect.Bottom;
                        PointF tempPoint = new PointF(pointList[2].X, y);
                        AreaPath.AddLine(pointList[3], tempPoint);
                        AreaPath.CloseFigure();

                        float x;
                        if (pointList[3].X <= pointList[0].X)
                            x = Host.PlotRect.Right;
                        else
                            x = Host.PlotRect.Left;
                        tempPoint = new PointF(x, pointList[3].Y);
                        AreaPath.AddLine(pointList[3], tempPoint);
                        AreaPath.CloseFigure();

                        float xDiff = pointList[2].X - pointList[1].X;
                        float yDiff = pointList[1].Y - pointList[0].Y;


                        float w;

                        //获取 w
                        if (xDiff <= 0)
                            w = Host.PlotRect.Right - pointList[3].X;
                        else
                            w = -(pointList[3].X - Host.PlotRect.Left);

                        AddTopLine(pointList[3], xDiff, yDiff, w, 0.25f);
                        AddTopLine(pointList[3], xDiff, yDiff, w, 0.50f);
                        AddTopLine(pointList[3], xDiff, yDiff, w, 0.75f);
                        AddTopLine(pointList[3], xDiff, yDiff, w, 1.0f);

                        AddRightLine(pointList[3], xDiff, yDiff, w, 0.25f);
                        AddRightLine(pointList[3], xDiff, yDiff, w, 0.50f);
                        AddRightLine(pointList[3], xDiff, yDiff, w, 0.75f);
                    }

                });

            AddGripElement();
        }

        private void AddTopLine(PointF point, float xDiff, float yDiff, float w, float percent)
        {
            PointF tempPoint = GannPointCalc.GetTopPoint(point, xDiff, yDiff, w, percent);
            AreaPath.AddLine(point, tempPoint);
            AreaPath.CloseFigure();
        }

        /// <summary>
        /// Mirrors DrawRightLine, adding the ray to the hit area as a closed figure.
        /// </summary>
        private void AddRightLine(PointF point, float xDiff, float yDiff, float w, float percent)
        {
            PointF tempPoint = GannPointCalc.GetRightPoint(point, xDiff, yDiff, w, percent);
            AreaPath.AddLine(point, tempPoint);
            AreaPath.CloseFigure();
        }
    }
}
