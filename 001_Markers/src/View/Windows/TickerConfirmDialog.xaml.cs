using System.Windows;

namespace Markers.View.Windows
{
    /// <summary>
    /// Asked when a ticker is dropped on a chart that already shows one. Closing the dialog
    /// without an answer counts as Cancel.
    /// </summary>
    public partial class TickerConfirmDialog : Window
    {
        public TickerConfirmDialog()
        {
            InitializeComponent();
            TickerConfirmDialogResult = TickerConfirmDialogResult.Cancel;
        }

        public TickerConfirmDialogResult TickerConfirmDialogResult { get; private set; }

        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            TickerConfirmDialogResult = TickerConfirmDialogResult.Continue;
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            TickerConfirmDialogResult = TickerConfirmDialogResult.Cancel;
            DialogResult = false;
        }
    }
}
