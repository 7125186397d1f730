/*
 * Shows the logger's in-memory entries in a window and lets the user send them, with a typed
 * comment, as an issue report through the shared communication manager. A bool dependency property
 * controls whether the reporting panel is shown, and a button flips it. Once the server confirms
 * delivery, the handler removes its own subscription and hides the panel again.
 */
using System;
using System.Windows;
using Markers.Communication;
using Markers.Model.Infrastructure;

namespace Markers
{
    /// <summary>
    /// Interaction logic for LogViewer.xaml
    /// </summary>
    public partial class LogViewer : Window
    {
        /// <summary>
        /// Registered as a dependency property so the XAML can bind to it; the default of false
        /// keeps the reporting panel hidden when the window opens.
        /// </summary>
        public static readonly DependencyProperty IsReportingLayoutVisibleProperty =
            DependencyProperty.Register ("IsReportingLayoutVisible", typeof (bool), typeof (LogViewer), new UIPropertyMetadata (default(bool)));

        public bool IsReportingLayoutVisible
        {
            get { return (bool)GetValue (IsReportingLayoutVisibleProperty); }
            set { SetValue (IsReportingLayoutVisibleProperty, value); }
        }

        CommunicationManager commManager = CommunicationManager.Instance;


        public LogViewer ()
        {
            InitializeComponent ();
            // The list is bound straight to the logger's observable cache, so entries logged while
            // the window is open appear without a refresh.
            logEntriesView.ItemsSource = Logger.Instance.LogCache;
            logDirTbl.Text = Logger.Instance.LogDirectoryPath;
        }


        private void OK_Click (object sender, RoutedEventArgs e)
        {
            Close ();
        }


        private void Report_Click (object sender, RoutedEventArgs e)
        {
            // The handler is attached before the report is sent so the confirmation cannot be
            // missed.
            commManager.IssueReported += IssueReported;
            string messageMask = ModelResources.Logger_CommentedMessageMask;
            // The mask receives the comment as {0}, the whole log text as {1} and
            // ReportSubject.Test as {2}.
            commManager.ReportIssue (string.Format (messageMask, commentTb.Text, Logger.Instance.ToString (), ReportSubject.Test), ReportSubject.ProductOwner);
        }

        private void IssueReported (object sender, EventArgs e)
        {
            MessageBox.Show (this, "Az üzenet kézbesítését a szerver visszaigazolta.", "Információ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            commManager.IssueReported -= IssueReported;
            this.IsReportingLayoutVisible = false;
        }

        private void ToggleLayout_Click (object sender, RoutedEventArgs e)
        {
            this.IsReportingLayoutVisible = !this.IsReportingLayoutVisible;
        }
    }
}
