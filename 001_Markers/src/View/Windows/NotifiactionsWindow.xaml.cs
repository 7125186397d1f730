using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace Markers.View.Windows
{
    /// <summary>
    /// Lists the strategy signals, newest first. MainWindow creates it once and places it at the
    /// top right of the work area; each new notification shows it. The user's close only hides it
    /// and drops the shown notifications; it really closes once IsApplicationClosing is set.
    /// </summary>
    public partial class NotifiactionsWindow : Window
    {
        public NotifiactionsWindow()
        {
            Notifications = new ObservableCollection<Notification>();
            InitializeComponent();
        }

        public ObservableCollection<Notification> Notifications { get; private set; }

        public bool IsApplicationClosing { get; set; }

        public void AddNotification(Notification notification)
        {
            Notifications.Insert(0, notification);

            if (!IsVisible)
            {
                Show();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!IsApplicationClosing)
            {
                e.Cancel = true;
                Hide();
                Notifications.Clear();
            }
        }
    }
}
