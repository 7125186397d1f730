namespace Markers.UserControls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The test panel.
    /// </summary>
    public partial class TestPanel : UserControl
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TestPanel"/> class.
        /// </summary>
        public TestPanel()
        {
            // Builds the element tree from TestPanel.xaml; named elements such as tbUser and
            // popupDetails stay null until this runs.
            this.InitializeComponent();
        } 

        #endregion
    }
}
