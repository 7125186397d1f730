/*
 * Code-behind for a settings dialog that loads a DefaultSettingsViewModel from the DataContext
 * when the window loads, subscribes to its selection events, fills radio buttons and the
 * planning-area control from its values, and writes changes back through its methods. Button and
 * list handlers forward to view-model methods such as AddDefaultIndicator, AddPercent and
 * SaveData. The view model's selection events are routed to child settings controls, and a drawing
 * selection also shows, hides or limits individual drawing editors. OK and Apply both save, and
 * only OK closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Markers.Base;
using Markers.Base.Extensions;
using Markers.Help;
using Markers.View.Charting;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.UserControls.Badges;
using Markers.View.Controls;

using Markers.Communication.Infrastructure.Resources;

using Controls = Markers.View.Charting.UserControls.Controls;

namespace Markers.View
{
    /// <summary>
    /// Interaction logic for DefaultSettingsWindow.xaml
    /// </summary>
    public partial class DefaultSettingsWindow : Window
    {
		/// <summary>
		/// Assigned only in the Loaded handler, so every handler that uses it assumes the window
		/// has already loaded with a DefaultSettingsViewModel as DataContext.
		/// </summary>
		protected Markers.ViewModel.DefaultSettingsViewModel viewModel;

		public DefaultSettingsWindow()
        {
            InitializeComponent();

			Loaded += DefaultSettingsWindow_Loaded;

			// Fills the alignment combo box before DataContext is read, since the choices come
			// only from the enum and not from the view model.
			InitializeHorizontalAlignments();
		}

		private void InitializeHorizontalAlignments()
		{
			// Keys are the enum values and values are their FriendlyName texts; an enum with two
			// members sharing a numeric value would make Add throw on the duplicate key.
			Dictionary<DrawElementTextHorizontalAlignment, string> alignments = new Dictionary<DrawElementTextHorizontalAlignment, string>();
            foreach (DrawElementTextHorizontalAlignment item in (Enum.GetValues(typeof(DrawElementTextHorizontalAlignment))).Cast<DrawElementTextHorizontalAlignment>().ToList())
            {
                alignments.Add(item, item.FriendlyName());
            }

			this.HorizontalAlignmentsCombobox.ItemsSource = alignments;
		}

		private void DefaultSettingsWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// The `as` cast gives null for any other DataContext type, and the next line then
			// throws.
			this.viewModel = this.DataContext as ViewModel.DefaultSettingsViewModel;
			// Handlers are attached before SetData, so selection events the view model raises
			// while loading already reach the child settings controls.
			this.viewModel.SelectedIndicatorChanged += SelectedIndicatorChanged;
			this.viewModel.SelectedDefaultIndicatorChanged += SelectedDefaultIndicatorChanged;
			this.viewModel.SelectedChartDrawingChanged += SelectedChartDrawingChanged;
			viewModel.SetData();
			viewModel.OrderByLists();

            // Each radio button is checked only when its series type equals the stored default, so
            // exactly one of the four is checked if the value is one of these members.
            this.LineRadioButton.IsChecked = viewModel.DefaultSeriesType == SeriesType.Line;
			this.CandleRadioButton.IsChecked = viewModel.DefaultSeriesType == SeriesType.Candle;
			this.AdvancedCandleRadioButton.IsChecked = viewModel.DefaultSeriesType == SeriesType.AdvancedCandle;
			this.BarChartRadioButton.IsChecked = viewModel.DefaultSeriesType == SeriesType.BarChart;

			this.ReversedTradeOrderRadioButton.IsChecked = this.viewModel.TradesOrder == Markers.Base.ListingOrder.Reversed;
			this.NormalTradeOrderRadioButton.IsChecked = this.viewModel.TradesOrder == Markers.Base.ListingOrder.Normal;

			// The planning percent is copied into the control here and read back in OKButton_Click
			// and applyButton_Click, so it travels by hand rather than through the view model.
			planningAreaControl.PlanningPercent = viewModel.MainAxisPlanningAreaSize;
            // Offers the three streamer ports from LegacyConstants, converted to int.
            viewModel.ProxyPortList = new List<int> { 
                Convert.ToInt32(LegacyConstants.DefaultStreamerPort),
                Convert.ToInt32(LegacyConstants.AlternateStreamerPort),
                Convert.ToInt32(LegacyConstants.AlternateStreamerPort8080) 
            };
            // Attached only after the port list is assigned, so the restart warning appears for
            // selection changes made from this point on.
            proxyCombo.SelectionChanged += new SelectionChangedEventHandler(proxyCombo_SelectionChanged);

		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// The control value must be written before SaveData, or the saved planning size would
			// be the one loaded at startup.
			this.viewModel.MainAxisPlanningAreaSize = planningAreaControl.PlanningPercent;
			viewModel.SaveData();
			this.Close();
		}

		private void applyButton_Click(object sender, RoutedEventArgs e)
		{
			this.viewModel.MainAxisPlanningAreaSize = planningAreaControl.PlanningPercent;
			viewModel.SaveData();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			// Closes without calling SaveData.
			this.Close();
		}

		private void AddIndicatorButton_Click(object sender, RoutedEventArgs e)
		{
			viewModel.AddDefaultIndicator();
		}

		private void RemoveIndicatorButton_Click(object sender, RoutedEventArgs e)
		{
			viewModel.RemoveDefaultIndicator();
		}

		private void SelectedIndicatorChanged(object sender, ViewModel.SelectedIndicatorChangedEventArgs e)
		{
			indicatorSettings.SelectedIndicatorChanged(e.Type);
		}
		private void SelectedDefaultIndicatorChanged(object sender, ViewModel.SelectedIndicatorChangedEventArgs e)
		{
			defaultIndicatorSettings.SelectedIndicatorChanged(e.Type);
		}
		private void SelectedChartDrawingChanged(object sender, ViewModel.SelectedChartDrawingChangedEventArgs e)
		{
			// A null drawing type hides the whole drawing settings panel, and any other value
			// shows it and adjusts its editors.
			if (e.Type == null)
			{
				drawingSettings.Visibility = Visibility.Collapsed;
			}
			else
			{
				drawingSettings.Visibility = Visibility.Visible;
				SetChartDrawingControls(e.Type);
			}
		}

		private void SetChartDrawingControls(DrawingType? type)
		{
			// Visibility and limits come from the helper for the drawing type alone, with null and
			// false as its other arguments.
			IndicatorDrawingVisibilityHelper indicatorDrawingVisibilityHelper = IndicatorDrawingVisibilityHelper.GetIndicatorDrawingVisibility(null, type, false);

			drawingBaseLineWidthUpDown.Max = indicatorDrawingVisibilityHelper.BaseLineMax;
			// The base-line width editor and its label are hidden only for Text drawings.
			drawingBaseLineWidthTextBlock.Visibility = drawingBaseLineWidthUpDown.Visibility = type != DrawingType.Text ? Visibility.Visible : Visibility.Collapsed;
			drawingSquareRootTextBlock.Visibility = drawingSquareRootUpDown.Visibility = indicatorDrawingVisibilityHelper.SquareRootVisibility;
			drawingFibonacciEditPanel.Visibility = indicatorDrawingVisibilityHelper.FibonacciEditPanelVisibility;
			drawingFibonacciSettingsPanel.Visibility = indicatorDrawingVisibilityHelper.FibonacciSettingsPanelVisibility;
			drawingTextSettings.Visibility = indicatorDrawingVisibilityHelper.TextSettingsVisibility;
			drawingAlignmentSettingsPanel.Visibility = indicatorDrawingVisibilityHelper.AlignmentSettingsPanelVisibility;
		}

		private void addPercentButton_Click(object sender, RoutedEventArgs e)
		{
			viewModel.AddPercent(ValueTextBox.Text);
			// The box is cleared whatever AddPercent does with the text.
			ValueTextBox.Text = string.Empty;
		}

		private void removePercentButton_Click(object sender, RoutedEventArgs e)
		{
			// The unboxing cast requires list items to be boxed floats, or it throws
			// InvalidCastException.
			if (PercentListBox.ItemsSource != null && PercentListBox.SelectedItem != null)
				viewModel.RemovePercent((float)PercentListBox.SelectedItem);
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			// Every key press in the window is handed to the help manager.
			BuiltInHelpManager.Instance.CheckInput(this, e);
		}

		/// <summary>
		/// The radio button's Tag must match a SeriesType member name, for example "BarChart".
		/// </summary>
		private void DiagramTypeRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			Markers.View.Charting.SeriesType type = Markers.View.Charting.SeriesType.Candle;
			// When the Tag does not parse, TryParse sets type to the enum's zero value, so the
			// Candle initialiser is replaced; a null Tag throws.
			Enum.TryParse((sender as RadioButton).Tag.ToString(), out type);
			this.viewModel.DefaultSeriesType = type;
		}

		/// <summary>
		/// The Tag must be "Normal" or "Reversed" to match a ListingOrder member.
		/// </summary>
		private void TradeOrderRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			Markers.Base.ListingOrder order = Markers.Base.ListingOrder.Normal;
			// Same parsing rule as above: a Tag that does not parse yields ListingOrder's zero
			// value, not Normal.
			Enum.TryParse((sender as RadioButton).Tag.ToString(), out order);
			this.viewModel.TradesOrder = order;
		}

		private void ReverseGradient_Click(object sender, RoutedEventArgs e)
		{
			// Swaps the two colours: the start control gets a new brush with the end colour, and
			// the end control gets the start's original brush object.
			SolidColorBrush tempSelectedColor = gradientStart.SelectedColor;
			gradientStart.SelectedColor = new SolidColorBrush(gradientEnd.SelectedColor.Color);
			gradientEnd.SelectedColor = tempSelectedColor;
		}
		private void ReverseLanesGradient_Click(object sender, RoutedEventArgs e)
		{
			SolidColorBrush tempSelectedColor = lanesGradientStart.SelectedColor;
			lanesGradientStart.SelectedColor = new SolidColorBrush(lanesGradientEnd.SelectedColor.Color);
			lanesGradientEnd.SelectedColor = tempSelectedColor;
		}
		private void proxyCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Shown on every selection change of the proxy combo box after loading.
			System.Windows.MessageBox.Show("A beállítás érvényesítéséhez újra kell indítani az alkalmazást!", "Figyelem", MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}
		private void ListBoxItem_AddDefaultIndicator(object sender, MouseButtonEventArgs mouseButtonEventArgs)
		{
			// Mouse gestures on list items reach the same view-model methods as the add and remove
			// buttons.
			viewModel.AddDefaultIndicator();
		}
		private void ListBoxItem_RemoveDefaultIndicator(object sender, MouseButtonEventArgs mouseButtonEventArgs)
		{
			viewModel.RemoveDefaultIndicator();
		}
	}
}
