/*
 * Draws a trend line from the first anchor towards the plot edge, with end points computed by
 * GannPointCalc from the two anchors. The fast type adds two more rays, and the true type also
 * shows the plain anchor segment while selected. GetParams turns the anchor pair into direction
 * values and an end point. The painted, hit-test and group-selection passes share that geometry
 * and differ only in the pen, and AddDrawElement repeats it into the area path.
 */
using System.Drawing;
using System.Windows;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;
using Pen = System.Drawing.Pen;
using PointF = System.Drawing.PointF;

namespace Markers.View.Charting.Drawings
{
	public class Trendline : BaseLine
	{
		/// <summary>
		/// Set once in the constructor. It picks the cursor and decides which extra lines every
		/// drawing pass and AddDrawElement add.
		/// </summary>
		internal readonly TrendLineType trendLineType;

		public Trendline(ChartPanel host, AnchorPoint startPoint, TrendLineType trendLineType)
			: base(host, startPoint)
		{
			this.trendLineType = trendLineType;
			// Only True and Fast assign a cursor; any other value keeps whatever DefaultCursor
			// already holds.
			switch (trendLineType)
			{
				case TrendLineType.True:
					DefaultCursor = ChartCursors.TrueTrendLine;
					break;
				case TrendLineType.Fast:
					DefaultCursor = ChartCursors.FastTrendLines;
					break;
			}
		}

		#region Drawing and hit testing

		public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
		{
			ReleaseResources();
			DrawBase((point1, point2) =>
			{
				PointF point;
				float xDiff, yDiff, w;
				GetParams(point2, point1, out xDiff, out yDiff, out w, out point);
				DrawLine(g, Pen, point1, point);

				// The two extra rays use GetTopPoint with factors 0.5 and 1. They are skipped for
				// a vertical pair, where xDiff is zero.
				if (trendLineType == TrendLineType.Fast)
				{
					if (xDiff != 0)
					{
						point = GannPointCalc.GetTopPoint(point1, xDiff, yDiff, w, 0.5f);
						DrawLine(g, Pen, point1, point);

						point = GannPointCalc.GetTopPoint(point1, xDiff, yDiff, w, 1);
						DrawLine(g, Pen, point1, point);
					}
				}
				else if (trendLineType == TrendLineType.True)
				{
					// The true type shows the segment between the two anchors only while selected.
					if (IsSelected)
					{
						DrawLine(g, Pen, point1, point2);
					}
				}
				DrawGripElement(g);
			});
		}

		public override void DrawHitTest(Graphics g)
		{
			DrawBase((point1, point2) =>
			{
				PointF point;
				float xDiff, yDiff, w;
				GetParams(point2, point1, out xDiff, out yDiff, out w, out point);
				DrawLine(g, HitTestPen, point1, point);

				if (trendLineType == TrendLineType.Fast)
				{
					if (xDiff != 0)
					{
						point = GannPointCalc.GetTopPoint(point1, xDiff, yDiff, w, 0.5f);
						DrawLine(g, HitTestPen, point1, point);

						point = GannPointCalc.GetTopPoint(point1, xDiff, yDiff, w, 1);
						DrawLine(g, HitTestPen, point1, point);
					}
				}
				else if (trendLineType == TrendLineType.True)
				{
					if (IsSelected)
					{
						DrawLine(g, HitTestPen, point1, point2);
					}
				}
				DrawGripElementHitTest(g);
			});
		}

		public override void DrawGroupSelection(Graphics g)
		{
			DrawBase((point1, point2) =>
			{
				PointF point;
				float xDiff, yDiff, w;
				GetParams(point2, point1, out xDiff, out yDiff, out w, out point);
				DrawLine(g, GroupSelectionPen, point1, point);

				if (trendLineType == TrendLineType.Fast)
				{
					if (xDiff != 0)
					{
						point = GannPointCalc.GetTopPoint(point1, xDiff, yDiff, w, 0.5f);
						DrawLine(g, GroupSelectionPen, point1, point);

						point = GannPointCalc.GetTopPoint(point1, xDiff, yDiff, w, 1);
						DrawLine(g, GroupSelectionPen, point1, point);
					}
				}
				else if (trendLineType == TrendLineType.True)
				{
					if (IsSelected)
					{
						DrawLine(g, GroupSelectionPen, point1, point2);
					}
				}
				DrawGripElementGroupSelection(g);
			});
		}

		#endregion

		#region Shared methods

		/// <summary>
		/// xDiff is twice the horizontal step, and yDiff is the vertical step with screen Y flipped
		/// so that upward is positive. w is the signed distance from point1 to the right plot edge
		/// (xDiff &gt;= 0) or the left one. Example: point1 (100,200), point2 (150,150) and right
		/// edge 500 give xDiff 100, yDiff 50, w 400.
		/// </summary>
		private void GetParams(PointF point2, PointF point1, out float xDiff, out float yDiff, out float w, out PointF p)
		{
			xDiff = (point2.X - point1.X) * 2;
			yDiff = point1.Y - point2.Y;
			if (xDiff >= 0)
			{
				w = Host.PlotRect.Right - point1.X;
			}
			else
			{
				w = -(point1.X - Host.PlotRect.Left);
			}
			// A vertical pair has no slope, so the line goes straight to the plot top when point2
			// has the smaller Y, and to the bottom otherwise.
			if (xDiff != 0)
			{
				p = GannPointCalc.GetRightPoint(point1, xDiff, yDiff, w, 0.5f);
			}
			else
			{
				if (point1.Y > point2.Y)
				{
					p = new PointF(point1.X, Host.PlotRect.Top);
				}
				else
				{
					p = new PointF(point1.X, Host.PlotRect.Bottom);
				}
			}
		}

		private void DrawLine(Graphics g, Pen drawPen, PointF point1, PointF point2)
		{
			g.DrawLine(drawPen, point1, point2);
		}

		/// <summary>
		/// Adds the same geometry as Draw, closing each segment as its own figure so segments are
		/// not joined. Nothing is added when there is no area path.
		/// </summary>
		protected override void AddDrawElement()
		{
			if (AreaPath != null)
			{
				DrawBase((point1, point2) =>
				{
					float xDiff = (point2.X - point1.X) * 2;
					float yDiff = point1.Y - point2.Y;
					float w;
					if (xDiff >= 0)
					{
						w = Host.PlotRect.Right - point1.X;
					}
					else
					{
						w = -(point1.X - Host.PlotRect.Left);
					}
					PointF point;
					if (xDiff != 0)
					{
						point = GannPointCalc.GetRightPoint(point1, xDiff, yDiff, w, 0.5f);
					}
					else
					{
						if (point1.Y > point2.Y)
						{
							point = new PointF(point1.X, Host.PlotRect.Top);
						}
						else
						{
							point = new PointF(point1.X, Host.PlotRect.Bottom);
						}
					}

					AreaPath.AddLine(point1, point);
					AreaPath.CloseFigure();

					if (trendLineType == TrendLineType.Fast)
					{
						if (xDiff != 0)
						{
							point = GannPointCalc.GetTopPoint(point1, xDiff, yDiff, w, 0.5f);
							AreaPath.AddLine(point1, point);
							AreaPath.CloseFigure();

							point = GannPointCalc.GetTopPoint(point1, xDiff, yDiff, w, 1);
							AreaPath.AddLine(point1, point);
							AreaPath.CloseFigure();
						}
					}
					else if (trendLineType == TrendLineType.True)
					{
						if (IsSelected)
						{
							AreaPath.AddLine(point1, point2);
							AreaPath.CloseFigure();
						}
					}
				});
				AddGripElement();
			}
		}

		#endregion
	}
}
