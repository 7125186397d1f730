using System.Windows;

namespace Markers
{
    /// <summary>
    /// The program's start: keeps the command-line arguments for MainWindow, which StartupUri creates once as the main window.
    /// </summary>
    public partial class App : Application
    {
        public static string[] StartupArgs { get; private set; } = new string[0];

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            StartupArgs = e.Args;
        }
    }
}
