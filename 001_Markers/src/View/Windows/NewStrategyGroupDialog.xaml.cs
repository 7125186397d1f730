/*
 * Dialog that asks for a strategy group name and returns it through GroupName with a true
 * DialogResult, either on Enter in the text box or on the save button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Markers.View.Windows
{
    /// <summary>
    /// Interaction logic for NewStrategyGroupDialog.xaml
    /// </summary>
    public partial class NewStrategyGroupDialog : Window
    {

        public NewStrategyGroupDialog()
        {
            InitializeComponent();
        }


        public string GroupName { get; set; }

        private void nameTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // An empty name keeps the dialog open and shows a warning instead; text of only
                // spaces is accepted.
                if (nameTextBox.Text != string.Empty)
                {
                    GroupName = nameTextBox.Text;
                    DialogResult = true;
                }
                else
                    MessageBox.Show("A csoport nevét meg kell adni!", "Csoport mentése", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (nameTextBox.Text != string.Empty)
            {
                GroupName = nameTextBox.Text;
                DialogResult = true;
            }
            else
                MessageBox.Show("A csoport nevét meg kell adni!", "Csoport mentése", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Cancelling leaves GroupName unset, so it is meaningful only after a true DialogResult.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
