/*
 * Dialog that shows a new version string and builds an installer file name and download URL from
 * DownloadVersion. The user can either open the link in a browser or download the installer into
 * the temp folder and start it. Version and DownloadVersion must be set before the window loads,
 * since Window_Loaded reads them. The downloading flag ties the async WebClient callbacks to
 * Window_Closing, which refuses to close while a transfer runs, and the buttons stay disabled
 * until the transfer finishes or fails.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Windows.Threading;
using System.Diagnostics;

namespace Markers.View.Windows
{
    public partial class NewVersionWindow : Window
    {
        public string Version { get; set; }

        public string DownloadVersion { get; set; }

        public NewVersionWindow()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link with the shell's default handler; marking the event handled stops the
            // Hyperlink from navigating itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private bool downloading = false;
        private string url = string.Empty;
        private string fileName = string.Empty;
        private string path = string.Empty;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Activate();
            this.Focus();

            verText.Text = Version;
            fileName = "MarkersSetup" + DownloadVersion + ".msi";
            path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), fileName);
            // The app setting NewVersionWindow.DownloadPath, when present, replaces the built-in
            // base address; either way the file name is appended directly, so the base must end
            // with a slash.
            url = (System.Configuration.ConfigurationManager.AppSettings["NewVersionWindow.DownloadPath"] ?? "http://downloads.example/program/") + fileName;
            downloadLink.NavigateUri = new Uri(url);
        }

        private void FreshButton_Click(object sender, RoutedEventArgs e)
        {
            CancelButton.IsEnabled = false;
            FreshButton.IsEnabled = false;

            try
            {
                System.Net.WebClient client = new System.Net.WebClient();
                client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(client_DownloadFileCompleted);
                client.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(client_DownloadProgressChanged);

                downloading = true;
                client.DownloadFileAsync(new Uri(url), path);
            }
            catch (Exception)
            {
                CancelButton.IsEnabled = true;
                FreshButton.IsEnabled = true;

                downloading = false;
            }
        }

        private void client_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            downloadProgress.Value = e.ProgressPercentage;
        }

        private void client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // Cleared first so that the Close call below is not cancelled by Window_Closing.
            downloading = false;
            if (e.Error != null || e.Cancelled)
            {
                CancelButton.IsEnabled = true;
                FreshButton.IsEnabled = true;
                return;
            }
            // Starts the downloaded .msi through the shell, then reports success to the caller.
            Process.Start(path);
            DialogResult = true;
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (downloading)
                e.Cancel = true;
        }
    }
}
