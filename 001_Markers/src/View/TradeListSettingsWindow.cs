/*
 * Settings dialog for a trades document: it copies trend colours, grid font and the grid-line flag
 * into its own view model, obtained from the DataContext on Loaded, and on OK writes them back to
 * the document's view model, its trades grid and its grid-line setting. Edits stay in the dialog's
 * view model until then, so Cancel leaves the document unchanged.
 */
using Markers.Model;
using Markers.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Markers.View
{
    /// <summary>
    /// Interaction logic for TradeListSettingsWindow.xaml
    /// </summary>
    public partial class TradeListSettingsWindow : Window, ICachedSettingsWindow<TradesDocument>
    {


        protected TradesDocument settingsSource;
        public TradesDocument SettingsSource
        {
            get { return settingsSource; }
            // Assigning the document already held is ignored; a different one reloads the cache
            // immediately once Loaded has run, replacing any unsaved edits.
            set { if (settingsSource != value) { settingsSource = value; if (viewModel != null) SetupCache(); } }
        }

        protected TradeListSettingsViewModel viewModel;

        public TradeListSettingsWindow()
        {
            InitializeComponent();
        }

        public TradeListSettingsWindow(TradesDocument viewSource)
            : this()
        {
            SettingsSource = viewSource;
            this.Loaded += new RoutedEventHandler(TradeListSettingsWindow_Loaded);
        }

        private void TradeListSettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel = this.DataContext as TradeListSettingsViewModel;
            if (settingsSource != null)
                SetupCache();
        }

        public void SetupCache()
        {
            // The trend brushes must be SolidColorBrush instances or these casts throw
            // InvalidCastException.
            viewModel.UpColor = (SolidColorBrush)settingsSource.viewModel.TrendBrushIncreasing;
            viewModel.StagColor = (SolidColorBrush)settingsSource.viewModel.TrendBrushStagnating;
            viewModel.DownColor = (SolidColorBrush)settingsSource.viewModel.TrendBrushDecreasing;
            viewModel.FontFamily = settingsSource.tradesGrid.FontFamily;
            // Casting truncates a fractional grid font size, e.g. 13.5 becomes 13.
            viewModel.FontSize = (int)settingsSource.tradesGrid.FontSize;
            viewModel.IsVisibleGridLine = settingsSource.GetIsVisibleGridLine();
        }

        public void ConfirmUpates()
        {
            settingsSource.viewModel.TrendBrushIncreasing = viewModel.UpColor;
            settingsSource.viewModel.TrendBrushStagnating = viewModel.StagColor;
            settingsSource.viewModel.TrendBrushDecreasing = viewModel.DownColor;

            settingsSource.tradesGrid.FontFamily = viewModel.FontFamily;
            settingsSource.tradesGrid.FontSize = viewModel.FontSize;

            // The font is mirrored into the document's view model as well as the grid so both
            // report the same values.
            settingsSource.viewModel.FontFamily = viewModel.FontFamily;
            settingsSource.viewModel.FontSize = viewModel.FontSize;

            settingsSource.SetIsVisibleGridLine(viewModel.IsVisibleGridLine);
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

    }
}
