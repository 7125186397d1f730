using System.Windows;
using Markers.ViewModel;
using Divelements.SandDock;
using System.Windows.Media;
using System.Drawing.Drawing2D;
using Markers.View.Charting;
using System.Drawing;
using Markers.View.Charting.Extensions;
using Microsoft.Win32;
using System.Windows.Controls;
namespace Markers.View
{
    /// <summary>
    /// Interaction logic for ChartSettingsWindow.xaml
    /// </summary>
    public partial class ChartSettingsWindow : Window, ICachedSettingsWindow<ChartGroup>
    {
        /// <summary>
        /// The chart whose settings are edited
        /// </summary>
        protected ChartGroup settingsSource;
        /// <summary>
        /// Gets or sets the settings source.
        /// </summary>
        /// <value>The settings source.</value>
        public ChartGroup SettingsSource
        {
            get { return settingsSource; }
            set
            {
                if (settingsSource != value)
                {
                    settingsSource = value;
                    // Before Loaded the view model is not available, so a source set from the
                    // constructor is only cached in the Loaded handler; later changes refresh the
                    // fields at once.
                    if (viewModel != null)
                        SetupCache();
                }

            }
        }

        /// <summary>
        /// The view model for the window
        /// </summary>
        protected ChartSettingsViewModel viewModel;


        /// <summary>
        /// Initializes a new instance of the <see cref="ChartSettingsWindow"/> class.
        /// </summary>
        public ChartSettingsWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ChartSettingsWindow"/> class.
        /// </summary>
        /// <param name="chartSource">The chart as source.</param>
        public ChartSettingsWindow(ChartGroup chartSource)
            : this()
        {
            SettingsSource = chartSource;
            this.Loaded += new RoutedEventHandler(ChartSettingsWindow_Loaded);

        }

        private void ChartSettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The view model comes from the DataContext declared in XAML, so it is only read once
            // the window has loaded; until then viewModel is null.
            this.viewModel = this.DataContext as ChartSettingsViewModel;
            if (settingsSource != null)
            {
                SetupCache();
            }
        }

        #region ICachedSettingsWindow Members

        /// <summary>
        /// Setups the cache.
        /// </summary>
        public void SetupCache()
        {

            //setup color based on source view parameters
            ChartGrid grid = this.settingsSource.GetMainChartGrid();
            this.viewModel.GridLineWidth = (int)(grid.LineWidth);
            this.viewModel.IsChartGridEnabled = grid.IsGridEnabled;
            this.viewModel.IsGridLanesEnabled = grid.IsColorLanesEnabled;
            this.viewModel.GridColor = new SolidColorBrush(grid.Color.ToMediaColor());
            this.viewModel.GridDashStyle = grid.DashStyle.ToMediaDashStyle();
            this.viewModel.IsGradientGridLanesEnabled = grid.IsColorTransitionEnabled;
            this.viewModel.GridLaneColor = new SolidColorBrush(grid.BackgroundColor.ToMediaColor());
            this.viewModel.GridLaneColorAlt = new SolidColorBrush(grid.BackgroundColorAlt.ToMediaColor());
            this.viewModel.BackgroundColor = new SolidColorBrush(this.settingsSource.BackgroundColor);
            this.planningAreaControl.PlanningPercent = this.settingsSource.MainAxisPlanningAreaSize;
            this.viewModel.IsGradientBackgroundEnabled = this.settingsSource.IsGradientBackgroundEnabled;
            this.viewModel.GradientBackgroundColorStart = new SolidColorBrush(this.settingsSource.GradientBackgroundColorStart);
            this.viewModel.GradientBackgroundColorEnd = new SolidColorBrush(this.settingsSource.GradientBackgroundColorEnd);
            // The view model holds the angle 90 degrees lower than the chart does; ConfirmUpates
            // adds the 90 back, so a chart angle of 90 shows as 0 and is saved as 90 again. Both
            // offsets must change together.
            this.viewModel.GradientBackgroundAngle = this.settingsSource.GradientBackgroundAngle - 90;

            LastPriceLevel lastPriceLevel = settingsSource.GetLastPriceLevel();

            this.viewModel.LastPriceDashStyle = lastPriceLevel.DashStyle.ToMediaDashStyle();
            this.viewModel.LastPriceMarkerColor = lastPriceLevel.Brush;
            this.viewModel.LastPriceMarkerLineWidth = lastPriceLevel.Width;
            this.viewModel.IsLastPriceMarkerEnabled = lastPriceLevel.IsVisible;
        }
        /// <summary>
        /// Confirms the upates.
        /// </summary>
        public void ConfirmUpates()
        {
            //source update - chart settings
            ChartGrid grid = this.settingsSource.GetMainChartGrid();
            // The view model keeps the grid width as an int; SetupCache truncates the chart's
            // float width, so a width of 1.5 comes back as 1.
            grid.LineWidth = (float)(this.viewModel.GridLineWidth);
            grid.IsGridEnabled = this.viewModel.IsChartGridEnabled;
            grid.IsColorLanesEnabled = this.viewModel.IsGridLanesEnabled;
            grid.Color = this.viewModel.GridColor.Color.ToDrawingColor();
            grid.DashStyle = this.viewModel.GridDashStyle.ToDrawingDashStyle();
            grid.IsColorTransitionEnabled = viewModel.IsGradientGridLanesEnabled;
            grid.BackgroundColor = viewModel.GridLaneColor.Color.ToDrawingColor();
            grid.BackgroundColorAlt = viewModel.GridLaneColorAlt.Color.ToDrawingColor();
            // The edited main grid is written back through UpdateChartGrids, so its settings reach
            // the chart's other grids as well.
            this.settingsSource.UpdateChartGrids(grid);

            this.settingsSource.BackgroundColor = this.viewModel.BackgroundColor.Color;
            // The planning area is read from the control directly because it is not bound to the
            // view model.
            this.settingsSource.MainAxisPlanningAreaSize = this.planningAreaControl.PlanningPercent;
            // Adds back the 90 subtracted in SetupCache, so an unchanged dialog writes the chart's
            // original gradient angle.
            this.settingsSource.SetGradientScheme(viewModel.IsGradientBackgroundEnabled, viewModel.GradientBackgroundColorStart.Color, viewModel.GradientBackgroundColorEnd.Color, this.viewModel.GradientBackgroundAngle + 90);


            var lastPriceLevel = settingsSource.GetLastPriceLevel();

            lastPriceLevel.DashStyle = this.viewModel.LastPriceDashStyle.ToDrawingDashStyle();
            // The marker brush is assigned directly, so the chart and the view model hold the same
            // brush object.
            lastPriceLevel.Brush = this.viewModel.LastPriceMarkerColor;
            lastPriceLevel.Width = this.viewModel.LastPriceMarkerLineWidth;
            lastPriceLevel.IsVisible = this.viewModel.IsLastPriceMarkerEnabled;
        }

        #endregion

        #region Event handler


        /// <summary>
        /// Cancel button command handler.
        /// </summary>
        /// <param name="sender">Dependency object.</param>
        /// <param name="e">Contains event data.</param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog without calling ConfirmUpates, so the chart
            // keeps its previous settings.
            this.DialogResult = false;

        }

        /// <summary>
        /// OK button command handler.
        /// </summary>
        /// <param name="sender">Dependency object.</param>
        /// <param name="e">Contains event data.</param>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Changes are written to the chart before DialogResult is set, because setting
            // DialogResult closes the window.
            ConfirmUpates();

            DialogResult = true;

        }


        /// <summary>
        /// Handles the Click event of the ReverseGradient control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ReverseGradient_Click(object sender, RoutedEventArgs e)
        {
            // The combos are bound two-way to the gradient start and end, so swapping their
            // selections also swaps the view model values and the preview box.
            var temp = this.colorCombo1.SelectedColor;
            // The end colour is wrapped in a new brush rather than assigned directly, so the two
            // combos never end up sharing one brush instance after the swap.
            this.colorCombo1.SelectedColor = new SolidColorBrush(colorCombo2.SelectedColor.Color);
            this.colorCombo2.SelectedColor = temp;
        }
        #endregion

    }
}
