/*
 * Settings dialog for a summary document: it loads trend colours, grid font, grid-line flag and
 * per-column visibility into its own view model, taken from the DataContext on Loaded, and on OK
 * writes them back to the document's view model and its data grid. Column settings travel by
 * position: GetColums lists the grid's columns in order and SetColumns applies the edited list to
 * the same indices.
 */
using Markers.Model;
using Markers.ViewModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Markers.View
{
    /// <summary>
    /// Interaction logic for SummarySettingsWindow.xaml
    /// </summary>
    public partial class SummarySettingsWindow : Window, ICachedSettingsWindow<SummaryDocument>
    {

        protected SummaryDocument settingsSource;
        public SummaryDocument SettingsSource
        {
            get { return settingsSource; }
            set { if (settingsSource != value) { settingsSource = value; if (viewModel != null) SetupCache(); } }
        }

        protected SummarySettingsViewModel viewModel;


        public SummarySettingsWindow()
        {
            InitializeComponent();
        }

        public SummarySettingsWindow(SummaryDocument viewSource)
            : this()
        {
            // The field is set directly; viewModel is still null at construction, so the Loaded
            // handler loads the cache.
            this.settingsSource = viewSource;
            this.Loaded += new RoutedEventHandler(SummarySettingsWindow_Loaded);
        }

        private void SummarySettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel = this.DataContext as SummarySettingsViewModel;
            if (settingsSource != null)
                SetupCache();

        }


        public void SetupCache()
        {
            // The casts require the document's trend brushes to be SolidColorBrush instances; any
            // other Brush type throws InvalidCastException.
            viewModel.UpColor = (SolidColorBrush)settingsSource.viewModel.TrendBrushIncreasing;
            viewModel.StagColor = (SolidColorBrush)settingsSource.viewModel.TrendBrushStagnating;
            viewModel.DownColor = (SolidColorBrush)settingsSource.viewModel.TrendBrushDecreasing;
            viewModel.FontFamily = this.settingsSource.summaryGrid.FontFamily;
            // The grid's double font size is truncated to an int, so 12.5 becomes 12.
            viewModel.FontSize = (int)this.settingsSource.summaryGrid.FontSize;
            viewModel.IsVisibleGridLine = settingsSource.IsGridlineVisible;

            // Columns are cleared and rebuilt from the grid on every SetupCache call.
            viewModel.Columns.Clear();
            GetColums();
        }

        public void ConfirmUpates()
        {
            settingsSource.viewModel.TrendBrushIncreasing = viewModel.UpColor;
            settingsSource.viewModel.TrendBrushStagnating = viewModel.StagColor;
            settingsSource.viewModel.TrendBrushDecreasing = viewModel.DownColor;
            settingsSource.summaryGrid.FontFamily = viewModel.FontFamily;
            settingsSource.summaryGrid.FontSize = viewModel.FontSize;

            settingsSource.viewModel.FontFamily = viewModel.FontFamily;
            settingsSource.viewModel.FontSize = viewModel.FontSize;
            settingsSource.IsGridlineVisible = this.viewModel.IsVisibleGridLine;
            SetColumns();
        }


        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            ConfirmUpates();
            DialogResult = true;
        }

        private void GetColums()
        {
            foreach (DataGridColumn column in settingsSource.summaryGrid.Columns)
            {
                bool visible = false;
                if (column.Visibility == Visibility.Visible)
                    visible = true;

                // Each header is cast to string, so every column header must be a string or null;
                // only Visible counts as visible, while Hidden and Collapsed both count as hidden.
                viewModel.Columns.Add(new SummaryColumn((string)column.Header, visible));
            }
        }

        private void SetColumns()
        {
            // A fresh dictionary replaces the old one on every confirm, keyed by header; two
            // columns with the same header would make Add throw.
            settingsSource.viewModel.ColumnsIsVisible = new Dictionary<string, bool>();
            int index = 0;


            foreach (var column in viewModel.Columns)
            {
                bool b = true;
                Visibility visibility = Visibility.Visible;
                if (!column.IsVisible)
                {
                    visibility = Visibility.Collapsed;
                    b = false;
                }

                // Assumes viewModel.Columns is in the grid's column order with no extra entries,
                // as GetColums builds it; hidden columns are Collapsed so they take no space.
                settingsSource.summaryGrid.Columns[index].Visibility = visibility;
                settingsSource.viewModel.ColumnsIsVisible.Add(column.Header, b);

                index++;
            }
        }

    }
}
