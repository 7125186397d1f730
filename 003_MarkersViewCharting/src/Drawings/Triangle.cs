/*
 * Draws a three-corner outline whose corners are kept as anchors and converted to screen positions
 * on each pass. During the first drag after creation, Resize holds the second corner at its
 * starting height, and the first mouse-up ends that mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;
using Markers.View.Charting.UserControls;
using Brush = System.Windows.Media.Brush;
using PointF = System.Drawing.PointF;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace Markers.View.Charting.Drawings
{
	public class Triangle : ChartDrawing
	{
		/// <summary>
		/// Adjusted corners rebuilt by every DrawBase call and read by the callbacks through the
		/// field, so it only holds what the last pass computed.
		/// </summary>
		private List<PointF> pointList;
		private bool isCreated;

		public Triangle(ChartPanel host, AnchorPoint startPoint)
			: base(host, startPoint, ChartCursors.Triangle)
		{
			// Stays true until the first mouse-up; Resize uses it to hold the first edge level.
			isCreated = true;

			// Two copies of the start point are appended, and three anchors are required; DrawBase
			// reads indices 0 to 2.
			points.Add(new AnchorPoint(startPoint.X, startPoint.Y));
			points.Add(new AnchorPoint(startPoint.X, startPoint.Y));
			requiredAnchorPoints = 3;

			var config = DefaultSettings.Instance.ChartDrawingsDefaultSettings
				.FirstOrDefault(c => c.Type == this.ToDrawingType());
			if (config != null)
			{
				BaseLineWidth = config.BaseLineWidth;
				Color = config.Color;
			}
		}

		protected virtual void DrawBase(Action<PointF, PointF, PointF> action)
		{
			// Skips the callback when any corner's X cannot be anchored.
			if (points.Any(d => !IsAnchorable(d.X)))
			{
				return;
			}

			pointList = new List<PointF>();
			// convert recorded values to physical Y values
			var p = Host.Adjust(points[0]);
			pointList.Add(p);
			var p2 = Host.Adjust(points[1]);
			pointList.Add(p2);
			var p3 = Host.Adjust(points[2]);
			pointList.Add(p3);
			action(p, p2, p3);
		}

		#region ChartDrawing Members

		public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
		{
			base.Draw(g, reason);
			DrawBase((point, point2, point3) =>
			{
				DrawPolyLine(g, Pen, pointList);
				DrawGripElement(g);
			});
		}

		public override void DrawHitTest(Graphics g)
		{
			DrawBase((point, point2, point3) =>
			{
				// The outline is drawn for hit testing only when hit-tested, while grips are
				// always drawn.
				if (IsHitTested)
				{
					DrawPolyLine(g, HitTestPen, pointList);
				}
				DrawGripElementHitTest(g);
			});
		}

		public override void DrawGroupSelection(Graphics g)
		{
			DrawBase((point, point2, point3) =>
			{
				DrawPolyLine(g, GroupSelectionPen, pointList);
				DrawGripElementGroupSelection(g);
			});
		}

		protected override void AddDrawElement()
		{
			AddPolyLineElement();
			AddGripElement();
		}

		public override void Resize(AnchorPoint ap)
		{
			if (gripHolderIndex != null)
			{
				// The host is told once per resize, on the first call in Resizing status;
				// resizeStart prevents repeats.
				if (!resizeStart && CurrentStatus == DrawingStatus.Resizing)
				{
					Host.ChartElementChanged(this, ChartDrawingOperationType.Change);
					resizeStart = true;
				}
				if (points.Count > gripHolderIndex.Value)
				{
					points[gripHolderIndex.Value] = ap;
					// make line1 as straight line
					if (isCreated)
					{
						// Example: if the start is (10,50) and grip 2 is dragged to (30,80),
						// points[2] becomes (30,80) and points[1] becomes (30,50), so the first
						// edge stays horizontal.
						var op = new AnchorPoint(ap.X, points[1].Y);
						points[1] = op;
					}
				}
			}
		}

		#endregion

		public override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);
			isCreated = false;
		}
	}
}
