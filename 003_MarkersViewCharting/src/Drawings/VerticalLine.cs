/*
 * Draws a vertical line at the single anchor's adjusted X, spanning the full height of the plot
 * rectangle. The anchor's Y does not affect the line, and Resize does nothing because one anchor
 * defines it.
 */
using System;
using System.Drawing;
using System.Linq;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;
using Pen = System.Drawing.Pen;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;

namespace Markers.View.Charting.Drawings
{
	public class VerticalLine : SingleClickDrawing
	{
		public VerticalLine(ChartPanel host, AnchorPoint startPoint)
			: base(host, startPoint, ChartCursors.VerticalLine)
		{
		}

		/// <summary>
		/// The callback runs only when every anchor's X is anchorable, and it receives the first
		/// anchor adjusted to screen coordinates.
		/// </summary>
		protected virtual void DrawBase(Action<PointF> action)
		{
			if (points.Any(d => !IsAnchorable(d.X)))
			{
				return;
			}

			// convert recorded values to physical Y values
			var p = Host.Adjust(points[0]);
			action(p);
		}

		#region ChartDrawing Members

		public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
		{
			base.Draw(g, reason);
			DrawBase((point) =>
			{
				PointF point1, point2;
				GetPoints(point, out point1, out point2);
				g.DrawLine(Pen, point1, point2);
			});
		}

		public override void DrawHitTest(Graphics g)
		{
			DrawBase((point) =>
			{
				PointF point1, point2;
				GetPoints(point, out point1, out point2);
				// The hit-test pass draws nothing unless IsHitTested is set.
				if (IsHitTested)
				{
					g.DrawLine(HitTestPen, point1, point2);
				}
			});
		}

		public override void DrawGroupSelection(Graphics g)
		{
			DrawBase((point) =>
			{
				PointF point1, point2;
				GetPoints(point, out point1, out point2);
				g.DrawLine(GroupSelectionPen, point1, point2);
			});
		}

		/// <summary>
		/// Top and bottom are read from the current plot rectangle, so the line follows a resized
		/// plot area on the next draw.
		/// </summary>
		private void GetPoints(PointF point, out PointF point1, out PointF point2)
		{
			var top = Host.PlotRect.Top;
			var bottom = Host.PlotRect.Bottom;
			point1 = new PointF(point.X, top);
			point2 = new PointF(point.X, bottom);
		}

		protected override void AddDrawElement()
		{
			// The area path gets the same top-to-bottom segment, but only when the path exists.
			if (AreaPath != null)
			{
				DrawBase((point) =>
				{
					var top = Host.PlotRect.Top;
					var bottom = Host.PlotRect.Bottom;
					var point1 = new PointF(point.X, top);
					var point2 = new PointF(point.X, bottom);
					AreaPath.AddLine(point1, point2);
				});
			}
		}

		public override void Resize(AnchorPoint ap)
		{
		}

		#endregion
	}
}
