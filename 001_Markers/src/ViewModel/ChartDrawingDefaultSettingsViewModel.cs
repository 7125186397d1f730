/*
 * Holds the default appearance settings for one kind of chart drawing so that a settings view can
 * bind to them. Almost every property setter compares the incoming value with the stored one and
 * raises PropertyChanged only when they differ, so bindings refresh only on real changes.
 * IsRightExtension is the exception: it raises the event on every assignment. Type and
 * FriendlyName are plain auto-properties that raise no notification, so the view does not see
 * later changes to them.
 */
using System;
using System.Collections.ObjectModel;

using Markers.View.Charting;
using Markers.Base;

namespace Markers.ViewModel
{
    /// <summary>
    /// One instance per drawing type, exposing its default line, color, font, percent and alignment
    /// settings. Change notification comes from the INotifyPropertyChanged implementation at the
    /// bottom of the class.
    /// </summary>
    public class ChartDrawingDefaultSettingsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for BaseLineWidth; it starts at 0 until a value is assigned.
        /// </summary>
        private float baseLineWidth;

        /// <summary>
        /// Set once to identify the drawing; assigning it later does not notify bound views.
        /// </summary>
        public DrawingType Type { get; set; }
        public string FriendlyName { get; set; }

        
        public float BaseLineWidth
        {
            get { return baseLineWidth; }
            set
            {
                // The float comparison is exact, so assigning the same width again raises nothing.
                if (baseLineWidth != value)
                {
                    baseLineWidth = value;
                    OnPropertyChanged("BaseLineWidth");
                }
            }
        }

        private System.Windows.Media.SolidColorBrush color;
        /// <summary>
        /// SolidColorBrush has no equality operator of its own, so this comparison is by reference.
        /// A new brush with the same color as the old one still counts as a change and raises the
        /// event.
        /// </summary>
        public System.Windows.Media.SolidColorBrush Color
        {
            get { return color; }
            set
            {
                if (color != value)
                {
                    color = value;
                    OnPropertyChanged("Color");
                }
            }
        }

        private int squareRootLevel;
        /// <summary>
        /// Stored and announced as given; the setter puts no range check on the value.
        /// </summary>
        public int SquareRootLevel
        {
            get { return squareRootLevel; }
            set
            {
                if (squareRootLevel != value)
                {
                    squareRootLevel = value;
                    OnPropertyChanged("SquareRootLevel");
                }
            }
        }

        private bool isItalic;
        public bool IsItalic
        {
            get { return isItalic; }
            set
            {
                if (isItalic != value)
                {
                    isItalic = value;
                    OnPropertyChanged("IsItalic");
                }
            }
        }

        private bool isBold;
        public bool IsBold
        {
            get { return isBold; }
            set
            {
                if (isBold != value)
                {
                    isBold = value;
                    OnPropertyChanged("IsBold");
                }
            }
        }

        private System.Windows.Media.FontFamily fontFamily;
        public System.Windows.Media.FontFamily FontFamily
        {
            get { return fontFamily; }
            set
            {
                if (fontFamily != value)
                {
                    fontFamily = value;
                    OnPropertyChanged("FontFamily");
                }
            }
        }

        private ObservableCollection<float> percentList;
        /// <summary>
        /// Only replacing the whole collection raises PropertyChanged here. Adding or removing
        /// percentages is reported by the ObservableCollection's own CollectionChanged event
        /// instead. The field is null until a collection is assigned.
        /// </summary>
        public ObservableCollection<float> PercentList
        {
            get { return percentList; }
            set
            {
                if (percentList != value)
                {
                    percentList = value;
                    OnPropertyChanged("PercentList");
                }
            }
        }

        private bool isRightExtension;
        public bool IsRightExtension
        {
            get { return isRightExtension; }
            // There is no equality check here, so every assignment raises PropertyChanged, even
            // one that repeats the current value.
            set
            {
                isRightExtension = value;
                OnPropertyChanged("IsRightExtension");
            }
        }

        private DrawElementTextHorizontalAlignment alignment;
        /// <summary>
        /// Compared as an enum value, so a repeated alignment is ignored.
        /// </summary>
        public DrawElementTextHorizontalAlignment Alignment
        {
            get { return alignment; }
            set
            {
                if (alignment != value)
                {
                    alignment = value;
                    OnPropertyChanged("Alignment");
                }
            }
        }

        #region INotifyPropertyChanged Members
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name if anything is subscribed, and does nothing
        /// otherwise. The name must match the property's name exactly for a binding to refresh. The
        /// method is virtual so that subclasses can intercept notifications.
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
