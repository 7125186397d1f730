/*
 * Plain data holder for the main window's size, offsets from its screen's working area,
 * WindowState and monitor index. AppConfig.GetMainWindowState fills it, and setting its properties
 * does not mark AppConfig as changed.
 */
using System.Windows;

namespace Markers.Model
{
    public class MainWindowState
    {
        
        public double Width
        {
            get;
            set;
        }

        public double Height
        {
            get;
            set;
        }

        public double Top
        {
            get;
            set;
        }

        public double Left
        {
            get;
            set;
        }

        public WindowState WindowState
        {
            get;
            set;
        }


        public int MonitorNumber
        {
            get;
            set;
        }
    }
}
