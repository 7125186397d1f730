/*
 * Draws a base segment between two anchors plus 16 horizontal level lines whose price values grow
 * geometrically from the first anchor's Y. The step ratio is the anchors' Y ratio square-rooted
 * SquareRootLevel times. Changing SquareRootLevel hands the new value to the host for the
 * drawing's group and redraws the whole chart. Each mode repeats the same calculation inside a
 * DrawBase callback and differs only in its pen or path target.
 */
namespace Markers.View.Charting.Drawings
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using View.Charting.Resources;
    using Point = System.Drawing.Point;
    using View.Charting.Panels;
	
    public class HVTA : BaseLine
    {
        /// <summary>
        /// Defaults to 4. Four square roots give a 16th root, which makes the sixteenth level line
        /// land on the second anchor's value.
        /// </summary>
        public static readonly DependencyProperty SquareRootLevelProperty = DependencyProperty.Register(
            "SquareRootLevel", typeof(int), typeof(HVTA), new UIPropertyMetadata(4, OnSquareRootLevelProperty));
        public int SquareRootLevel
        {
            get { return (int)this.GetValue(SquareRootLevelProperty); }
            set { this.SetValue(SquareRootLevelProperty, value); }
        }
        private static void OnSquareRootLevelProperty(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as HVTA).OnSquareRootLevelChanged((int)e.NewValue);
        }
        private void OnSquareRootLevelChanged(int value)
        {
            // Passes the value and this drawing to the host for its group, then redraws every
            // drawing so the new step ratio shows.
            this.Host.SetSquareRootLevelOnGroup(value, this);
            this.Host.DrawAll(UpdateReason.PlotAreaInvalidated);
        }
        public HVTA(ChartPanel host, AnchorPoint startPoint)
          : base(host, startPoint)
        {
            this.DefaultCursor = ChartCursors.HVTA;
        }
        public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            this.ReleaseResources();

            // The callback parameters are named in swapped order, so point1 here is the screen
            // position of the second anchor and point2 that of the first. Neither the segment nor
            // Math.Min depends on that order.
            this.DrawBase((point2, point1) =>
            {
                g.DrawLine(this.Pen, point1, point2);

                // Example with SquareRootLevel 4: anchors at 100 and 200 give a ratio of 2, and
                // four square roots give 2^(1/16) ≈ 1.0443. The levels then run 104.4, 109.1 and
                // so on up to 200 on the sixteenth line. With level 2 the step is 2^(1/4), and the
                // 16 lines reach 100 × 2^4 = 1600.
                float change = this.points[1].Y / this.points[0].Y;
                // A SquareRootLevel of zero or less skips this loop, so each line multiplies by
                // the full anchor ratio.
                for (int j = 0; j < this.SquareRootLevel; j++)
                {
                    change = (float)Math.Sqrt(change);
                }

                // The first level is one step away from the first anchor's value, not the anchor
                // value itself.
                float yv = change * this.points[0].Y;

                // Level lines start at the left end of the segment and run to the plot's right
                // edge.
                float left = Math.Min(point1.X, point2.X);
                for (int i = 0; i < 16; i++)
                {
                    float yh = this.Host.Adjust(new AnchorPoint(DateTime.MinValue, yv)).Y;

                    PointF p1 = new PointF(left, yh);
                    PointF p2 = new PointF(this.Host.PlotRect.Right, yh);

                    g.DrawLine(this.Pen, p1, p2);

                    yv *= change;
                }

            });
            this.DrawGripElement(g);

        }
        public override void DrawHitTest(Graphics g)
        {
            this.DrawBase((point2, point1) =>
            {
                // The segment and level lines are drawn only when IsHitTested is set. The grip hit
                // test after the callback always runs.
                if (this.IsHitTested)
                {
                    g.DrawLine(this.HitTestPen, point1, point2);
                }

                float change = this.points[1].Y / this.points[0].Y;
                for (int j = 0; j < this.SquareRootLevel; j++)
                {
                    change = (float)Math.Sqrt(change);
                }

                float yv = change * this.points[0].Y;

                float left = Math.Min(point1.X, point2.X);
                for (int i = 0; i < 16; i++)
                {
                    float yh = this.Host.Adjust(new AnchorPoint(DateTime.MinValue, yv)).Y;

                    PointF p1 = new PointF(left, yh);
                    PointF p2 = new PointF(this.Host.PlotRect.Right, yh);

                    if (this.IsHitTested)
                    {
                        g.DrawLine(this.HitTestPen, p1, p2);
                    }

                    yv *= change;
                }

            });
            this.DrawGripElementHitTest(g);

        }
        public override void DrawGroupSelection(Graphics g)
        {
            this.DrawBase((PointF point2, PointF point1) =>
            {
                g.DrawLine(this.GroupSelectionPen, point1, point2);

                // Same step calculation as Draw, so the group-selection outline matches the
                // visible levels line for line.
                float change = this.points[1].Y / this.points[0].Y;
                for (int j = 0; j < this.SquareRootLevel; j++)
                {
                    change = (float)Math.Sqrt(change);
                }

                float yv = change * this.points[0].Y;

                float left = Math.Min(point1.X, point2.X);
                for (int i = 0; i < 16; i++)
                {
                    float yh = this.Host.Adjust(new AnchorPoint(DateTime.MinValue, yv)).Y;

                    PointF p1 = new PointF(left, yh);
                    PointF p2 = new PointF(this.Host.PlotRect.Right, yh);

                    g.DrawLine(this.GroupSelectionPen, p1, p2);

                    yv *= change;
                }

            });
            this.DrawGripElementGroupSelection(g);
        }

        protected override void AddDrawElement()
        {
            if (this.AreaPath != null)
            {
                this.DrawBase((point2, point1) =>
                {
                    if (this.ContainsDistinctPoints(new List<PointF> { point1, point2 }))
                    {
                        this.AreaPath.AddLine(point1, point2);
                        // Closing each line as its own figure keeps the hit-area path from linking
                        // the segment and the level lines together.
                        this.AreaPath.CloseFigure();

                        float change = this.points[1].Y / this.points[0].Y;
                        for (int j = 0; j < this.SquareRootLevel; j++)
                        {
                            change = (float)Math.Sqrt(change);
                        }

                        float yv = change * this.points[0].Y;

                        float left = Math.Min(point1.X, point2.X);
                        for (int i = 0; i < 16; i++)
                        {
                            float yh = this.Host.Adjust(new AnchorPoint(DateTime.MinValue, yv)).Y;

                            PointF p1 = new PointF(left, yh);
                            PointF p2 = new PointF(this.Host.PlotRect.Right, yh);

                            this.AreaPath.AddLine(p1, p2);
                            this.AreaPath.CloseFigure();

                            yv *= change;
                        }
                    }
                });
                this.AddGripElement();
            }
        }
	}
}
