/*
 * Draws two vertical sides from the four anchors of a RectangleM by grouping the corners by screen
 * X. GetPointLists splits the adjusted anchors into those sharing the first anchor's X and the
 * rest. The sides are drawn only when each group holds exactly two points, while grips are drawn
 * regardless. AddDrawElement repeats the same split for the area path.
 */
using System.Collections.Generic;
using System.Drawing;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;
using PointF = System.Drawing.PointF;

namespace Markers.View.Charting.Drawings
{
	public class VerticalParallel : RectangleM
	{
		public VerticalParallel(ChartPanel host, AnchorPoint startPoint)
			: base(host, startPoint)
		{
			DefaultCursor = ChartCursors.VerticalParallel;
		}

		public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
		{
			ReleaseResources();
			DrawBase((p1, p2, p3, p4) =>
			{
				List<PointF> pList1, pList2;
				GetPointLists(out pList1, out pList2);
				if (pList1.Count == 2 && pList2.Count == 2)
				{
					g.DrawLine(Pen, pList1[0], pList1[1]);
					g.DrawLine(Pen, pList2[0], pList2[1]);
				}
				DrawGripElement(g);
			});
		}

		public override void DrawHitTest(Graphics g)
		{
			DrawBase((p1, p2, p3, p4) =>
			{
				List<PointF> pList1, pList2;
				GetPointLists(out pList1, out pList2);
				// The hit-test lines also require IsHitTested, but grips are drawn either way.
				if (pList1.Count == 2 && pList2.Count == 2 && IsHitTested)
				{
					g.DrawLine(HitTestPen, pList1[0], pList1[1]);
					g.DrawLine(HitTestPen, pList2[0], pList2[1]);
				}
				DrawGripElementHitTest(g);
			});
		}

		public override void DrawGroupSelection(Graphics g)
		{
			DrawBase((p1, p2, p3, p4) =>
			{
				List<PointF> pList1, pList2;
				GetPointLists(out pList1, out pList2);
				if (pList1.Count == 2 && pList2.Count == 2)
				{
					g.DrawLine(GroupSelectionPen, pList1[0], pList1[1]);
					g.DrawLine(GroupSelectionPen, pList2[0], pList2[1]);
				}
				DrawGripElementGroupSelection(g);
			});
		}

		/// <summary>
		/// Point 0 always goes into pList1, and each later point joins it when its adjusted X
		/// equals point 0's exactly; otherwise it goes to pList2. Example: X values 100, 100, 200,
		/// 200 give two lists of two, so both sides are drawn. X values 100, 120, 200, 200 give
		/// lists of one and three, so no side is drawn.
		/// </summary>
		private void GetPointLists(out List<PointF> pList1, out List<PointF> pList2)
		{
			pList1 = new List<PointF>();
			pList2 = new List<PointF>();
			var point = new PointF[points.Count];
			point[0] = Host.Adjust(points[0]);
			pList1.Add(point[0]);
			for (var i = 1; i < points.Count; i++)
			{
				point[i] = Host.Adjust(points[i]);
				if (point[0].X == point[i].X)
				{
					pList1.Add(point[i]);
				}
				else
				{
					pList2.Add(point[i]);
				}
			}
		}

		#region Shared methods

		/// <summary>
		/// Repeats the GetPointLists split inside the DrawBase callback and adds each side as its
		/// own closed figure.
		/// </summary>
		protected override void AddDrawElement()
		{
			DrawBase((p1, p2, p3, p4) =>
			{
				var pointList1 = new List<PointF>();
				var pointList2 = new List<PointF>();
				var point = new PointF[points.Count];
				point[0] = Host.Adjust(points[0]);
				pointList1.Add(point[0]);
				for (var i = 1; i < points.Count; i++)
				{
					point[i] = Host.Adjust(points[i]);
					if (point[0].X == point[i].X)
					{
						pointList1.Add(point[i]);
					}
					else
					{
						pointList2.Add(point[i]);
					}
				}
				if (pointList1.Count == 2 && pointList2.Count == 2)
				{
					AreaPath.AddLine(pointList1[0], pointList1[1]);
					AreaPath.CloseFigure();

					AreaPath.AddLine(pointList2[0], pointList2[1]);
					AreaPath.CloseFigure();
				}
				AddGripElement();
			});
		}

		#endregion
	}
}
