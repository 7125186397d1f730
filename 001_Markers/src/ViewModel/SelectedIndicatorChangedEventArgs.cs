using System;
using Markers.Base;

namespace Markers.ViewModel {
    /// <summary>
    /// This class holds information about the changed indicator
    /// </summary>
    public class SelectedIndicatorChangedEventArgs : EventArgs {
        #region Propreties
        /// <summary>
        /// Gets or sets the Type of the indicator, which was selected
        /// </summary>
        public IndicatorType? Type { get; set; }
        #endregion
    }
}
