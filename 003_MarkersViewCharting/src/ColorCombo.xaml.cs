/*
 * Lets the user pick a color, either from a fixed palette of solid brushes shown in a combo box or
 * from a custom color picker in its popup, and publishes the choice through the SelectedColor
 * dependency property. The constructor fills the combo first and only then subscribes to
 * SelectionChanged. Palette picks and custom picks both write SelectedColor. Custom picks and
 * popup closing also clear the combo's selection, so picking the same swatch again still counts as
 * a change.
 */
using System;
using System.Collections.Generic;
using System.Net.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Shapes;
using Markers.View.Charting.Resources;



namespace Markers.View.Charting
{
	/// <summary>
	/// Interaction logic for ColorCombo.xaml
	/// </summary>
	public partial class ColorCombo : UserControl
	{
		#region Dependency Properties

		public static readonly DependencyProperty SelectedColorProperty =
			DependencyProperty.Register("SelectedColor", typeof(SolidColorBrush), typeof(ColorCombo),
			new UIPropertyMetadata(null));

		#endregion
		

		#region Properties

		[System.ComponentModel.Category("Markers Settings")]
		public SolidColorBrush SelectedColor
		{
			get { return (SolidColorBrush)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}

		#endregion


		#region Constructors

		public ColorCombo()
		{
			InitializeComponent();
			InitializeItems();

			BrushesCombo.SelectionChanged += new SelectionChangedEventHandler(BrushesCombo_SelectionChanged);
		}

		#endregion


		#region Methods

		private void BrushesCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Setting SelectedItem to null raises SelectionChanged with no added items; this guard
			// ignores that case, so clearing the selection never overwrites SelectedColor.
			if (e.AddedItems.Count != 0 && BrushesCombo.SelectedItem != null)
			{
				SelectedColor = (SolidColorBrush)BrushesCombo.SelectedItem;
			}
		}

		/// <summary>
		/// Builds 30 brushes, 18 from RGB triples and 12 from named colors, in the order they
		/// appear in the list.
		/// </summary>
		private void InitializeItems()
		{
			List<SolidColorBrush> items = new List<SolidColorBrush>();

			items.Add(GenerateBrush(0, 0, 0));
			items.Add(GenerateBrush(192, 0, 0));
			items.Add(GenerateBrush(255, 0, 0));
			items.Add(GenerateBrush(255, 255, 0));
			items.Add(GenerateBrush(146, 208, 80));
			items.Add(GenerateBrush(0, 176, 80));
			items.Add(GenerateBrush(0, 176, 240));
			items.Add(GenerateBrush(0, 112, 192));
			items.Add(GenerateBrush(0, 32, 96));
			items.Add(GenerateBrush(128, 0, 128));
			items.Add(GenerateBrush(0, 255, 0));
			items.Add(GenerateBrush(0, 128, 128));
			items.Add(GenerateBrush(0, 0, 255));
			items.Add(GenerateBrush(148, 98, 5));
			items.Add(GenerateBrush(128, 128, 128));
			items.Add(GenerateBrush(0, 255, 255));
			items.Add(GenerateBrush(255, 0, 255));			
			items.Add(GenerateBrush(126, 78, 153));

			items.Add(GenerateBrush(Colors.Orange));
			items.Add(GenerateBrush(Colors.OrangeRed));
			items.Add(GenerateBrush(Colors.Olive));
			items.Add(GenerateBrush(Colors.Navy));
			items.Add(GenerateBrush(Colors.Chocolate));
			items.Add(GenerateBrush(Colors.Coral));
			items.Add(GenerateBrush(Colors.RoyalBlue));
			items.Add(GenerateBrush(Colors.DodgerBlue));
			items.Add(GenerateBrush(Colors.Sienna));
			items.Add(GenerateBrush(Colors.Pink));
			items.Add(GenerateBrush(Colors.Peru));
			items.Add(GenerateBrush(Colors.White));

			BrushesCombo.ItemsSource = items;
		}
		
		/// <summary>
		/// Alpha is fixed at 255, so every RGB palette entry is fully opaque; the brush is frozen
		/// before it is returned.
		/// </summary>
		private SolidColorBrush GenerateBrush(byte r, byte g, byte b)
		{
			SolidColorBrush brush = new SolidColorBrush(new Color() { A = 255, R = r, G = g, B = b });
			brush.Freeze();

			return brush;
		}

		/// <summary>
		/// Named colors are wrapped as they are, and this brush is returned without being frozen.
		/// </summary>
		private SolidColorBrush GenerateBrush(Color color)
		{
			return new SolidColorBrush(color);
		}

		/// <summary>
		/// A handled preview event is not routed on to ordinary handlers, so inside the popup only
		/// mouse-ups that start on a Border or Rectangle reach the combo.
		/// </summary>
		private void PART_Popup_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (!(e.OriginalSource is Border)
				&& !(e.OriginalSource is Rectangle))
			{
				e.Handled = true;
			}
		}

		#endregion


		#region Event Handling

		/// <summary>
		/// Each mouse-down flips the drop-down state, so one click opens it and the next closes it.
		/// </summary>
		private void Preview_MouseDown(object sender, MouseButtonEventArgs e)
		{	
			BrushesCombo.IsDropDownOpen = !BrushesCombo.IsDropDownOpen;
		}

		/// <summary>
		/// SelectedColor is written first; clearing the combo afterwards raises a SelectionChanged
		/// that the guard ignores, and it lets a later pick of any swatch register as a new
		/// selection.
		/// </summary>
		private void ColorPicker_SelectedColorChanged(ColorPicker.CurrentColorChangeEventArgs e)
		{
			SelectedColor = e.NewColor;
			BrushesCombo.SelectedItem = null;
		}	
		
		private void PART_Popup_Closed(object sender, EventArgs e)
		{
			// Without this, reopening the popup and clicking the swatch that is already selected
			// would raise no SelectionChanged.
			BrushesCombo.SelectedItem = null;
		}

		#endregion
	}
}
