/*
 * Draws one date label inside the pixel span of an AxisLabelRegion, centred horizontally and
 * vertically within a strip of given top and height. The text is the region's DateTime formatted
 * with Format and measured with the supplied Graphics. The label is drawn only when that span is
 * wider than the text plus margins. The font comes from WPF application resources, so
 * Application.Current must hold the UILabelFormats keys.
 */
using System.Drawing;
using System.Windows;
using Markers.View.Charting.Resources;

namespace Markers.View.Charting.Axes
{
	internal class AxisLabel
	{
		private Graphics g;
		private SizeF size;
		private Font font;
		private Color color;
		private float pixelHeight;
		private float top;
		private const float MARGIN = 3f;

	    public AxisLabelRegion LabelRect { get; private set; }

		/// <summary>
		/// Text width plus MARGIN on both sides; Draw and CalculateDrawPoint compare this against
		/// the region's pixel width.
		/// </summary>
		public float Width
		{ 
			get{ return size.Width + MARGIN * 2; }
		}

		private string format;
		public string Format {
			get {
				return format;
			}
			// Re-measures only when the format actually changes, so size always matches the
			// current Text; passing the same format again skips the MeasureString call.
			set {
				if (format != value) {
					format = value;
					size = g.MeasureString(LabelRect.Value.ToString(Format), font);
				}
			}
		}
		
		public string Text {
			get {
				return LabelRect.Value.ToString(Format);
			}
		}
	    
		public AxisLabel(Graphics g, AxisLabelRegion labelRect, string format, Pen pen, float pixelHeight, float top)
		{

		    var fontFamily = (string)Application.Current.TryFindResource(UILabelFormats.FontFamily);
            double fontSize = (double)Application.Current.TryFindResource(UILabelFormats.LabelFontSize);

            font = new Font(fontFamily, (float)fontSize, GraphicsUnit.Pixel);
			this.g = g;
			this.color = pen.Color;
			this.pixelHeight = pixelHeight;
            LabelRect = labelRect;
			this.top = top;
			// Assigned last because the setter measures text with g, font and LabelRect, which
			// must already be set.
			Format = format;
		}
		#region drawing
		/// <summary>
		/// The span must be strictly wider than Width, so a label that exactly fits is also
		/// skipped.
		/// </summary>
		public void Draw()
		{
			PointF p = CalculateDrawPoint();

			
			// если ширины метки не хватает, не рисуем ее
			if (LabelRect.PixelWidth - Width > 0)
				g.DrawString(this.Text, font, new SolidBrush(color), p.X, p.Y);
		}


		/// <summary>
		/// Example: PixelWidth 100, text width 40 gives Width 46, so xOffset = (100 - 46) / 2 + 3 =
		/// 30 and the text covers 30..70 of the span, centred.
		/// </summary>
		private PointF CalculateDrawPoint()
		{
			float xOffset = (LabelRect.PixelWidth - Width) / 2f + MARGIN;
            float x = LabelRect.PixelPos + xOffset;
            
            float y = top + (pixelHeight - size.Height) / 2f;

			return new PointF( x, y );
		}
		#endregion
	}
}
