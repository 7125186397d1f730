using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Markers.View.Charting.UserControls.Controls
{
    /// <summary>
    /// Shows how the main axis splits between the plotted bars and the empty planning area on the
    /// right, with a splitter to move the border. PlanningPercent is the axis scale factor: 1 plus
    /// the planning share, so 1.1 is 90 percent plotting and 10 percent planning.
    /// </summary>
    public partial class PlanningAreaControl : UserControl
    {
        private double planningPercent;

        public PlanningAreaControl()
        {
            InitializeComponent();
            PlanningPercent = 1.1;
        }

        /// <summary>
        /// The planning share is kept between 1 and 99 percent, in whole percents as the splitter
        /// gives them.
        /// </summary>
        public double PlanningPercent
        {
            get { return planningPercent; }
            set
            {
                int planning = (int)Math.Round((value - 1) * 100);
                planning = Math.Max(1, Math.Min(99, planning));
                planningPercent = (100.0 + planning) / 100;
                ShowShares(planning);
            }
        }

        private void ShowShares(int planning)
        {
            plottingColumn.Width = new GridLength(100 - planning, GridUnitType.Star);
            planningColumn.Width = new GridLength(planning, GridUnitType.Star);
            plottingText.Text = string.Format("Rajzterület {0}%", 100 - planning);
            planningText.Text = string.Format("Tervezési terület {0}%", planning);
        }

        /// <summary>
        /// The splitter has already resized both columns (as star widths in the ratio of their new
        /// sizes); the planning share is the right column's part of the two.
        /// </summary>
        private void GridSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            double total = plottingColumn.Width.Value + planningColumn.Width.Value;
            if (total <= 0)
            {
                return;
            }
            PlanningPercent = 1 + planningColumn.Width.Value / total;
        }
    }
}
