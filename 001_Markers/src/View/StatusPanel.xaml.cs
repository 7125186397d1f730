/*
 * Status bar control that shows how many server-related issues the Logger holds, opens the log
 * viewer, toggles streaming and sends those issues as a report. On load, the issue count is bound
 * one-way to a text block. Sending a report disables the main window's UI until
 * CommunicationManager raises IssueReported. That handler re-enables the UI, shows a confirmation,
 * unsubscribes itself and clears the issue list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using Markers.Communication;
using Markers.Model.Infrastructure;
using Markers.ViewModel;

namespace Markers.View
{
    /// <summary>
    /// Interaction logic for StatusPanel.xaml
    /// </summary>
    public partial class StatusPanel : UserControl
    {
        private ConnectivityPanelViewModel viewModel;

        public StatusPanel()
        {
            InitializeComponent();
            Loaded += StatusPanel_Loaded;
        }

        private void StatusPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // The as-cast leaves viewModel null if DataContext is of another type, and
            // ToggleStream_Click relies on it being set.
            viewModel = this.DataContext as ConnectivityPanelViewModel;

            var binding = new Binding();
            binding.Source = Logger.Instance.ServerRelatedIssues;
            binding.Path = new PropertyPath("Count");
            binding.Mode = BindingMode.OneWay;

            technicalIssuesTbl.SetBinding(TextBlock.TextProperty, binding);
        }
        private void ShowLog_Click(object sender, RoutedEventArgs e)
        {
            LogViewer logViewer = null;

            // The open windows are scanned only when more than two exist; otherwise a new
            // LogViewer is always created.
            if (Application.Current.Windows.Count > 2)
            {
                foreach (Window window in Application.Current.Windows)
                {
                    if (window is LogViewer)
                    {
                        logViewer = window as LogViewer;
                        break;
                    }
                }
            }

            // When a LogViewer is already open, nothing happens.
            if (logViewer == null)
            {
                var dialog = new LogViewer() { Owner = Application.Current.MainWindow };
                dialog.Show();
            }
        }

        private void ToggleStream_Click(object sender, RoutedEventArgs e)
        {
            Logger.Instance.Log(ModelResources.Logger_Group_Stream + " Streaming állapotának manuális módosítása.", Logger.LogType.Information);
            viewModel.ToggleStreaming();
        }

        private void SendTechnicalReport_Click(object sender, RoutedEventArgs e)
        {
            var comm = CommunicationManager.Instance;
            // The subscription comes before ReportIssue, so a confirmation raised during the call
            // is not missed; the handler removes itself.
            comm.IssueReported += IssueReported;

            var report = string.Empty;
            // Each issue becomes its own line with a trailing newline; for example, two issues "a"
            // and "b" give "a", newline, "b", newline.
            foreach(var issue in Logger.Instance.ServerRelatedIssues)
            {
                report += issue + Environment.NewLine;
            }

            comm.ReportIssue(report, ReportSubject.Test);

            ((MainWindow)Application.Current.MainWindow).viewModel.BusyIndicatorContent = "Üzenet küldés folyamatban...";
            ((MainWindow)Application.Current.MainWindow).viewModel.DisableUI = true;
        }

        private void IssueReported(object sender, EventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).viewModel.DisableUI = false;
            MessageBox.Show("Az üzenet kézbesítését a szerver visszaigazolta.", "Információ", MessageBoxButton.OK, MessageBoxImage.Information);
            CommunicationManager.Instance.IssueReported -= IssueReported;

            // The list is cleared only after the server confirms delivery, so the next report
            // carries only issues logged later.
            Logger.Instance.ServerRelatedIssues.Clear();
        }
    }
}
