/*
 * Draws three half-circle arcs centred on the second anchor, with radii 0.382, 0.5 and 0.618 times
 * the pixel distance between the two anchors. Draw, DrawHitTest and DrawGroupSelection run the
 * same loop over GetRectangle with different pens, and AddDrawElement adds the same arcs to
 * AreaPath.
 */
using System;
using System.Drawing;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Resources;
using Markers.View.Charting.Panels;
using Markers.Persistency;
using System.Windows.Media;

namespace Markers.View.Charting.Drawings {
  public class FibonacciArcs : BaseLine {
    public FibonacciArcs(ChartPanel host, AnchorPoint startPoint)
      : base(host, startPoint) {
      DefaultCursor = ChartCursors.FibonacciArcs;
    }

    public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated) {
      ReleaseResources();

      DrawBase((point1, point2) => {
        if (IsSelected)
          g.DrawLine(Pen, point1, point2);

        // Pixel distance between the anchors. Example: anchors 30 px apart horizontally and 40 px
        // vertically give 50, so the radii are 19.1, 25 and 30.9.
        float x = (float)Math.Sqrt(Math.Pow(point1.X - point2.X, 2) + Math.Pow(point1.Y - point2.Y, 2));
        float h = 0;

        for (int i = 0; i < 3; i++) {
          var rectangle = GetRectangle(point2, i, x, h);

          // Zero-size rectangles, which occur when the anchors coincide on screen, are skipped.
          if (rectangle.Width != 0 && rectangle.Height != 0) {
            // GDI+ measures angles clockwise from the positive X axis, so start 180 with sweep 180
            // draws the upper half. The arcs therefore open upward when the first anchor is above
            // the second on screen, and downward otherwise.
            if (point1.Y < point2.Y)
              g.DrawArc(Pen, rectangle, 180, 180);
            else
              g.DrawArc(Pen, rectangle, 0, 180);
          }
        }

        DrawGripElement(g);
      });
    }

    public override void DrawHitTest(Graphics g) {
      DrawBase((point1, point2) => {
        if (IsSelected && IsHitTested)
          g.DrawLine(HitTestPen, point1, point2);

        float x = (float)Math.Sqrt(Math.Pow(point1.X - point2.X, 2) + Math.Pow(point1.Y - point2.Y, 2));
        float h = 0;

        for (int i = 0; i < 3; i++) {
          var rectangle = GetRectangle(point2, i, x, h);

          if (rectangle.Width != 0 && rectangle.Height != 0) {
            if (point1.Y < point2.Y) {
              if (IsHitTested)
                g.DrawArc(HitTestPen, rectangle, 180, 180);
            } else if (IsHitTested)
              g.DrawArc(HitTestPen, rectangle, 0, 180);
          }
        }

        DrawGripElementHitTest(g);
      });
    }

    public override void DrawGroupSelection(Graphics g) {
      DrawBase((point1, point2) => {
        if (IsSelected)
          g.DrawLine(GroupSelectionPen, point1, point2);

        float x = (float)Math.Sqrt(Math.Pow(point1.X - point2.X, 2) + Math.Pow(point1.Y - point2.Y, 2));
        float h = 0;

        for (int i = 0; i < 3; i++) {
          var rectangle = GetRectangle(point2, i, x, h);

          if (rectangle.Width != 0 && rectangle.Height != 0) {
            if (point1.Y < point2.Y)
              g.DrawArc(GroupSelectionPen, rectangle, 180, 180);
            else
              g.DrawArc(GroupSelectionPen, rectangle, 0, 180);
          }
        }

        DrawGripElementGroupSelection(g);
      });
    }

    /// <summary>
    /// Returns the bounding square, of side 2h, for a circle centred on point2. The h passed in is
    /// overwritten by the ratio chosen by i, so the caller's value has no effect.
    /// </summary>
    private RectangleF GetRectangle(PointF point2, int i, float x, float h) {
      switch (i) {
        case 0:
          h = x * .382f;
          break;
        case 1:
          h = x * .5f;
          break;
        case 2:
          h = x * .618f;
          break;
      }

      return new RectangleF(point2.X - h, point2.Y - h, 2 * h, 2 * h);
    }

    /// <summary>
    /// Repeats GetRectangle's ratios inline to add the same arcs to AreaPath.
    /// </summary>
    protected override void AddDrawElement() {
      DrawBase((point1, point2) => {
        float x = (float)Math.Sqrt(Math.Pow(point1.X - point2.X, 2) + Math.Pow(point1.Y - point2.Y, 2));

        if (IsSelected)
          AreaPath.AddLine(point1, point2);

        float h = 0;
        for (int i = 0; i < 3; i++) {
          switch (i) {
            case 0:
              h = x * .382f;
              break;
            case 1:
              h = x * .5f;
              break;
            case 2:
              h = x * .618f;
              break;
          }

          RectangleF rectangle = new RectangleF(point2.X - h, point2.Y - h, 2 * h, 2 * h);

          if (rectangle.Width != 0 && rectangle.Height != 0) {
            if (point1.Y < point2.Y)
              AreaPath.AddArc(rectangle, 180, 180);
            else
              AreaPath.AddArc(rectangle, 0, 180);
          }
        }
      });
      AddGripElement();
    }
  }
}
