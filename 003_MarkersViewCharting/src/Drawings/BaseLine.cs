/*
 * Provides a two-anchor straight segment that subclasses build on. DrawBase turns the first two
 * anchor points into screen coordinates and passes them to a callback. Each drawing mode supplies
 * its own callback: normal draw, hit test, group selection and the hit-area path. Resize moves
 * whichever anchor the grip index selects and raises one change notification per resize.
 */
namespace Markers.View.Charting.Drawings
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using View.Charting.Extensions;
	using View.Charting.Panels;
	using View.Charting.Resources;
	using View.Charting.UserControls;

	public class BaseLine : ChartDrawing
	{
		public BaseLine(ChartPanel host, AnchorPoint startPoint)
			: base(host, startPoint, null)
		{
			// Adds a point built from the start coordinates, because DrawBase reads both index 0
			// and index 1 of the points list.
			this.points.Add(new AnchorPoint(startPoint.X, startPoint.Y));
			this.requiredAnchorPoints = 2;

			// Width and color come from the saved defaults for this drawing type when such an
			// entry exists; otherwise the inherited values stay.
			var drawingDefaultSettings = DefaultSettings.Instance.ChartDrawingsDefaultSettings.FirstOrDefault(c => c.Type == this.ToDrawingType());
			if (drawingDefaultSettings != null)
			{
				this.BaseLineWidth = drawingDefaultSettings.BaseLineWidth;
				this.Color = drawingDefaultSettings.Color;
			}

			this.DefaultCursor = ChartCursors.BaseLine;
		}

		protected virtual void DrawBase(Action<PointF, PointF> action)
		{
			// If any anchor's X cannot be anchored on the axis, the callback is never called and
			// nothing is drawn.
			if (this.points.Any(d => !this.IsAnchorable(d.X)))
			{
				return;
			}

			PointF point = this.Host.Adjust(this.points[0]);
			PointF point2 = this.Host.Adjust(this.points[1]);

			action(point, point2);
		}
		public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
		{
			base.Draw(g, reason);
			this.DrawBase((point, point2) =>
			{
				// Skips the segment when either end maps to an infinite screen coordinate, but the
				// grips below are still drawn.
				if (!float.IsInfinity(point.X) && !float.IsInfinity(point.Y) && !float.IsInfinity(point2.X) && !float.IsInfinity(point2.Y))
				{
					g.DrawLine(this.Pen, point, point2);
				}
			});
			this.DrawGripElement(g);
		}
		public override void DrawHitTest(Graphics g)
		{
			if (this.IsHitTested)
			{
				this.DrawBase((point, point2) => g.DrawLine(this.HitTestPen, point, point2));
				this.DrawGripElementHitTest(g);
			}
		}
		public override void DrawGroupSelection(Graphics g)
		{
			this.DrawBase((point, point2) => g.DrawLine(this.GroupSelectionPen, point, point2));
			this.DrawGripElementGroupSelection(g);
		}

		protected override void AddDrawElement()
		{
			if (this.AreaPath != null)
			{
				this.DrawBase((point, point2) =>
				{
					if (this.ContainsDistinctPoints(new List<PointF> { point, point2 }))
					{
						this.AreaPath.AddLine(point, point2);
					}
				});
				this.AddGripElement();
			}
		}

		public override void Resize(AnchorPoint ap)
		{
			if (this.gripHolderIndex.HasValue)
			{
				// resizeStart makes the Change notification fire once per resize, on the first
				// call made while the status is Resizing.
				if (!this.resizeStart && (this.CurrentStatus == DrawingStatus.Resizing))
				{
					this.Host.ChartElementChanged(this, ChartDrawingOperationType.Change);
					this.resizeStart = true;
				}

				// A grip index past the end of the points list is ignored and no point moves.
				if (this.points.Count > this.gripHolderIndex.Value)
				{
					this.points[this.gripHolderIndex.Value] = ap;
				}
			}
		}
	}
}
