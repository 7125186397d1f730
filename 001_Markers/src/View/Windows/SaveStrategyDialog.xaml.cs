using System.Collections.ObjectModel;
using System.Windows;
using Markers.View.Charting.Compatibility;

namespace Markers.View.Windows
{
    /// <summary>
    /// Asks for the name of a strategy to save and the group to save it in. A group made with
    /// "Új csoport..." (NewStrategyGroupDialog) is added to the groups at once and selected.
    /// </summary>
    public partial class SaveStrategyDialog : Window
    {
        private readonly ObservableCollection<StrategyTreeItemGroup> strategyGroups;

        public SaveStrategyDialog(ObservableCollection<StrategyTreeItemGroup> strategyGroups)
        {
            InitializeComponent();

            this.strategyGroups = strategyGroups;
            groupComboBox.ItemsSource = strategyGroups;
            if (strategyGroups.Count > 0)
            {
                groupComboBox.SelectedIndex = 0;
            }
            nameTextBox.Focus();
        }

        /// <summary>
        /// Set only when the dialog is closed with Save.
        /// </summary>
        public string StrategyName { get; private set; }

        public StrategyTreeItemGroup StrategyGroup { get; private set; }

        private void NewGroupButton_Click(object sender, RoutedEventArgs e)
        {
            NewStrategyGroupDialog dialog = new NewStrategyGroupDialog { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };

            if (dialog.ShowDialog() == true)
            {
                StrategyTreeItemGroup group = new StrategyTreeItemGroup { Name = dialog.GroupName };
                strategyGroups.Add(group);
                groupComboBox.SelectedItem = group;
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (nameTextBox.Text == string.Empty)
            {
                MessageBox.Show("A stratégia nevét meg kell adni!", "Stratégia mentése", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (groupComboBox.SelectedItem == null)
            {
                MessageBox.Show("Válasszon csoportot, vagy hozzon létre újat!", "Stratégia mentése", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            StrategyName = nameTextBox.Text;
            StrategyGroup = groupComboBox.SelectedItem as StrategyTreeItemGroup;
            DialogResult = true;
        }
    }
}
