/*
 * WPF user control code-behind whose constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Markers.View
{
    public partial class TestPanelI2 : UserControl
    {
        public TestPanelI2()
        {
            // Named markup elements stay null until this runs.
            InitializeComponent();
        }
    }
}
