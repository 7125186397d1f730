using System;
using Markers.Base;

namespace Markers.ViewModel {
    /// <summary>
    /// This class holds information about the changed chart drawing
    /// </summary>
    public class SelectedChartDrawingChangedEventArgs : EventArgs {
        #region Propreties
        /// <summary>
        /// Gets or sets the type of the chart drawing, which was selected
        /// </summary>
        public DrawingType? Type { get; set; }
        #endregion
    }
}
