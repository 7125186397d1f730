/*
 * Draws the outline of a zoom selection on a chart panel. ShowZoomingRegion stores the two corner
 * points and asks the host to redraw its upper layer; Draw then outlines the rectangle spanned by
 * those corners in black. ZoomingRect gives the same region as a whole-pixel rectangle. The mouse
 * handlers do nothing, so the points change only through ShowZoomingRegion or the property
 * setters.
 */
using System.Windows.Input;
using System.Drawing;

using Markers.View.Charting.Panels;

namespace Markers.View.Charting
{
	internal class Zoomer : ChartElement
	{
		protected readonly ZoomAnimatable zoomAnimatable;

		#region Properties

		public PointF Point1 { get; set; }

		public PointF Point2 { get; set; }

		public ZoomAnimatable ZoomAnimatable { get { return zoomAnimatable; } }
		#endregion	

		#region Constructors

		public Zoomer(ChartPanel host) : base(host) {
			zoomAnimatable = new ZoomAnimatable(host);
			Point1 = new PointF();
			Point2 = new PointF();
		}

		#endregion

		#region Methods

		public override void Draw(Graphics g, UpdateReason reason)
		{
			PointF[] points = new PointF[4];
			points[0] = Point1;
			// The other two corners mix the coordinates of the stored points, so the four points
			// go round the rectangle in order; for example, (10,20) and (50,80) give (50,20) and
			// (10,80).
			points[1] = new PointF(Point2.X, Point1.Y);
			points[2] = Point2;
			points[3] = new PointF(Point1.X, Point2.Y);

			g.DrawPolygon(new Pen(System.Drawing.Color.Black, 1), points);
		}

		public void ShowZoomingRegion(PointF point1, PointF point2)
		{
			Point1 = point1;
			Point2 = point2;
			Host.DrawUpperLayer();
		}

		public Rectangle ZoomingRect {
			get {
				// The origin is the smaller coordinate of the two points, so the rectangle is correct
				// whichever way the drag went; the coordinates are truncated to whole pixels, so 10.7 becomes
				// 10.
				return new Rectangle(
						(int)System.Math.Min(Point1.X, Point2.X),
						(int)System.Math.Min(Point1.Y, Point2.Y),
						(int)System.Math.Abs(Point2.X - Point1.X),
						(int)System.Math.Abs(Point2.Y - Point1.Y));
			}
		}
		#endregion

		protected override void AddDrawElement() { }

		#region Mouse Methods

		public override void OnMouseMove(MouseEventArgs e) { }

		public override void OnMouseDown(MouseEventArgs e) { }

		public override void OnMouseUp(MouseButtonEventArgs e) { }

		public override void OnMouseLeave(MouseEventArgs e) { }

		public override void OnMouseEnter(MouseEventArgs e) { }

		#endregion
	}
}
