/*
 * Converts colors and dash styles between the WPF media types and System.Drawing types, turns
 * colors into #AARRGGBB strings and parses them back, and wraps GDI+ icons and bitmaps in WPF
 * Image controls. Every method is an independent static extension with no shared state, so they
 * can be called in any order.
 */
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DashStyle = global::System.Drawing.Drawing2D.DashStyle;

namespace Markers.View.Charting.Extensions
{
	public static class DrawingExtension
	{
		/// <summary>
		/// хэш-строка с кодировкой цвета alpha.
		/// </summary>
		public static string ToSerializableString(this Color color)
		{
			// Each channel becomes two uppercase hex digits in alpha, red, green, blue order, so
			// A=255, R=16, G=32, B=48 gives "#FF102030".
			return $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
		}

		public static Color ToColor(this string color)
		{
			Color _color = default(Color);

			// The WPF ColorConverter parses the string, and an unparseable string raises an
			// exception rather than leaving the default color.
			PlatformDependentToColor(color, ref _color);
			return _color;
		}

		private static void PlatformDependentToColor(string colorStr, ref Color colorObj)
		{

			var colorC = new ColorConverter();
			colorObj = (Color)colorC.ConvertFromInvariantString(colorStr);
		}


		/// <summary>
		/// хэш-строка с кодировкой цвета alpha.
		/// </summary>
		public static string ToDrawingColorSerializableString(this System.Drawing.Color color)
		{
			return $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
		}

		/// <summary>
		/// Convert Drawing Color to Media Color
		/// </summary>
		public static Color ToMediaColor(this System.Drawing.Color color)
		{
			// The four channel bytes are copied one to one.
			return new Color { A = color.A, B = color.B, G = color.G, R = color.R };
		}

		/// <summary>
		/// Convert Media Color to Drawing Color
		/// </summary>
		public static System.Drawing.Color ToDrawingColor(this Color color)
		{
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
		}

		/// <summary>
		/// Convert color string to Drawing Color
		/// </summary>
		public static System.Drawing.Color ToDrawingColor(this string color)
		{
			var colorC = new System.Drawing.ColorConverter();
			return (System.Drawing.Color)colorC.ConvertFromInvariantString(color);
		}

		/// <summary>
		/// Convert Drawing dash style to Media dash style
		/// </summary>
		public static System.Windows.Media.DashStyle ToMediaDashStyle(this System.Drawing.Drawing2D.DashStyle dashStyle)
		{
			// Solid, Custom and any other value fall through to the default and map to Solid.
			switch (dashStyle)
			{
				case DashStyle.Dash:
					return System.Windows.Media.DashStyles.Dash;
				case DashStyle.Dot:
					return System.Windows.Media.DashStyles.Dot;
				case DashStyle.DashDot:
					return System.Windows.Media.DashStyles.DashDot;
				case DashStyle.DashDotDot:
					return System.Windows.Media.DashStyles.DashDotDot;
				default:
					return System.Windows.Media.DashStyles.Solid;
			}
		}

		/// <summary>
		/// Convert Media dash style to Drawing dash style
		/// </summary>
		public static System.Drawing.Drawing2D.DashStyle ToDrawingDashStyle(this System.Windows.Media.DashStyle dashStyle)
		{
			// The == checks compare against the shared DashStyles instances, so a DashStyle built
			// separately with the same pattern matches none of them and maps to Solid.
			if (dashStyle == System.Windows.Media.DashStyles.Dash)
				return DashStyle.Dash;
			if (dashStyle == System.Windows.Media.DashStyles.Dot)
				return DashStyle.Dot;
			if (dashStyle == System.Windows.Media.DashStyles.DashDot)
				return DashStyle.DashDot;
			return dashStyle == System.Windows.Media.DashStyles.DashDotDot ? DashStyle.DashDotDot : DashStyle.Solid;
		}

		/// <summary>
		/// Convert Icon to Image
		/// </summary>
		public static Image ToImage(this System.Drawing.Icon icon)
		{
			var image = new Image();
			var source = new BitmapImage();
			using (var stream = new MemoryStream())
			{
				// The icon is written into the stream, then rewound so the decoder reads from its
				// start.
				icon.Save(stream);
				stream.Seek(0, SeekOrigin.Begin);

				source.BeginInit();
				// OnLoad decodes the whole stream during EndInit, which is needed because the
				// stream is disposed when the using block ends.
				source.CacheOption = BitmapCacheOption.OnLoad;
				source.StreamSource = stream;
				source.EndInit();

				image.Source = source;
			}
			return image;
		}

		/// <summary>
		/// Convert Bitmap to Image
		/// </summary>
		public static Image ToImage(this System.Drawing.Bitmap bitmap)
		{
			var image = new Image();
			var source = new BitmapImage();
			using (var stream = new MemoryStream())
			{
				// The bitmap is encoded as JPEG, so any transparency it has is not kept.
				bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
				stream.Seek(0, SeekOrigin.Begin);

				source.BeginInit();
				source.CacheOption = BitmapCacheOption.OnLoad;
				source.StreamSource = stream;
				source.EndInit();

				image.Source = source;
			}
			return image;
		}
	}
}
