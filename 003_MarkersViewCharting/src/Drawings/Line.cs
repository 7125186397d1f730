/*
 * Draws a line through two anchors and extends it from the right-hand anchor to the right edge of
 * the plot area at the same slope. Resizing clamps the dragged anchor to the last date of the main
 * axis source. Moving converts pixel drags to axis values and holds back small horizontal steps
 * until they add up. DrawingStatusSetup places anchors one click at a time, then reports the
 * finished drawing to the host as created.
 */
namespace Markers.View.Charting.Drawings
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using View.Charting.Resources;
	using Point = System.Drawing.Point;
	using View.Charting.Panels;
	using View.Charting.Axes;

	public class Line : BaseLine
	{
		public Line(ChartPanel host, AnchorPoint startPoint)
			: base(host, startPoint)
		{
			this.DefaultCursor = ChartCursors.Line;
		}
		public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
		{
			// base.Draw already draws the segment and the grips; the callback then adds the
			// extension to the right edge.
			base.Draw(g, reason);
			this.DrawBase((point, point2) =>
			{
				g.DrawLine(this.Pen, point, point2);

				float rise = point.Y - point2.Y;
				float run = point.X - point2.X;

				// Example: screen points (100,200) and (150,180) with the plot's right edge at 400
				// give rise 20, run −50 and slope −0.4. The right point (150,180) is then shifted
				// 250 pixels right and 100 up, ending at (400,80).
				float slope = rise / run;

				PointF rightPoint = point.X < point2.X ? point2 : point;
				float pxShift = this.Host.PlotRect.Right - rightPoint.X;

				float pyShift = slope * pxShift;

				// A vertical segment (run of zero) has no usable slope, so it is extended straight
				// up to the top of the plot instead.
				PointF pRightEnd = run != 0 ? new PointF(rightPoint.X + pxShift, rightPoint.Y + pyShift) : new PointF(rightPoint.X, this.Host.PlotRect.Top);

				g.DrawLine(this.Pen, rightPoint, pRightEnd);
			});
		}
		public override void DrawHitTest(Graphics g)
		{
			if (this.IsHitTested)
			{
				this.DrawBase((point, point2) =>
				{
					g.DrawLine(this.HitTestPen, point, point2);

					float rise = point.Y - point2.Y;
					float run = point.X - point2.X;

					float slope = rise / run;

					PointF rightPoint = point.X < point2.X ? point2 : point;
					float pxShift = this.Host.PlotRect.Right - rightPoint.X;

					float pyShift = slope * pxShift;

					PointF pRightEnd = run != 0 ? new PointF(rightPoint.X + pxShift, rightPoint.Y + pyShift) : new PointF(rightPoint.X, this.Host.PlotRect.Top);

					g.DrawLine(this.HitTestPen, rightPoint, pRightEnd);
				});
				this.DrawGripElementHitTest(g);
			}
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

						float rise = point.Y - point2.Y;
						float run = point.X - point2.X;

						float slope = rise / run;

						PointF rightPoint = point.X < point2.X ? point2 : point;
						float pxShift = this.Host.PlotRect.Right - rightPoint.X;

						float pyShift = slope * pxShift;

						PointF pRightEnd = run != 0 ? new PointF(rightPoint.X + pxShift, rightPoint.Y + pyShift) : new PointF(rightPoint.X, this.Host.PlotRect.Top);

						this.AreaPath.AddLine(rightPoint, pRightEnd);
					}
				});
				this.AddGripElement();
			}
		}

		public override void DrawGroupSelection(Graphics g)
		{
			this.DrawBase((point, point2) =>
			{
				g.DrawLine(this.GroupSelectionPen, point, point2);

				float rise = point.Y - point2.Y;
				float run = point.X - point2.X;

				float slope = rise / run;

				PointF rightPoint = point.X < point2.X ? point2 : point;
				float pxShift = this.Host.PlotRect.Right - rightPoint.X;

				float pyShift = slope * pxShift;

				PointF pRightEnd = run != 0 ? new PointF(rightPoint.X + pxShift, rightPoint.Y + pyShift) : new PointF(rightPoint.X, this.Host.PlotRect.Top);

				g.DrawLine(this.GroupSelectionPen, rightPoint, pRightEnd);
			});
			this.DrawGripElementGroupSelection(g);
		}

		public override void Resize(AnchorPoint ap)
		{
			if (this.gripHolderIndex.HasValue)
			{
				if (!this.resizeStart && (this.CurrentStatus == DrawingStatus.Resizing))
				{
					this.Host.ChartElementChanged(this, ChartDrawingOperationType.Change);
					this.resizeStart = true;
				}

				if (this.points.Count > this.gripHolderIndex.Value)
				{
					int count = this.Host.MainAxis.ChartingSource.Count;
					DateTime rightBoundDate = this.Host.MainAxis.ChartingSource[count - 1].Date;
					// Keeps the dragged anchor from going past the last bar's date while keeping Y
					// as dragged; this expects the charting source to hold at least one bar.
					if (ap.X <= rightBoundDate)
					{
						this.points[this.gripHolderIndex.Value] = ap;
					}
					else
					{
						this.points[this.gripHolderIndex.Value] = new AnchorPoint(rightBoundDate, ap.Y);
					}
				}
			}
		}

		protected override void Move(float deltaX, float deltaY)
		{
			if ((deltaX != 0) || (deltaY != 0))
			{
				if (!this.moveStart)
				{
					this.Host.ChartElementChanged(this, ChartDrawingOperationType.Change);
					this.moveStart = true;
				}
				MainAxis axis = this.Host.MainAxis;
				// A zero viewport distance ends the move without changing any point, even though
				// the Change notification may already have fired.
				if (axis.MaxViewPortDistance == 0)
				{
					return;
				}
				float shift = axis.ConvertToValue(deltaX);
				float pendingShift = axis.ConvertToValue(this.pendingDeltaX);

				// Horizontal movement is applied only once the current or pending delta is worth
				// more than one unit on the main axis. Smaller drags build up in pendingDeltaX
				// instead.
				bool move = ((shift > 1f) || (shift < -1f) || (pendingShift > 1f) || (pendingShift < -1f));

				for (int i = 0; i < this.points.Count; i++)
				{
					AnchorPoint ap = this.points[i];
					//Need to move actual value on main axis instead of just index, therefore +deltaX is added. 
					PointF localPoint = this.Host.Adjust(ap);
					AnchorPoint p = this.Host.Adjust(new PointF((move) ? localPoint.X + deltaX + this.pendingDeltaX : localPoint.X, localPoint.Y + deltaY));
					// If a point would land at axis index 0 or below, the points already moved in
					// this pass are shifted back and the loop stops, so later points keep their
					// old positions.
					if (axis.GetIndexOfValue(p.X) <= 0)
					{
						int index = this.points.IndexOf(ap);
						for (int j = 0; j < index; ++j)
						{
							PointF pOld = this.Host.Adjust(this.points[j]);
							AnchorPoint pNew = this.Host.Adjust(new PointF((move) ? pOld.X - deltaX - this.pendingDeltaX : pOld.X, pOld.Y - deltaY));
							this.points[j] = pNew;
						}
						break;
					}
					this.points[i] = p;
				}
				// X is applied only on a move step, while deltaY is always applied.
				this.pendingDeltaX = (move) ? 0 : this.pendingDeltaX + deltaX;
			}
		}

		protected override void DrawingStatusSetup(PointF p)
		{
			if (this.definedAnchorPoints < this.requiredAnchorPoints)
			{
				AnchorPoint ap = this.Host.Adjust(p);
				int idx = this.Host.MainAxis.GetIndexOfValue(ap.X);
				// A click off the axis (index -1) reuses the existing point at the next slot
				// instead of the clicked position.
				int i = this.SetAnchorPoint(idx > -1 ? this.Host.Adjust(p) : this.points[this.definedAnchorPoints]);
				// Once the last required anchor is set, the grip stays on it and creation ends.
				// Otherwise the grip moves on to the next anchor to be placed.
				if (i == this.requiredAnchorPoints)
				{
					this.gripHolderIndex = i - 1;
					this.CurrentStatus = DrawingStatus.Default;
				}
				else
				{
					this.gripHolderIndex = i;
				}
				this.Host.DrawUpperLayer();
			}
			else
			{
				// A click after all anchors exist finishes the drawing and reports it to the host
				// as created.
				this.CurrentStatus = DrawingStatus.Default;
				this.Host.ChartElementChanged(this, ChartDrawingOperationType.Create);

			}
		}
	}
}
