/*
 * Shows an RSS reader viewmodel in a dockable document window. The feed is refreshed on a
 * background thread every five minutes and also on demand from a menu item. Loading starts the
 * polling thread and closing stops it, and feed hyperlinks open externally only when they are
 * absolute http or https addresses.
 */
namespace Markers.View
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using Markers.Model;
    using Markers.ViewModel;
    using System.Windows.Resources;
    using System.Xml.Serialization;
    using System.Threading;


    /// <summary>
    /// Interaction logic for RssFeedDocument.xaml
    /// </summary>
    public partial class RssFeedDocument : MarkersDocumentWindow
    {

        /// <summary>
        /// Polling thread started on Loaded and set to null when the window closes.
        /// </summary>
        Thread thread;
        
        protected RssReaderViewModel viewModel;
       
        public RssFeedDocument()
        {
            InitializeComponent();
            Loaded += RssDocument_Loaded;
            Closed += RssFeedDocument_Closed;  
        }

        void RssFeedDocument_Closed(object sender, EventArgs e)
        {
            if(thread != null)
            {
                thread.Abort();
                thread.Interrupt();
                thread = null;
            }
        }

        public RssFeedDocument(Divelements.SandDock.DockSite site)
            : this()
        {
            DockSite = site;
        }

        public RssFeedDocument(Divelements.SandDock.DockSite site, RssReaderViewModel vm)
            : this(site){
            Guid = vm.PersistencyId;
            this.DataContext = vm;
            viewModel = vm;
        }

        /// <summary>
        /// A new polling thread is started on each Loaded event. Loaded can fire more than once for
        /// a docked window, so the thread an earlier Loaded started is aborted first.
        /// </summary>
        void RssDocument_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel = this.DataContext as RssReaderViewModel;
            if (thread != null)
            {
                thread.Abort();
                thread.Interrupt();
            }
            thread = new System.Threading.Thread(ThreadFunction);

            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Other schemes and relative links are not opened, yet the event is still marked handled
        /// so the hosting content does not navigate itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Uri uri = e.Uri;
            if (uri != null && uri.IsAbsoluteUri &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri));
            }
            e.Handled = true;
        }

        
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            viewModel.RefreshRSS();
        }

        /// <summary>
        /// Refreshes immediately, then every 300000 ms (five minutes), looping until the thread is
        /// stopped. As a background thread, it does not keep the process alive.
        /// </summary>
        public void  ThreadFunction()
        {
            while (true)
            {
                viewModel.RefreshRSS();
                System.Threading.Thread.Sleep(300000);
            }
        }
    }
}
