/*
 * Represents a chart text annotation anchored at one point. It is painted as GDI+ text when idle
 * and shown as a WPF TextBox laid over the host canvas while being edited. Italic, bold and font
 * family are dependency properties: their coerce callbacks report a change to the host, and their
 * changed callbacks push the value to the host's group and redraw. A mouse press on a blank
 * drawing, or a double click, opens the TextBox. Enter or loss of focus commits its text into
 * content, removes the box and deletes the drawing if the text is blank. The nested adapter
 * carries the state to and from persistence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using Markers.Persistency;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;
using Markers.View.Charting.UserControls;
using Brush = System.Windows.Media.Brush;
using Canvas = System.Windows.Controls.Canvas;
using DependencyObject = System.Windows.DependencyObject;
using DependencyProperty = System.Windows.DependencyProperty;
using FocusManager = System.Windows.Input.FocusManager;
using FontFamily = System.Windows.Media.FontFamily;
using FontStyle = System.Drawing.FontStyle;
using FontStyles = System.Windows.FontStyles;
using FontWeights = System.Windows.FontWeights;
using Graphics = System.Drawing.Graphics;
using GraphicsUnit = System.Drawing.GraphicsUnit;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using PointF = System.Drawing.PointF;
using PropertyChangedCallback = System.Windows.PropertyChangedCallback;
using PropertyMetadata = System.Windows.PropertyMetadata;
using RectangleF = System.Drawing.RectangleF;
using RoutedEventArgs = System.Windows.RoutedEventArgs;
using SizeF = System.Drawing.SizeF;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using TextBox = System.Windows.Controls.TextBox;
using UIPropertyMetadata = System.Windows.UIPropertyMetadata;

namespace Markers.View.Charting.Drawings
{
	public class Text : ChartDrawing
	{
		#region Fields

		/// <summary>
		/// WPF runs the coerce callback on every set, even when the value does not change, but runs
		/// the changed callback only when the effective value differs. So the host can receive a
		/// change report without a group update or redraw.
		/// </summary>
		public static readonly DependencyProperty IsItalicProperty = DependencyProperty.Register("IsItalic",
			typeof(bool), typeof(Text), new UIPropertyMetadata(false, OnIsItalicPropertyChanged, OnCoerceIsItalicProperty));

		public static readonly DependencyProperty IsBoldProperty = DependencyProperty.Register(
			"IsBold", typeof(bool), typeof(Text), new UIPropertyMetadata(false, OnIsBoldPropertyChanged, OnCoerceIsBoldProperty));

		public static readonly DependencyProperty FontFamilyProperty =
			DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(Text),
				new UIPropertyMetadata(null, OnFontFamilyPropertyChanged, OnCoerceFontFamilyProperty));

		/// <summary>
		/// Non-null only while the text is being edited. Draw, SetMouseMoveCursor and
		/// TryRemoveInputField all treat it as the edit-mode flag.
		/// </summary>
		private TextBox textBox;

		/// <summary>
		/// Pixel size of the text from the last GDI+ paint, used as the hit box in PointInObject.
		/// It stays zero until the text has been painted once outside edit mode.
		/// </summary>
		private SizeF size;

		#endregion

		[SerializationTarget]
		public PersistencyAdapter Adapter { get; set; }

		[System.ComponentModel.Category("Markers Settings")]
		public bool IsItalic
		{
			get
			{
				return (bool)GetValue(IsItalicProperty);
			}
			set
			{
				SetValue(IsItalicProperty, value);
			}
		}

		[System.ComponentModel.Category("Markers Settings")]
		public bool IsBold
		{
			get
			{
				return (bool)GetValue(IsBoldProperty);
			}
			set
			{
				SetValue(IsBoldProperty, value);
			}
		}

		[System.ComponentModel.Category("Markers Settings")]
		public FontFamily FontFamily
		{
			get
			{
				return (FontFamily)GetValue(FontFamilyProperty);
			}
			set
			{
				SetValue(FontFamilyProperty, value);
			}
		}

		#region Dependency Callbacks

		private static void OnIsItalicPropertyChanged(DependencyObject source,
			System.Windows.DependencyPropertyChangedEventArgs e)
		{
			(source as Text).OnIsItalicChanged((bool)e.NewValue);
		}

		private static void OnIsBoldPropertyChanged(DependencyObject source,
			System.Windows.DependencyPropertyChangedEventArgs e)
		{
			(source as Text).OnIsBoldChanged((bool)e.NewValue);
		}

		private static void OnFontFamilyPropertyChanged(DependencyObject source,
			System.Windows.DependencyPropertyChangedEventArgs e)
		{
			(source as Text).OnFontFamilyChanged((FontFamily)e.NewValue);
		}

		/// <summary>
		/// Reports the drawing as changed to the host before the new value is stored, except while
		/// the drawing is still in Setup status.
		/// </summary>
		private static object OnCoerceIsItalicProperty(DependencyObject source, object value)
		{
			if (source is ChartDrawing && (source as ChartDrawing).CurrentStatus != DrawingStatus.Setup)
			{
				(source as ChartDrawing).Host.ChartElementChanged(source as ChartDrawing, ChartDrawingOperationType.Change);
			}
			return value;
		}

		private static object OnCoerceIsBoldProperty(DependencyObject source, object value)
		{
			if (source is ChartDrawing && (source as ChartDrawing).CurrentStatus != DrawingStatus.Setup)
			{
				(source as ChartDrawing).Host.ChartElementChanged(source as ChartDrawing, ChartDrawingOperationType.Change);
			}
			return value;
		}

		private static object OnCoerceFontFamilyProperty(DependencyObject source, object value)
		{
			if (source is ChartDrawing && (source as ChartDrawing).CurrentStatus != DrawingStatus.Setup)
			{
				(source as ChartDrawing).Host.ChartElementChanged(source as ChartDrawing, ChartDrawingOperationType.Change);
			}
			return value;
		}

		#endregion

		#region Value Changed Callbacks

		/// <summary>
		/// Applies the value to the host's group for this drawing, then redraws the whole plot
		/// area.
		/// </summary>
		private void OnIsItalicChanged(bool value)
		{
			Host.SetIsItalicOnGroup(value, this);
			Host.DrawAll(UpdateReason.PlotAreaInvalidated);
		}

		private void OnIsBoldChanged(bool value)
		{
			Host.SetIsBoldOnGroup(value, this);
			Host.DrawAll(UpdateReason.PlotAreaInvalidated);
		}

		private void OnFontFamilyChanged(FontFamily fontFamily)
		{
			Host.SetFontFamilyOnGroup(fontFamily, this);
			Host.DrawAll(UpdateReason.PlotAreaInvalidated);
		}

		#endregion

		/// <summary>
		/// Committed text. It is replaced from the TextBox only when editing ends, and text that is
		/// blank after trimming makes the drawing remove itself.
		/// </summary>
		private string content = string.Empty;

		public Text(ChartPanel host, AnchorPoint startPoint)
			: base(host, startPoint, ChartCursors.Text)
		{
			// Defaults are applied when a matching entry exists; otherwise the font comes from
			// the application resources.
			Adapter = new PersistencyAdapter();
			// Takes the first default entry whose type matches this drawing's type. When there is
			// none, Color is not assigned here and only the font and size come from SetFont.
			var config = DefaultSettings.Instance.ChartDrawingsDefaultSettings
				.FirstOrDefault(c => c.Type == this.ToDrawingType());
			if (config != null)
			{
				Color = config.Color;
				FontFamily = config.FontFamily;
				BaseLineWidth = config.BaseLineWidth;
				IsBold = config.IsBold;
				IsItalic = config.IsItalic;
			}
			else
			{
				SetFont();
			}
		}

		private void SetFont()
		{
			// Both resources are looked up on the running application, and the size resource is
			// expected to be a double. A null or empty family name falls back to Verdana, and a
			// size of -1 falls back to 12.
			var fontFamily = (string)System.Windows.Application.Current.TryFindResource(UILabelFormats.FontFamily);
			var fontSize = (double)System.Windows.Application.Current.TryFindResource(UILabelFormats.TextDrawingFontSize);
			FontFamily = new FontFamily(string.IsNullOrEmpty(fontFamily) ? "Verdana" : fontFamily);
			// BaseLineWidth serves as the font size: Draw uses it in pixels and the TextBox uses
			// it as FontSize.
			BaseLineWidth = fontSize == -1 ? 12 : (float)fontSize;
		}

		public override void Draw(Graphics g, UpdateReason reason)
		{
			base.Draw(g, reason);
			// Nothing is drawn without an anchor, or when IsAnchorable rejects the anchor's X.
			if (points.Count < 1 || !IsAnchorable(points[0].X))
			{
				return;
			}

			// if textBox is not null, we will not draw the text on the Canvas, rather
			//  the WPF widget will draw the text
			var p = Host.Adjust(points[0]);
			if (textBox != null)
			{
				// In edit mode only the editor is moved, so it follows the anchor's adjusted
				// position on each redraw.
				Canvas.SetLeft(textBox, p.X);
				Canvas.SetTop(textBox, p.Y);
			}
			else
			{
				// GDI+ receives only the first family name. The style flags combine, so bold plus
				// italic gives Regular | Bold | Italic, with both bits set.
				var family = FontFamily.FamilyNames.ElementAt(0).Value;
				var style = FontStyle.Regular;
				if (IsBold)
				{
					style |= FontStyle.Bold;
				}
				if (IsItalic)
				{
					style |= FontStyle.Italic;
				}
				var font = new System.Drawing.Font(family, BaseLineWidth, style, GraphicsUnit.Pixel);
				// The measured size is kept for PointInObject, so hit testing matches what was
				// last painted.
				size = g.MeasureString(content, font);
				g.DrawString(content, font, Pen.Brush, p);
			}
		}

		protected override bool PointInObject(PointF pointF)
		{
			if (points.Count < 1 || !IsAnchorable(points[0].X))
			{
				return false;
			}
			// The hit box starts at the adjusted anchor, which is the top-left corner DrawString
			// uses, and spans the last measured size.
			var r = new RectangleF(Host.Adjust(points[0]), size);
			return r.Contains(pointF);
		}

		/// <summary>
		/// Text adds no shape to the area path and cannot be resized, so this override and Resize
		/// do nothing.
		/// </summary>
		protected override void AddDrawElement()
		{
		}

		public override void Resize(AnchorPoint ap)
		{
		}

		protected override void SetMouseMoveCursor(bool isGripHovered)
		{
			if (textBox != null)
			{
				// If textBox != null it means it's in EditMode, IsMouseMoved should not remove textBox
				// and should not change mouse cursor
				Host.UpdateCursor(DefaultCursor);
			}
			else
			{
				base.SetMouseMoveCursor(isGripHovered);
			}
		}

		public override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// A freshly placed, still blank drawing opens its editor on the first press. A drawing
			// that already has text needs a double click instead.
			if (content.Trim() == string.Empty)
			{
				TryAddInputField();
			}
		}

		public override void OnDoubleClick(MouseEventArgs e)
		{
			TryAddInputField();
		}

		private void TryAddInputField()
		{
			if (textBox == null)
			{
				// The null check keeps at most one editor open. Color, text, family, size, weight
				// and style are copied so the box looks like the painted text.
				textBox = new TextBox
				{
					Foreground = Color,
					Text = content,
					FontFamily = FontFamily,
					FontSize = BaseLineWidth,
				};
				if (IsBold)
				{
					textBox.FontWeight = FontWeights.Bold;
				}
				if (IsItalic)
				{
					textBox.FontStyle = FontStyles.Italic;
				}
				((Canvas)Host.Child).Children.Add(textBox);
				// The host's Child is cast to Canvas. A Z-index of 1 places the box above canvas
				// children left at the default of 0.
				System.Windows.Controls.Panel.SetZIndex(textBox, 1);
				textBox.Focus();

				// Both focus events are hooked, and whichever fires first commits. The null check
				// in TryRemoveInputField makes a later call skip the commit.
				textBox.LostFocus += TextBox_LostFocus;
				textBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
				textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
				textBox.PreviewKeyUp += TextBox_PreviewKeyUp;
			}
		}

		private void TryRemoveInputField()
		{
			if (textBox != null)
			{
				// The text is read before the box is discarded. The redraw then paints it through
				// GDI+ because textBox is null.
				content = textBox.Text;
				((Canvas)Host.Child).Children.Remove(textBox);
				textBox = null;
				Host.DrawAll(UpdateReason.PlotAreaInvalidated);

				// Force the focus element to be host (ChartPanel). Without doing this
				// the Keyboard events will not be handled properly 
				FocusManager.SetFocusedElement(System.Windows.Application.Current.MainWindow, Host);
			}

			// This check and the cursor reset run on every call, even when no editor was open.
			// Leaving the text blank therefore removes the drawing from the host.
			if (content.Trim() == string.Empty)
			{
				Host.RemoveChartElement(this);
			}
			Host.UpdateCursor(null);
		}

		#region Event Handlers

		private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Only a plain Enter commits, and marking it handled keeps it from the TextBox. Enter
			// with Shift, Ctrl or Alt passes through to the box.
			if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.None)
			{
				TryRemoveInputField();
				e.Handled = true;
			}
		}

		private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			TryRemoveInputField();
		}

		private void TextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			TryRemoveInputField();
		}

		private void TextBox_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			// Marking the Delete key-up handled stops the bubbling KeyUp for Delete from reaching
			// ancestor handlers that ignore handled events.
			if (e.Key == Key.Delete)
			{
				e.Handled = true;
			}
		}

		#endregion

		#region Persitency

		/// <summary>
		/// The distinct XML type name keeps this nested adapter apart from the base adapter type of
		/// the same simple name when serialized.
		/// </summary>
		[XmlType(TypeName = "TextPersistencyAdapter")]
		public class PersistencyAdapter : ChartDrawing.PersistencyAdapter
		{
			[SerializationTarget]
			public bool IsItalic { get; set; }

			[SerializationTarget]
			public bool IsBold { get; set; }

			[SerializationTarget]
			public string FontFamily { get; set; }

			[SerializationTarget]
			public string Content { get; set; }

			/// <summary>
			/// Builds a detached copy: the point list is new and each point is rebuilt from its X
			/// and Y only. Changing the clone's list leaves this adapter's list untouched.
			/// </summary>
			public object Clone()
			{
				var a = new PersistencyAdapter();
				a.BaseLineWidth = BaseLineWidth;
				a.ColorString = ColorString;
				a.State = State;
				a.Type = Type;
				a.Points = new List<AnchorPoint>();
				if (Points != null)
				{
					foreach (var p in Points)
					{
						a.Points.Add(new AnchorPoint { X = p.X, Y = p.Y });
					}
				}
				a.IsItalic = IsItalic;
				a.IsBold = IsBold;
				a.FontFamily = FontFamily;
				a.Content = Content;
				return a;
			}
		}

		public override void UpdateAdapter()
		{
			// The family is stored as its Source string and the color through
			// ToSerializableString. RestoreFromAdapter reverses these with new FontFamily and
			// ToColor.
			Adapter.Type = this.ToDrawingType();
			Adapter.ColorString = Color.Color.ToSerializableString();
			Adapter.BaseLineWidth = BaseLineWidth;
			Adapter.Points = new List<AnchorPoint>();
			Adapter.Points.Clear();
			// Points are added as the drawing holds them, not rebuilt as in Clone.
			points.ForEach(p =>
			{
				Adapter.Points.Add(p);
			});
			Adapter.IsItalic = IsItalic;
			Adapter.IsBold = IsBold;
			Adapter.FontFamily = FontFamily.Source;
			Adapter.Content = content;
		}

		public override void RestoreFromAdapter()
		{
			Color = new SolidColorBrush(Adapter.ColorString.ToColor());
			BaseLineWidth = Adapter.BaseLineWidth;
			points.Clear();
			points.AddRange(Adapter.Points);
			// Setting these dependency properties runs their coerce and changed callbacks, so the
			// host may be notified and redrawn during a restore. The points are already restored
			// by then.
			IsItalic = Adapter.IsItalic;
			IsBold = Adapter.IsBold;
			FontFamily = new FontFamily(Adapter.FontFamily);
			content = Adapter.Content;
		}

		#endregion
	}
}
