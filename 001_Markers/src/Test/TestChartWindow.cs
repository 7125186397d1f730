using System.Windows;
using Markers.Base;
using Markers.Extensions;
using Markers.ViewModel;
using Markers.View.Charting;

namespace Markers.Test
{
    /// <summary>
    /// Test window for charting purposes
    /// </summary>
    public partial class TestChartWindow : Window
    {
        private ChartingViewModel vm;

        public TestChartWindow()
        {
            InitializeComponent();
            Loaded += TestChartWindow_Loaded;

            ChartGroup.AdditionalDataRequested += ChartGroup_AdditionalDataRequested;
        }

        /// <summary>
        /// Routes the chart's request for more data to the view model. For DateRange both dates
        /// are read with .Value, so they must be set for that type.
        /// </summary>
        void ChartGroup_AdditionalDataRequested(object sender, View.Charting.Axes.ViewportExceededEventArgs e)
        {
            switch (e.Type)
            {
                case View.Charting.Axes.ViewportExceededEventArgs.RequestType.Amount:
                    vm.GetAmount(e.Skip, e.Take, false);
                    break;
                case View.Charting.Axes.ViewportExceededEventArgs.RequestType.DateRange:
                    vm.GetRange(e.StartDate.Value, e.EndDate.Value);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The view model is only read once the window has loaded, so DataContext must be set by
        /// then. If it is not a ChartingViewModel, vm stays null and later data requests fail.
        /// </summary>
        void TestChartWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = DataContext as ChartingViewModel;
            chartToolBar.ChartGroup = ChartGroup;
            ((ChartGroupToolbarViewModel)chartToolBar.Resources["ChartGroupToolbarViewModelDataSource"]).StockMarketItems.AddRange(Model.DataStore.Instance.StockMarketItems.ToViewModelItem());
        }
    }
}
