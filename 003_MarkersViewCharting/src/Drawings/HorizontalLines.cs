/*
 * Draws eight horizontal lines from the anchor to the plot's right edge, at values derived from
 * the anchor's Y. GetParams picks a power-of-ten divisor for that Y and takes the square root of
 * the scaled value. Each line adds 0.125 to 1.0, in steps of 0.125, to that root, squares it and
 * scales it back. The three drawing passes use GetParams, while AddDrawElement repeats the
 * calculation inline for AreaPath; lines outside the secondary viewport are skipped.
 */
using System.Drawing;
using System.Windows;
using Markers.View.Charting.Drawings;
using Markers.View.Charting.Resources;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using System.Linq;

namespace Markers.View.Charting.Drawings
{
    public class HorizontalLines : SingleClickDrawing
    {
        public HorizontalLines(ChartPanel host, AnchorPoint startPoint)
            : base(host, startPoint, ChartCursors.HorizontalLines)
        {
        }
        #region Draw

        protected virtual void DrawBase(System.Action action)
        {
            // A point outside the anchorable range stops every pass.
            if (points.Any(d => !IsAnchorable(d.X)))
            {
                return;
            }

            action();
        }

        public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            base.Draw(g, reason);
            DrawBase(() =>
            {
                float osszo = 0;
                float value = 0;
                float d = 0;

                GetParams(out osszo, out value, out d);

                for (int i = 0; i < 8; i++)
                {
                    // Example: anchor Y 50 gives divisor 10 and a root of about 2.236. The first
                    // line is (2.236 + 0.125) squared times 10, about 55.7, and the eighth, with d
                    // 1.0, is 3.236 squared times 10, about 104.7.
                    var y = (float)(System.Math.Pow((value + d), 2) * osszo);

                    // The line starts at the anchor's X, mapped to the screen together with the
                    // computed value, and ends at the plot's right edge.
                    var tmpoint = new AnchorPoint(points[0].X, y);
                    // A value off the secondary viewport draws nothing, but d still advances, so
                    // the later steps keep their spacing.
                    if (IsInSecondaryViewport(tmpoint.Y))
                    {
                        var tmp = Host.Adjust(tmpoint);
                        var right = new PointF(Host.PlotRect.Right, tmp.Y);
                        g.DrawLine(Pen, tmp, right);
                    }

                    d += 0.125f;
                }
            });
        }

        /// <summary>
        /// Draw this dow DrawElement object when hit test is on.
        /// </summary>
        /// <param name="g"></param>
        public override void DrawHitTest(Graphics g)
        {
            DrawBase(() =>
            {
                float osszo = 0;
                float value = 0;
                float d = 0;

                GetParams(out osszo, out value, out d);

                for (int i = 0; i < 8; i++)
                {
                    var y = (float)(System.Math.Pow((value + d), 2) * osszo);

                    var tmpoint = new AnchorPoint(points[0].X, y);
                    if (IsInSecondaryViewport(tmpoint.Y))
                    {

                        var tmp = Host.Adjust(tmpoint);
                        var right = new PointF(Host.PlotRect.Right, tmp.Y);

                        if (IsHitTested)
                        {
                            g.DrawLine(HitTestPen, tmp, right);
                        }
                    }
                    d += 0.125f;
                }
            });
        }

        /// <summary>
        /// Draw this dow DrawElement object when group selection is on
        /// </summary>
        /// <param name="g"></param>
        public override void DrawGroupSelection(Graphics g)
        {
            DrawBase(() =>
            {
                float osszo = 0;
                float value = 0;
                float d = 0;

                GetParams(out osszo, out value, out d);

                for (int i = 0; i < 8; i++)
                {
                    var y = (float)(System.Math.Pow((value + d), 2) * osszo);

                    var tmpoint = new AnchorPoint(points[0].X, y);
                    if (IsInSecondaryViewport(tmpoint.Y))
                    {
                        var tmp = Host.Adjust(tmpoint);
                        var right = new PointF(Host.PlotRect.Right, tmp.Y);
                        g.DrawLine(GroupSelectionPen, tmp, right);
                    }

                    d += 0.125f;
                }
            });
        }


        #region Helper
        /// <summary>
        /// The ranges include their upper bound. Y above 10 up to 100 gives 10, above 100 up to
        /// 1000 gives 100, above 1000 up to 10000 gives 1000, anything higher 10000, and 10 or less
        /// keeps 1. So Y 100 uses divisor 10 and root about 3.162. The returned d of 0.125 is the
        /// first step and replaces the caller's 0.
        /// </summary>
        private void GetParams(out float oszto,out float value,out float d)
        {
            d = 0.125f;
            oszto = 1;
            // calculate osszo range
            if (points[0].Y > 10 && points[0].Y <= 100)
            {
                oszto = 10;
            }
            else if (points[0].Y > 100 && points[0].Y <= 1000)
            {
                oszto = 100;
            }
            else if (points[0].Y > 1000 && points[0].Y <= 10000)
            {
                oszto = 1000;
            }
            else if (points[0].Y > 10000)
            {
                oszto = 10000;
            }

            // calculate the value what will be multiplicated by d
            value = (float)System.Math.Sqrt(points[0].Y / oszto);
        }

        #endregion


        protected override void AddDrawElement()
        {
            if (AreaPath == null)
            {
                return;
            }

            DrawBase(() =>
            {
                // Repeats the divisor, root and step calculation of GetParams inline for the
                // AreaPath build.
                var d = 0.125f;
                float oszto = 1;
                // calculate osszo range
                if (points[0].Y > 10 && points[0].Y <= 100)
                {
                    oszto = 10;
                }
                else if (points[0].Y > 100 && points[0].Y <= 1000)
                {
                    oszto = 100;
                }
                else if (points[0].Y > 1000 && points[0].Y <= 10000)
                {
                    oszto = 1000;
                }
                else if (points[0].Y > 10000)
                {
                    oszto = 10000;
                }

                // calculate the value what will be multiplicated by d
                var value = (float)System.Math.Sqrt(points[0].Y / oszto);

                for (int i = 0; i < 8; i++)
                {
                    var y = (float)(System.Math.Pow((value + d), 2) * oszto);

                    var tmpoint = new AnchorPoint(points[0].X, y);
                    if (IsInSecondaryViewport(tmpoint.Y))
                    {
                        var tmp = Host.Adjust(tmpoint);
                        var right = new PointF(Host.PlotRect.Right, tmp.Y);

                        AreaPath.AddLine(tmp, right);
                        // Closing each figure keeps the eight segments separate in the path.
                        AreaPath.CloseFigure();
                    }
                    d += 0.125f;
                }
            });
        }
        #endregion
        public override void Resize(AnchorPoint ap)
        {
        }
    }
}
