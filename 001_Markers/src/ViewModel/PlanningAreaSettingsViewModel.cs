using System.Windows.Media;

namespace Markers.ViewModel {
    /// <summary>
    /// Holds the settings for plotting and planning areas
    /// </summary>
    public class PlanningAreaSettingsViewModel : MarkersViewModel {
        #region Fields
        /// <summary>
        /// The percents start at 0 and the brushes at null until they are set, so bound views see
        /// those values first.
        /// </summary>
        private int plottingAreaPercent;
        private int planningAreaPercent;
        private Brush plottingAreaColor;
        private Brush planningAreaColor;

        private double thresholdWidth;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the PlottingAreaPercent 
        /// </summary>
        public int PlottingAreaPercent {
            get { return plottingAreaPercent; }
            set {
                // Unlike ThresholdWidth, this setter notifies even when the value is unchanged. No
                // range check is made, and nothing keeps it summing to 100 with
                // PlanningAreaPercent.
                plottingAreaPercent = value;
                OnPropertyChanged("PlottingAreaPercent");
            }
        }

        /// <summary>
        /// Gets or sets the PlanningAreaPercent 
        /// </summary>
        public int PlanningAreaPercent {
            get { return planningAreaPercent; }
            set {
                planningAreaPercent = value;
                OnPropertyChanged("PlanningAreaPercent");
            }
        }

        /// <summary>
        /// Gets or sets the PlottingAreaColor 
        /// </summary>
        public Brush PlottingAreaColor {
            get { return plottingAreaColor; }
            set {
                // A null brush is stored and passed on to bindings as is.
                plottingAreaColor = value;
                OnPropertyChanged("PlottingAreaColor");
            }
        }

        /// <summary>
        /// Gets or sets the PlanningAreaColor 
        /// </summary>
        public Brush PlanningAreaColor {
            get { return planningAreaColor; }
            set {
                planningAreaColor = value;
                OnPropertyChanged("PlanningAreaColor");
            }
        }

        /// <summary>
        /// Gets or sets the ThresholdWidth
        /// </summary>
        public double ThresholdWidth {
            get { return thresholdWidth; }
            set {
                // Change notification is raised only when the width actually differs, so assigning
                // the current value does not refresh bindings. Note that NaN never equals itself,
                // so assigning NaN always notifies.
                if (thresholdWidth != value) {
                    thresholdWidth = value;
                    OnPropertyChanged("ThresholdWidth");
                }
            }
        }
        #endregion
    }
}
