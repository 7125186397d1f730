/*
 * Draws a three-anchor extension made of the two legs from anchor 1 to anchor 2 to anchor 3, a 0%
 * line at anchor 3, a 100% line offset by the first leg's move, and one line per PercentList entry
 * projected from anchor 3. It reuses the inherited PercentList, RightX, DrawPercent and
 * persistence. It overrides GetRightX and adds a three-point DrawBase, which every draw pass and
 * AddDrawElement call.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using Markers.Compatibility.Charting;
using Markers.Persistency;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Resources;
using Markers.View.Charting.UserControls;
using Markers.View.Charting.Panels;
using System.Windows;

namespace Markers.View.Charting.Drawings {
  public class FibonacciExtension : Fibonacci {
    public FibonacciExtension(ChartPanel host, AnchorPoint startPoint)
      : base(host, startPoint) {
      // Adds a third anchor at the start point and requires three anchors for this drawing.
      points.Add(new AnchorPoint(startPoint.X, startPoint.Y));
      requiredAnchorPoints = 3;
      DefaultCursor = ChartCursors.FibonacciExtension;
    }

    public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated) {
      ReleaseResources();
      RightX = GetRightX(IsRightExtension);

      DrawBase((point1, point2, point3) => {
        DrawLines(g, Pen, point1, point2, point3);
        DrawGripElement(g);
      });
    }

    public override void DrawHitTest(Graphics g) {
      RightX = GetRightX(IsRightExtension);

      DrawBase((point1, point2, point3) => {
        if (IsHitTested) {
          DrawLines(g, HitTestPen, point1, point2, point3);
        }

        DrawGripElementHitTest(g);
      });
    }

    public override void DrawGroupSelection(Graphics g) {
      RightX = GetRightX(IsRightExtension);

      DrawBase((point1, point2, point3) => {
        DrawLines(g, GroupSelectionPen, point1, point2, point3);
        DrawGripElementGroupSelection(g);
      });
    }

    private void DrawLines(Graphics g, Pen drawPen, PointF point1, PointF point2, PointF point3) {
      float left = Math.Min(point1.X, point2.X);
      left = Math.Min(left, point3.X);

      if (left > Host.PlotRect.Right)
        return;

      PointF p1, p2;

      g.DrawLine(drawPen, point1, point2);
      g.DrawLine(drawPen, point2, point3);

      // delta is a pixel offset (anchor 1 minus anchor 3 on screen); subtracting it moves a level
      // measured from anchor 1 so that it starts at anchor 3.
      float delta = point1.Y - point3.Y;
      p1 = new PointF(left, point3.Y);
      p2 = new PointF(RightX, point3.Y);
      g.DrawLine(drawPen, p1, p2);
      DrawPercent(g, 0, point3, Pen == drawPen);

      // The 100% line is anchor 2 shifted by delta, so the first leg's move is repeated from
      // anchor 3.
      p1 = new PointF(left, point2.Y - delta);
      p2 = new PointF(RightX, point2.Y - delta);
      g.DrawLine(drawPen, p1, p2);
      DrawPercent(g, 1, new PointF(left, point2.Y - delta), Pen == drawPen);

      float valueDelta = points[0].Y - points[1].Y;

      Pen dashedPen = null;
      if (drawPen == Pen)
        dashedPen = new Pen(drawPen.Brush, drawPen.Width) { DashStyle = DashStyle.Dash };

      foreach (var percent in PercentList) {
        // The level value is measured from anchor 1 in price units, and the viewport check adds
        // anchor 3 minus anchor 1 to test the projected value. Example: anchors 100, 120 and 110
        // give valueDelta -20; level 1.618 gives 132.36 and is tested as 142.36 = 110 + 1.618 ×
        // 20.
        float y = (float)(points[0].Y - valueDelta * percent);

        if (IsInSecondaryViewport(y + (points[2].Y - points[0].Y))) {
          float pixelY = Host.Adjust(new AnchorPoint(new DateTime(), y)).Y;

          if (dashedPen != null) {
            // pixelY - delta places the level relative to anchor 3 on screen.
            p1 = new PointF(left, pixelY - delta);
            p2 = new PointF(RightX, pixelY - delta);
            g.DrawLine(dashedPen, p1, p2);
            DrawPercent(g, percent, new PointF(left, pixelY - delta), Pen == drawPen);
          } else {
            g.DrawLine(drawPen, new PointF(left, pixelY - delta), new PointF(RightX, pixelY - delta));
          }
        }
      }
    }

    /// <summary>
    /// Calls action with all three anchors converted to pixels, or does nothing if any anchor's X
    /// fails IsAnchorable.
    /// </summary>
    protected void DrawBase(Action<PointF, PointF, PointF> action) {
      if (points.Any(d => !IsAnchorable(d.X)))
        return;

      var point1 = Host.Adjust(points[0]);
      var point2 = Host.Adjust(points[1]);
      var point3 = Host.Adjust(points[2]);
      action(point1, point2, point3);
    }

    protected override void AddDrawElement() {
      if (AreaPath != null) {
        DrawBase((point1, point2, point3) => {
          AddLines(point1, point2, point3);
          AddGripElement();
        });
      }
    }

    private void AddLines(PointF point1, PointF point2, PointF point3) {
      float left = Math.Min(point1.X, point2.X);
      left = Math.Min(left, point3.X);

      if (left > Host.PlotRect.Right)
        return;

      PointF p1, p2;

      p1 = point1;
      p2 = point2;
      AreaPath.AddLine(p1, p2);
      AreaPath.CloseFigure();

      p1 = point2;
      p2 = point3;
      AreaPath.AddLine(p1, p2);
      AreaPath.CloseFigure();

      float delta = point1.Y - point3.Y;
      p1 = new PointF(left, point3.Y);
      p2 = new PointF(RightX, point3.Y);
      AreaPath.AddLine(p1, p2);
      AreaPath.CloseFigure();

      p1 = new PointF(left, point2.Y - delta);
      p2 = new PointF(RightX, point2.Y - delta);
      AreaPath.AddLine(p1, p2);
      AreaPath.CloseFigure();

      float valueDelta = points[0].Y - points[1].Y;
      foreach (var percent in PercentList) {
        float y = (float)(points[0].Y - valueDelta * percent);

        if (IsInSecondaryViewport(y + (points[2].Y - points[0].Y))) {
          float pixelY = Host.Adjust(new AnchorPoint(new DateTime(), y)).Y;

          AreaPath.AddLine(new PointF(left, pixelY - delta), new PointF(RightX, pixelY - delta));
        }
      }
      AddGripElement();
    }

    /// <summary>
    /// In extension mode lines end at the plot edge; otherwise they end at the rightmost of anchors
    /// 2 and 3. The points.Count &lt; 3 check matters because the base constructor can set
    /// IsRightExtension, whose callback calls this override before this constructor has added the
    /// third anchor.
    /// </summary>
    protected override float GetRightX(bool isRightExtension) {
      float rightX;
      if (isRightExtension || points.Count < 3)
        rightX = Host.PlotRect.Right;
      else {
        PointF p2 = Host.Adjust(points[1]);
        PointF p3 = Host.Adjust(points[2]);

        if (p2.X > p3.X)
          rightX = p2.X;
        else
          rightX = p3.X;
      }
      return rightX;
    }
  }
}
