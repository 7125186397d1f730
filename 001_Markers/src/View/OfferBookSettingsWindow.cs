/*
 * Settings dialog for an offers document: it copies the document's bid and ask background colours,
 * font and grid-line flag into its own view model, lets the user edit them there, and writes them
 * back only when OK is pressed. The view model comes from the DataContext once the window has
 * loaded, so SetupCache cannot run before Loaded; setting SettingsSource earlier just stores the
 * document until then.
 */
using Divelements.SandDock;
using Markers.Model;
using Markers.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Markers.View
{
    /// <summary>
    /// Interaction logic for OfferBookSettingsWindow.xaml
    /// </summary>
    public partial class OfferBookSettingsWindow : Window, ICachedSettingsWindow<OffersDocument>
    {
        protected OfferBookSettingsViewModel viewModel;
        protected OffersDocument settingsSource;
        public OffersDocument SettingsSource
        {
            get { return settingsSource; }
            // The inequality check means reassigning the same document does not reload the cache,
            // so unsaved edits in the dialog survive it.
            set { if (settingsSource != value) { settingsSource = value; if (viewModel != null) SetupCache(); } }
        }

        public OfferBookSettingsWindow()
        {
            InitializeComponent();
        }

        public OfferBookSettingsWindow(OffersDocument offerSource)
            : this()
        {
            SettingsSource = offerSource;
            this.Loaded += new RoutedEventHandler(OfferBookSettingsWindow_Loaded);
        }

        private void OfferBookSettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The DataContext must already hold an OfferBookSettingsViewModel here; otherwise
            // viewModel stays null and SetupCache fails on its first line.
            this.viewModel = this.DataContext as OfferBookSettingsViewModel;
            if (settingsSource != null)
                SetupCache();
        }


        public void SetupCache()
        {

            this.viewModel.BidsBackgroundColor = settingsSource.viewModel.BidsBackgroundColor;
            this.viewModel.AsksBackgroundColor = settingsSource.viewModel.AsksBackgroundColor;
            this.viewModel.FontFamily = settingsSource.viewModel.FontFamily;
            this.viewModel.FontSize = settingsSource.viewModel.FontSize;
            this.viewModel.IsVisibleGridLine = settingsSource.GetIsVisibleGridLine();
        }

        public void ConfirmUpates()
        {
            this.settingsSource.viewModel.BidsBackgroundColor = viewModel.BidsBackgroundColor;
            this.settingsSource.viewModel.AsksBackgroundColor = viewModel.AsksBackgroundColor;
            this.settingsSource.viewModel.FontFamily = viewModel.FontFamily;
            this.settingsSource.viewModel.FontSize = viewModel.FontSize;
            this.settingsSource.SetIsVisibleGridLine(viewModel.IsVisibleGridLine);
        }

        /// <summary>
        /// Cancel discards the edits simply by not calling ConfirmUpates, since they live only in
        /// this window's view model.
        /// </summary>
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
