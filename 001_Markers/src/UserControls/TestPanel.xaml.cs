/*
 * Code-behind for a WPF panel that forwards button clicks to its view model. XAML wires the
 * buttons to one shared click handler. The handler reads the view model from DataContext and picks
 * an action by comparing the clicking button against the named button fields.
 */
namespace Markers.UserControls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The test panel.
    /// </summary>
    public partial class TestPanel : UserControl
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TestPanel"/> class.
        /// </summary>
        public TestPanel()
        {
            // Loads the XAML, which sets the btn fields compared below and attaches Button_Click
            // to the buttons.
            this.InitializeComponent();
        } 

        #endregion

        #region Event handlers

        /// <summary>
        /// Each button calls the view-model action it is named after.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Precondition: DataContext must already hold a TestPanelVM, because the as-cast gives
            // null for anything else and every branch below calls it directly.
            TestPanelVM viewModel = this.DataContext as TestPanelVM;

            // Matching is by reference, so only one branch runs; a sender that matches none of the
            // fields falls through and does nothing.
            if (sender == this.btnLogin)
            {
                viewModel.Login();
            }
            else if (sender == this.btnLogout)
            {
                viewModel.Logout();
            }
            else if (sender == this.btnGetDataDateTime)
            {
                viewModel.GetDataDateTime();
            }
            else if (sender == this.btnGetdataLimit)
            {
                viewModel.GetDataAmount();
            }
            else if (sender == this.btnBest5)
            {
                viewModel.GetBest5();
            }
            else if (sender == this.btnTickerList)
            {
                viewModel.GetTickerList();
            }
            else if (sender == this.btnBETTable)
            {
                viewModel.GetBETTable();
            }
            else if (sender == this.btnStreaming)
            {
                viewModel.StartStreaming();
            }
            else if (sender == this.btnStopStreaming)
            {
                viewModel.StopStreaming();
            }
            else if (sender == this.btnDetails)
            {
                viewModel.ToggleDetails();
            }
            else if (sender == this.btnCopyToClipboard)
            {
                viewModel.CopyToClipboard();
            }
            else if (sender == this.btnCopyStreamToClipboard)
            {
                viewModel.CopyStreamToClipboard();
            }
        }

        #endregion
    }
}
