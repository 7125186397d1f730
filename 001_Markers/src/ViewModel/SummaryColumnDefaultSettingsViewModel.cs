/*
 * Settings objects for four views, which a settings screen can bind to: one summary column, the
 * offer book, the summary table and the trade list. Every class implements INotifyPropertyChanged
 * with the same pattern: a setter compares the new value with the stored one and raises
 * PropertyChanged, with the property's name, only on a real change. The classes hold no logic
 * beyond storing values, and they share no state with each other. Brush properties compare by
 * reference, so assigning a new brush always counts as a change.
 */
using System.Collections.Generic;

namespace Markers.ViewModel
{
    /// <summary>
    /// Visibility setting for one summary column. The column is identified by its Header text.
    /// </summary>
    public class SummaryColumnDefaultSettingsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Header raises no notification, so it should be set before the object is shown.
        /// </summary>
        public string Header { get; set; }
        /// <summary>
        /// Defaults to false, so a new column is hidden until IsVisible is set to true.
        /// </summary>
        private bool isVisible;
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (isVisible != value)
                {
                    isVisible = value;
                    OnPropertyChanged("IsVisible");
                }
            }
        }

        #region INotifyPropertyChanged Members
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when there are subscribers; the name must equal the property
        /// name for bindings to refresh.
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



    /// <summary>
    /// Appearance settings for the offer book: the background brushes for the bid and ask sides,
    /// the font, and grid-line visibility.
    /// </summary>
    public class OfferBookSettingsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private System.Windows.Media.SolidColorBrush bidsBackgroundColor;
        public System.Windows.Media.SolidColorBrush BidsBackgroundColor
        {
            get { return bidsBackgroundColor; }
            set
            {
                // SolidColorBrush is compared by reference here, so a new brush of the same color
                // still notifies.
                if (bidsBackgroundColor != value)
                {
                    bidsBackgroundColor = value;
                    OnPropertyChanged("BidsBackgroundColor");
                }
            }
        }

        private System.Windows.Media.SolidColorBrush asksBackgroundColor;
        public System.Windows.Media.SolidColorBrush AsksBackgroundColor
        {
            get { return asksBackgroundColor; }
            set
            {
                if (asksBackgroundColor != value)
                {
                    asksBackgroundColor = value;
                    OnPropertyChanged("AsksBackgroundColor");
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

        private int fontSize;
        /// <summary>
        /// Stored as given; zero or negative sizes are not rejected by this setter.
        /// </summary>
        public int FontSize
        {
            get { return fontSize; }
            set
            {
                if (fontSize != value)
                {
                    fontSize = value;
                    OnPropertyChanged("FontSize");
                }
            }
        }

        private bool isVisibleGridLine;
        /// <summary>
        /// Defaults to false until assigned.
        /// </summary>
        public bool IsVisibleGridLine
        {
            get { return isVisibleGridLine; }
            set
            {
                if (isVisibleGridLine != value)
                {
                    isVisibleGridLine = value;
                    OnPropertyChanged("IsVisibleGridLine");
                }
            }
        }

        #region INotifyPropertyChanged Members
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Same notification helper as the other classes; virtual so that a subclass can extend it.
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

    /// <summary>
    /// Appearance settings for the summary table: up, down and StagColor brushes, the font, grid
    /// lines and the list of columns.
    /// </summary>
    public class SummarySettingsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private System.Windows.Media.SolidColorBrush upColor;
        public System.Windows.Media.SolidColorBrush UpColor
        {
            get { return upColor; }
            set
            {
                if (upColor != value)
                {
                    upColor = value;
                    OnPropertyChanged("UpColor");
                }
            }
        }

        private System.Windows.Media.SolidColorBrush downColor;
        public System.Windows.Media.SolidColorBrush DownColor
        {
            get { return downColor; }
            set
            {
                if (downColor != value)
                {
                    downColor = value;
                    OnPropertyChanged("DownColor");
                }
            }
        }

        private System.Windows.Media.SolidColorBrush stagColor;
        /// <summary>
        /// StagColor is a third brush, kept next to UpColor and DownColor and stored and announced
        /// the same way.
        /// </summary>
        public System.Windows.Media.SolidColorBrush StagColor
        {
            get { return stagColor; }
            set
            {
                if (stagColor != value)
                {
                    stagColor = value;
                    OnPropertyChanged("StagColor");
                }
            }
        }

        private System.Windows.Media.FontFamily fontfamily;
        /// <summary>
        /// The backing field is named fontfamily in lower case, but the property and the
        /// notification still use "FontFamily".
        /// </summary>
        public System.Windows.Media.FontFamily FontFamily
        {
            get { return fontfamily; }
            set
            {
                if (fontfamily != value)
                {
                    fontfamily = value;
                    OnPropertyChanged("FontFamily");
                }
            }
        }

        private int fontSize;
        /// <summary>
        /// There is no range check on the size.
        /// </summary>
        public int FontSize
        {
            get { return fontSize; }
            set
            {
                if (fontSize != value)
                {
                    fontSize = value;
                    OnPropertyChanged("FontSize");
                }
            }
        }

        private bool isVisibleGridLine;
        public bool IsVisibleGridLine
        {
            get { return isVisibleGridLine; }
            set
            {
                if (isVisibleGridLine != value)
                {
                    isVisibleGridLine = value;
                    OnPropertyChanged("IsVisibleGridLine");
                }
            }
        }

        private List<SummaryColumn> columns;
        /// <summary>
        /// Columns is a plain List, so adding, removing or reordering columns raises no event. Only
        /// assigning a different list instance notifies bindings.
        /// </summary>
        public List<SummaryColumn> Columns
        {
            get { return columns; }
            set
            {
                if (columns != value)
                {
                    columns = value;
                    OnPropertyChanged("Columns");
                }
            }
        }

        /// <summary>
        /// Starts Columns as an empty list so that it is never null after construction. At this
        /// point nobody is subscribed yet, so the notification goes nowhere.
        /// </summary>
        public SummarySettingsViewModel()
        {
            this.Columns = new List<SummaryColumn>();
        }
        #region INotifyPropertyChanged Members
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name when a handler is attached.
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

    /// <summary>
    /// Appearance settings for the trade list. It has the same color, font and grid-line properties
    /// as the summary settings, but no column list.
    /// </summary>
    public class TradeListSettingsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private System.Windows.Media.SolidColorBrush upColor;
        public System.Windows.Media.SolidColorBrush UpColor
        {
            get { return upColor; }
            set
            {
                // Reference comparison: only a different brush object raises UpColor.
                if (upColor != value)
                {
                    upColor = value;
                    OnPropertyChanged("UpColor");
                }
            }
        }

        private System.Windows.Media.SolidColorBrush downColor;
        public System.Windows.Media.SolidColorBrush DownColor
        {
            get { return downColor; }
            set
            {
                if (downColor != value)
                {
                    downColor = value;
                    OnPropertyChanged("DownColor");
                }
            }
        }

        private System.Windows.Media.SolidColorBrush stagColor;
        public System.Windows.Media.SolidColorBrush StagColor
        {
            get { return stagColor; }
            set
            {
                if (stagColor != value)
                {
                    stagColor = value;
                    OnPropertyChanged("StagColor");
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

        private int fontSize;
        /// <summary>
        /// The size is accepted without a range check.
        /// </summary>
        public int FontSize
        {
            get { return fontSize; }
            set
            {
                if (fontSize != value)
                {
                    fontSize = value;
                    OnPropertyChanged("FontSize");
                }
            }
        }

        private bool isVisibleGridLine;
        /// <summary>
        /// Defaults to false, so grid lines start hidden until this is set.
        /// </summary>
        public bool IsVisibleGridLine
        {
            get { return isVisibleGridLine; }
            set
            {
                if (isVisibleGridLine != value)
                {
                    isVisibleGridLine = value;
                    OnPropertyChanged("IsVisibleGridLine");
                }
            }
        }

        #region INotifyPropertyChanged Members
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies subscribers of the changed property, and does nothing when none are attached.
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
