/*
 * Code-behind for the login window that connects a LoginViewModel taken from DataContext to the
 * controls that cannot be bound directly. Loaded subscribes to the view model's PropertyChanged,
 * so each change of Error is rendered in Browser as HTML. The Navigating handler keeps Browser on
 * that content and hands absolute http, https and mailto links to the shell. The password is
 * copied into PasswordBox once and copied back on each edit. Proceed forwards to the view model
 * only after account validation.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Navigation;
using Markers.Help;
using Markers.ViewModel;

namespace Markers.View
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        LoginViewModel vm;
        static bool willNavigate;

        public LoginWindow()
        {
            InitializeComponent();
            KeyDown += LoginWindow_KeyDown;
            Loaded += LoginWindow_Loaded;
        }

        private void LoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext must already be a LoginViewModel when Loaded fires, because the direct
            // cast throws otherwise.
            vm = (LoginViewModel)DataContext;
            vm.PropertyChanged += vm_PropertyChanged;
            Browser.Navigating += Browser_Navigating;
            // A PasswordBox cannot be bound, so the remembered password is filled in here.
            PasswordBox.Password = vm.Password ?? string.Empty;
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((LoginViewModel)DataContext).Password = PasswordBox.Password;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Proceed();
        }

        private void TrialLogin_Click(object sender, RoutedEventArgs e)
        {
            ((LoginViewModel)DataContext).TestLogin();
        }

        void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Navigations without a Uri are left alone and proceed normally.
            if (e.Uri == null) return;

            // Every navigation with a Uri is cancelled, so the browser never leaves the error
            // content; allowed links only open outside the window.
            e.Cancel = true;

            // Relative links and any other scheme are dropped silently.
            if (!e.Uri.IsAbsoluteUri
                || (e.Uri.Scheme != Uri.UriSchemeHttp && e.Uri.Scheme != Uri.UriSchemeHttps && e.Uri.Scheme != Uri.UriSchemeMailto))
                return;

            Process.Start(new ProcessStartInfo {FileName = e.Uri.ToString()});
        }

        void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Error")
            {
                Browser.NavigateToString(vm.Error);
            }
        }

        private void LoginWindow_KeyDown(object sender, KeyEventArgs e)
        {
            BuiltInHelpManager.Instance.CheckInput(this, e);
        }

        private void MessageBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Adds the message area's current height to the window height on each size change of
            // the message block.
            Height = Height + MessageArea.ActualHeight;
        }

        private void proxyExpander_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only the change in size is applied, so an expander that grows by 80 makes the window
            // 80 taller, and collapsing it takes the same amount back.
            Height = Height + (e.NewSize.Height - e.PreviousSize.Height);
        }

        /// <summary>
        /// Does nothing unless IsAccountInfoValidated is true, so calls made before validation are
        /// ignored.
        /// </summary>
        public void Proceed()
        {
            var vm = (LoginViewModel)DataContext;

            if (vm.IsAccountInfoValidated)
            {
                vm.Proceed();
            }
        }
    }
}
