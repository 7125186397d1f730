/*
 * Draws three rays from the first anchor to the plot edge on the side of the second anchor, with
 * slopes 0.382, 0.5 and 0.618 of the anchor line's slope. GetPoints computes the ray ends for the
 * three draw passes. AddDrawElement repeats that computation inline to add the rays to AreaPath,
 * each as its own figure so they are not joined.
 */
using System.Drawing;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Resources;
using Markers.View.Charting.Panels;
using Markers.Persistency;
using System.Windows.Media;

namespace Markers.View.Charting.Drawings {
  class FibonacciFan : BaseLine {
    public FibonacciFan(ChartPanel host, AnchorPoint startPoint)
      : base(host, startPoint) {
      DefaultCursor = ChartCursors.FibonacciFan;
    }

    public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated) {
      ReleaseResources();

      DrawBase((point1, point2) => {
        if (IsSelected)
          g.DrawLine(Pen, point1, point2);

        DrawGripElement(g);

        PointF[] endPoints = GetPoints(point1, point2);

        foreach (var endPoint in endPoints) {
          g.DrawLine(Pen, point1, endPoint);
        }
      });
    }

    public override void DrawHitTest(Graphics g) {
      DrawBase((point1, point2) => {
        if (IsSelected && IsHitTested)
          g.DrawLine(HitTestPen, point1, point2);

        DrawGripElementHitTest(g);

        PointF[] endPoints = GetPoints(point1, point2);

        foreach (var endPoint in endPoints) {
          if (IsHitTested)
            g.DrawLine(HitTestPen, point1, endPoint);
        }
      });
    }

    public override void DrawGroupSelection(Graphics g) {
      DrawBase((point1, point2) => {
        if (IsSelected)
          g.DrawLine(GroupSelectionPen, point1, point2);

        DrawGripElementGroupSelection(g);

        PointF[] endPoints = GetPoints(point1, point2);

        foreach (var endPoint in endPoints) {
          g.DrawLine(GroupSelectionPen, point1, endPoint);
        }
      });
    }

    /// <summary>
    /// diffY is positive when the second anchor is higher on screen. x is the horizontal distance
    /// from anchor 1 to the right edge when dragging right, or to the left edge otherwise. y is the
    /// anchor line's rise over that distance.
    /// </summary>
    private PointF[] GetPoints(PointF point1, PointF point2) {
      float diffY = point1.Y - point2.Y;
      float diffX = point2.X - point1.X;

      float x;
      if (diffX > 0)
        x = Host.PlotRect.Right - point1.X;
      else
        x = point1.X - Host.PlotRect.Left;

      float y = 0;
      if (diffX != 0)
        y = diffY * (x / diffX);

      PointF[] endPoints = new PointF[3];

      // Example: anchor 1 at (100,300), anchor 2 at (200,200) and a right edge of 500 give x = 400
      // and y = 400, so the ends are (500,147.2), (500,100) and (500,52.8).
      if (diffX > 0) {
        endPoints[0] = new PointF(point1.X + x, point1.Y - y * .382f);
        endPoints[1] = new PointF(point1.X + x, point1.Y - y * .5f);
        endPoints[2] = new PointF(point1.X + x, point1.Y - y * .618f);
      } else if (diffX == 0) {
        if (point1.Y > point2.Y) {
          endPoints[0] = new PointF(point1.X, Host.PlotRect.Top);
          endPoints[1] = new PointF(point1.X, Host.PlotRect.Top);
          endPoints[2] = new PointF(point1.X, Host.PlotRect.Top);
        } else {
          endPoints[0] = new PointF(point1.X, Host.PlotRect.Bottom);
          endPoints[1] = new PointF(point1.X, Host.PlotRect.Bottom);
          endPoints[2] = new PointF(point1.X, Host.PlotRect.Bottom);
        }
      } else {
        endPoints[0] = new PointF(point1.X - x, point1.Y + y * .382f);
        endPoints[1] = new PointF(point1.X - x, point1.Y + y * .5f);
        endPoints[2] = new PointF(point1.X - x, point1.Y + y * .618f);
      }

      return endPoints;
    }

    protected override void AddDrawElement() {
      if (AreaPath != null) {
        DrawBase((point1, point2) => {
          if (IsSelected) {
            AreaPath.AddLine(point1, point2);
            AreaPath.CloseFigure();
          }

          float diffY = point1.Y - point2.Y;
          float diffX = point2.X - point1.X;

          float x;
          if (diffX > 0)
            x = Host.PlotRect.Right - point1.X;
          else
            x = point1.X - Host.PlotRect.Left;

          float y = 0;
          if (diffX != 0)
            y = diffY * (x / diffX);

          PointF[] endPoints = new PointF[3];

          if (diffX > 0) {
            endPoints[0] = new PointF(point1.X + x, point1.Y - y * .382f);
            endPoints[1] = new PointF(point1.X + x, point1.Y - y * .5f);
            endPoints[2] = new PointF(point1.X + x, point1.Y - y * .618f);
          } else if (diffX == 0) {
            if (point1.Y > point2.Y) {
              endPoints[0] = new PointF(point1.X, Host.PlotRect.Top);
              endPoints[1] = new PointF(point1.X, Host.PlotRect.Top);
              endPoints[2] = new PointF(point1.X, Host.PlotRect.Top);
            } else {
              endPoints[0] = new PointF(point1.X, Host.PlotRect.Bottom);
              endPoints[1] = new PointF(point1.X, Host.PlotRect.Bottom);
              endPoints[2] = new PointF(point1.X, Host.PlotRect.Bottom);
            }
          } else {
            endPoints[0] = new PointF(point1.X - x, point1.Y + y * .382f);
            endPoints[1] = new PointF(point1.X - x, point1.Y + y * .5f);
            endPoints[2] = new PointF(point1.X - x, point1.Y + y * .618f);
          }

          foreach (var endPoint in endPoints) {
            AreaPath.AddLine(point1, endPoint);
            AreaPath.CloseFigure();
          }
          AddGripElement();
        });
      }
    }
  }
}
