/*
 * Holds chart appearance settings (brushes, line widths, dash styles, on/off switches and sizes)
 * as properties that WPF bindings can observe. Each setter stores the new value and raises
 * PropertyChanged with the property's name, but only when the value differs from the stored one.
 * Four inputs also rebuild the derived GradientBackgroundColor through UpdateGradient: the
 * gradient start colour, the gradient end colour, the angle and the gradient switch. Listeners
 * therefore get two events for such a change: first for the input, then for the rebuilt brush.
 */
using System.Windows.Media;
using System.ComponentModel;

namespace Markers.ViewModel
{
    /// <summary>
    /// View model for chart display options; consumers bind to the public properties and refresh on
    /// PropertyChanged.
    /// </summary>
    public class ChartSettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// These fields are protected, so subclasses can read them. Writing a field directly skips
        /// the change notification, and for the gradient inputs it also skips the brush rebuild.
        /// </summary>
        protected SolidColorBrush backgroundColor;
        protected SolidColorBrush gradientBgColorStart;
        protected SolidColorBrush gradientBgColorEnd;
        protected int gradientBackgroundAngle;
        /// <summary>
        /// Derived value that only UpdateGradient produces; it is replaced with a new brush object
        /// on every rebuild.
        /// </summary>
        protected GradientBrush gradientBgColor;
        protected SolidColorBrush gridLaneColor;
        protected SolidColorBrush gridLaneColorAlt;
        protected bool isBgGradient;
        protected bool isGridLanesEnabled;
        protected bool isGradientGridLanesEnabled;
        protected bool isLastPriceMarkerEnabled;
        protected bool isChartGridEnabled;
        protected SolidColorBrush gridColor;
        protected SolidColorBrush lastPriceMarkerColor;
        protected int lastPriceMarkerLineWidth;
        protected int gridLineWidth;
        /// <summary>
        /// Unlike the other fields, these two are private, so subclasses must go through the
        /// properties to change them.
        /// </summary>
        private int defaultViewportSize;
        private double planningAreaSize;
        protected DashStyle lastPriceDashStyle;
        protected DashStyle gridDashStyle;

        public SolidColorBrush BackgroundColor
        {
            get { return backgroundColor; }
            set
            {
                // SolidColorBrush does not overload the equality operators, so this compares
                // references. Assigning a different brush object with the same colour still counts
                // as a change and raises the event.
                if (backgroundColor != value)
                {
                    backgroundColor = value;
                    this.OnPropertyChanged("BackgroundColor");
                }
            }
        }
        public SolidColorBrush GradientBackgroundColorStart
        {
            get { return gradientBgColorStart; }
            set
            {
                if (gradientBgColorStart != value)
                {
                    gradientBgColorStart = value;
                    this.OnPropertyChanged("GradientBackgroundColorStart");
                    // The input's own notification is raised before the rebuild, so listeners see
                    // GradientBackgroundColorStart change before GradientBackgroundColor does.
                    this.UpdateGradient();
                }
            }
        }
        public SolidColorBrush GradientBackgroundColorEnd
        {
            get { return gradientBgColorEnd; }
            set
            {
                if (gradientBgColorEnd != value)
                {
                    gradientBgColorEnd = value;
                    this.OnPropertyChanged("GradientBackgroundColorEnd");
                    this.UpdateGradient();
                }
            }
        }
        /// <summary>
        /// Angle in degrees, used as the rotation of the gradient. No range is enforced, so values
        /// such as 450 or -90 pass through to the RotateTransform unchanged.
        /// </summary>
        public int GradientBackgroundAngle
        {
            get { return gradientBackgroundAngle; }
            set
            {
                if (gradientBackgroundAngle != value)
                {
                    gradientBackgroundAngle = value;
                    this.OnPropertyChanged("GradientBackgroundAngle");
                    this.UpdateGradient();
                }
            }
        }
        public GradientBrush GradientBackgroundColor
        {
            get { return gradientBgColor; }
            // The setter is internal so that code outside the assembly cannot overwrite the
            // derived brush; within this class only UpdateGradient assigns it.
            internal set
            {
                if (gradientBgColor != value)
                {
                    gradientBgColor = value;
                    this.OnPropertyChanged("GradientBackgroundColor");
                }
            }
        }

        public SolidColorBrush GridLaneColor
        {
            get { return gridLaneColor; }
            set
            {
                if (gridLaneColor != value)
                {
                    gridLaneColor = value;
                    this.OnPropertyChanged("GridLaneColor");
                }
            }
        }
        public SolidColorBrush GridLaneColorAlt
        {
            get { return gridLaneColorAlt; }
            set
            {
                if (gridLaneColorAlt != value)
                {
                    gridLaneColorAlt = value;
                    this.OnPropertyChanged("GridLaneColorAlt");
                }
            }
        }
        
        public bool IsGradientBackgroundEnabled
        {
            get { return isBgGradient; }
            set
            {
                if (isBgGradient != value)
                {
                    isBgGradient = value;
                    this.OnPropertyChanged("IsGradientBackgroundEnabled");
                    // Turning the switch off also rebuilds the brush, this time with no gradient
                    // stops, so the previous two-colour brush is replaced rather than kept.
                    this.UpdateGradient();
                }
            }
        }
        public bool IsGridLanesEnabled
        {
            get { return isGridLanesEnabled; }
            set
            {
                if(isGridLanesEnabled!=value)
                {
                    isGridLanesEnabled = value;
                    this.OnPropertyChanged("IsGridLanesEnabled");
                }
            }
        }
        public bool IsGradientGridLanesEnabled
        {
            get { return isGradientGridLanesEnabled; }
            set
            {
                if(isGradientGridLanesEnabled!=value)
                {
                    isGradientGridLanesEnabled = value;
                    this.OnPropertyChanged("IsGradientGridLanesEnabled");
                }
            }
        }

        public bool IsLastPriceMarkerEnabled
        {
            get { return isLastPriceMarkerEnabled; }
            set
            {
                if(isLastPriceMarkerEnabled!=value)
                {
                    isLastPriceMarkerEnabled = value;
                    this.OnPropertyChanged("IsLastPriceMarkerEnabled");
                }
            }
        }
        public bool IsChartGridEnabled
        {
            get { return isChartGridEnabled; }
            set
            {
                if(isChartGridEnabled!=value)
                {
                    isChartGridEnabled = value;
                    this.OnPropertyChanged("IsChartGridEnabled");
                }
            }
        }
        public SolidColorBrush GridColor
        {
            get { return gridColor; }
            set
            {
                if (gridColor != value)
                {
                    gridColor = value;
                    this.OnPropertyChanged("GridColor");
                }
            }
        }
        public SolidColorBrush LastPriceMarkerColor
        {
            get { return lastPriceMarkerColor; }
            set
            {
                if (lastPriceMarkerColor != value)
                {
                    lastPriceMarkerColor = value;
                    this.OnPropertyChanged("LastPriceMarkerColor");
                }
            }
        }
        public int LastPriceMarkerLineWidth
        {
            get { return lastPriceMarkerLineWidth; }
            set
            {
                if (lastPriceMarkerLineWidth != value)
                {
                    lastPriceMarkerLineWidth = value;
                    this.OnPropertyChanged("LastPriceMarkerLineWidth");
                }
            }
        }
        public int GridLineWidth
        {
            get { return gridLineWidth; }
            set
            {
                if (gridLineWidth != value)
                {
                    gridLineWidth = value;
                    this.OnPropertyChanged("GridLineWidth");
                }
            }
        }
        public int DefaultViewportSize
        {
            get { return defaultViewportSize; }
            set
            {
                if (defaultViewportSize != value)
                {
                    defaultViewportSize = value;
                    this.OnPropertyChanged("DefaultViewportSize");
                }
            }
        }
        public double PlanningAreaSize
        {
            get { return planningAreaSize; }
            set
            {
                // Doubles are compared exactly here. Because NaN != NaN is true, assigning NaN
                // raises the event on every assignment.
                if (planningAreaSize != value)
                {
                    planningAreaSize = value;
                    this.OnPropertyChanged("PlanningAreaSize");
                }
            }
        }
        public DashStyle LastPriceDashStyle
        {
            get { return lastPriceDashStyle; }
            set
            {
                // DashStyle is compared by reference, as the brushes are. A new DashStyle with the
                // same dashes still triggers a notification.
                if (lastPriceDashStyle != value)
                {
                    lastPriceDashStyle = value;
                    this.OnPropertyChanged("LastPriceDashStyle");
                }
            }
        }
        public DashStyle GridDashStyle
        {
            get { return gridDashStyle; }
            set
            {
                if (gridDashStyle != value)
                {
                    gridDashStyle = value;
                    this.OnPropertyChanged("GridDashStyle");
                }
            }
        }

        /// <summary>
        /// The angle field already holds 0, so this assignment fails the inequality check and
        /// neither notifies nor calls UpdateGradient. GradientBackgroundColor stays null until one
        /// of the four gradient inputs actually changes.
        /// </summary>
        public ChartSettingsViewModel()
        {
            this.GradientBackgroundAngle = 0;
        }
        /// <summary>
        /// Builds a vertical linear gradient and rotates it about the centre of the painted area.
        /// Stops are added only while the gradient switch is on, and only for colours that are not
        /// null. Start and end colours both set gives two stops at offsets 0 and 1. Only one colour
        /// set gives a single stop, which fills the area with that colour.
        /// </summary>
        private void UpdateGradient()
        {
            GradientStopCollection collection = new GradientStopCollection();
            if (this.isBgGradient)
            {
                if (this.gradientBgColorStart != null)
                {
                    collection.Add(new GradientStop { Color = this.gradientBgColorStart.Color, Offset = 0 });
                }
                if (this.gradientBgColorEnd != null)
                {
                    collection.Add(new GradientStop { Color = this.gradientBgColorEnd.Color, Offset = 1 });
                }                
            }
            LinearGradientBrush brush = new LinearGradientBrush();
            brush.GradientStops = collection;
            // These points are in relative coordinates (0 to 1 of the painted bounds), so at angle
            // 0 the gradient runs from the top centre to the bottom centre.
            brush.StartPoint = new System.Windows.Point(0.5, 0);
            brush.EndPoint = new System.Windows.Point(0.5, 1);

            // The rotation centre (0.5, 0.5) in relative coordinates is the middle of the area.
            // Worked example at 90 degrees: the start point (0.5, 0) moves to (1, 0.5), so the
            // gradient runs from the right edge to the left edge.
            RotateTransform rotation = new RotateTransform();
            rotation.CenterX = 0.5;
            rotation.CenterY = 0.5;
            rotation.Angle = this.gradientBackgroundAngle;
            brush.RelativeTransform = rotation;

            // The result is assigned through the property so that its notification fires. Because
            // a new brush is created on every call, the reference check always passes.
            this.GradientBackgroundColor = brush;
        }



        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Bindings match the property by name, so each string passed here must equal the
        /// property's exact name.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
