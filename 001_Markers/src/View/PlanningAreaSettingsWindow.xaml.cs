/*
 * Lets the user split a grid's width between a plotting area and a planning area. PlanningPercent
 * holds the split as a factor, where 1.25 means 25 percent planning. Loaded turns it into whole
 * percents on the view model and sizes the outer columns, splitter drags recompute the percents,
 * and closing writes the factor back.
 */
using System;

using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Markers.Base;



using Markers.ViewModel;

using System.ComponentModel;


namespace Markers.View
{
    /// <summary>
    /// Interaction logic for PlanningAreaSettingsWindow.xaml
    /// </summary>
    public partial class PlanningAreaSettingsWindow : Window
    {
        /// <summary>
        /// Set only in Loaded from DataContext, so OnClosing and CalculatePercent need Loaded to
        /// have run first.
        /// </summary>
        protected PlanningAreaSettingsViewModel viewModel;

        public double PlanningPercent
        {
            get;
            set;
        }
        public PlanningAreaSettingsWindow()
        {
            InitializeComponent();

            this.Loaded += PlanningAreaSettingsWindow_Loaded;

        }

        void PlanningAreaSettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel = this.DataContext as PlanningAreaSettingsViewModel;
            viewModel.PlottingAreaColor = (Application.Current.Resources["DefaultPlottingAreaBrush"] as Brush);
            viewModel.PlanningAreaColor = (Application.Current.Resources["DefaultPlanningAreaBrush"] as Brush);
            // A factor of 1.25 gives planning 25 and plotting 75.
            viewModel.PlanningAreaPercent = (int)((PlanningPercent - 1) * 100);
            viewModel.PlottingAreaPercent = 100 - viewModel.PlanningAreaPercent;
            // A factor of 1 or 2 makes one side 0 and the other 100, so both sides become 50.
            viewModel.PlanningAreaPercent = viewModel.PlanningAreaPercent == 100 || viewModel.PlanningAreaPercent == 0 ? 50 : viewModel.PlanningAreaPercent;
            viewModel.PlottingAreaPercent = viewModel.PlottingAreaPercent == 100 || viewModel.PlottingAreaPercent == 0 ? 50 : viewModel.PlottingAreaPercent;
            viewModel.ThresholdWidth = (mainGrid.ActualWidth - 2) / 2;

            // Star widths share space by ratio, so only the 75:25 proportion matters.
            mainGrid.ColumnDefinitions[0].Width = new GridLength( mainGrid.ActualWidth * viewModel.PlottingAreaPercent,GridUnitType.Star);
            mainGrid.ColumnDefinitions[2].Width = new GridLength( mainGrid.ActualWidth *  viewModel.PlanningAreaPercent ,GridUnitType.Star);

        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Undoes the conversion in Loaded, so planning 25 gives 1.25.
            PlanningPercent = Convert.ToDouble(100 + viewModel.PlanningAreaPercent) / 100;
            base.OnClosing(e);
        }

        private void GridSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            CalculatePercent(sender);
        }

        private void GridSplitter_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            CalculatePercent(sender);
        }

        /// <summary>
        /// Column 1 is left out, so only columns 0 and 2 are compared. Widths 300, 2 and 100 give
        /// 300 / 400, which is 75 plotting and 25 planning.
        /// </summary>
        private void CalculatePercent(object sender)
        {
            var total = ((sender as GridSplitter).Parent as Grid).ColumnDefinitions.Sum(s => s.Width.Value);
            var widthColumn1 = ((sender as GridSplitter).Parent as Grid).ColumnDefinitions[0].Width.Value;
            var widthColumn2 = ((sender as GridSplitter).Parent as Grid).ColumnDefinitions[1].Width.Value;

            viewModel.PlottingAreaPercent = (int)((widthColumn1 / (total - widthColumn2)) * 100);
            viewModel.PlanningAreaPercent = 100 - viewModel.PlottingAreaPercent;
 
        }

      
    }
}
