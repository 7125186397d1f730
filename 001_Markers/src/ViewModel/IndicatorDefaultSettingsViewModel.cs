/*
 * Holds the default settings for one indicator type: line width, up to three periods, three
 * colors, visibility flags and several enum choices. Each setter raises PropertyChanged only when
 * the value really changes. Changing any of the three periods also rebuilds PeriodText, a display
 * string that lists the periods in brackets. PeriodText is announced before the period that caused
 * the change.
 */
using System;

using Markers.Base;

namespace Markers.ViewModel
{
    /// <summary>
    /// One instance per indicator type. PeriodText is derived from Period, Period2 and Period3 and
    /// is kept in step with them by their setters.
    /// </summary>
    public class IndicatorDefaultSettingsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields follow. Periods default to 0, and 0 means "not shown" in PeriodText.
        /// </summary>
        private float baseLineWidth;
        /// <summary>
        /// Plain auto-properties with no notification; changes after binding are not pushed to the
        /// view.
        /// </summary>
        public IndicatorType Type { get; set; }
        public string FriendlyName { get; set; }
        private decimal period;
        private decimal period2;
        private decimal period3;
        private System.Windows.Media.SolidColorBrush color;
        private System.Windows.Media.SolidColorBrush color2;
        private System.Windows.Media.SolidColorBrush color3;
        private bool isAverageVisible;
        private bool isHistogramVisible;

        /// <summary>
        /// These enum fields start at each enum's default (zero) value until they are assigned.
        /// </summary>
        private MVASource mvaSource;
        private MAType macdType;
        private StochasticType stochasticType;
        private ATRType atrType;

        public float BaseLineWidth
        {
            get { return baseLineWidth; }
            set
            {
                if (baseLineWidth != value)
                {
                    baseLineWidth = value;
                    OnPropertyChanged("BaseLineWidth");
                }
            }
        }

        public decimal Period
        {
            get { return period; }
            set
            {
                // Because of this check, assigning 0 to a fresh instance does not rebuild
                // PeriodText, which then stays null rather than becoming "()".
                if (period != value)
                {
                    period = value;
                    // The text is rebuilt before "Period" is announced, so a handler for Period
                    // already sees the updated PeriodText.
                    SetPeriodText();
                    OnPropertyChanged("Period");
                }
            }
        }

        public decimal Period2
        {
            get { return period2; }
            set
            {
                if (period2 != value)
                {
                    period2 = value;
                    // Period2 feeds the second slot of PeriodText, for example ", 3" when it is 3.
                    SetPeriodText();
                    OnPropertyChanged("Period2");
                }
            }
        }

        public decimal Period3
        {
            get { return period3; }
            set
            {
                if (period3 != value)
                {
                    period3 = value;
                    // Period3 feeds the third slot of PeriodText; 0 leaves that slot out.
                    SetPeriodText();
                    OnPropertyChanged("Period3");
                }
            }
        }

        public System.Windows.Media.SolidColorBrush Color
        {
            get { return color; }
            set
            {
                // Brushes are compared by reference, so an equal-looking new brush still raises
                // the event.
                if (color != value)
                {
                    color = value;
                    OnPropertyChanged("Color");
                }
            }
        }

        public System.Windows.Media.SolidColorBrush Color2
        {
            get { return color2; }
            set
            {
                if (color2 != value)
                {
                    color2 = value;
                    OnPropertyChanged("Color2");
                }
            }
        }

        public System.Windows.Media.SolidColorBrush Color3
        {
            get { return color3; }
            set
            {
                if (color3 != value)
                {
                    color3 = value;
                    OnPropertyChanged("Color3");
                }
            }
        }
        
        public bool IsAverageVisible
        {
            get { return isAverageVisible; }
            set
            {
                if (isAverageVisible != value)
                {
                    isAverageVisible = value;
                    OnPropertyChanged("IsAverageVisible");
                }
            }
        }

        public bool IsHistogramVisible
        {
            get { return isHistogramVisible; }
            set
            {
                if (isHistogramVisible != value)
                {
                    isHistogramVisible = value;
                    OnPropertyChanged("IsHistogramVisible");
                }
            }
        }

        public MVASource MVASource
        {
            get { return mvaSource; }
            set
            {
                if (mvaSource != value)
                {
                    mvaSource = value;
                    OnPropertyChanged("MVASource");
                }
            }
        }

        public MAType MACDType
        {
            get { return macdType; }
            set
            {
                if (macdType != value)
                {
                    macdType = value;
                    OnPropertyChanged("MACDType");
                }
            }
        }

        public StochasticType StochasticType
        {
            get { return stochasticType; }
            set
            {
                if (stochasticType != value)
                {
                    stochasticType = value;
                    OnPropertyChanged("StochasticType");
                }
            }
        }

        public ATRType ATRType
        {
            get { return atrType; }
            set
            {
                if (atrType != value)
                {
                    atrType = value;
                    OnPropertyChanged("ATRType");
                }
            }
        }

        private string periodText;
        /// <summary>
        /// Normally written only by SetPeriodText. Assigning it directly is possible, but the next
        /// change to any period overwrites it.
        /// </summary>
        public string PeriodText
        {
            get { return periodText; }
            set
            {
                if (periodText != value)
                {
                    periodText = value;
                    OnPropertyChanged("PeriodText");
                }
            }
        }
        /// <summary>
        /// Builds "(" plus each non-zero period plus ")", with ", " before the second and third.
        /// Example: Period 14, Period2 3, Period3 0 gives "(14, 3)". All zero gives "()". Each zero
        /// slot is skipped on its own, so Period 0 with Period2 5 gives "(, 5)". decimal.ToString
        /// uses the current culture, so 14.5 may appear as "14,5".
        /// </summary>
        private void SetPeriodText()
        {
            this.PeriodText = "(" +
                ((this.Period != 0) ? this.Period.ToString() : "") +
                ((this.Period2 != 0) ? ", " + this.Period2.ToString() : "") +
                ((this.Period3 != 0) ? ", " + this.Period3.ToString() : "") +
                ")";
        }

        #region INotifyPropertyChanged Members
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Virtual so that subclasses can hook notifications; with no subscribers nothing happens.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
