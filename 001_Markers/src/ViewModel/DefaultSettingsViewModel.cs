namespace Markers.ViewModel
{
    using global::Markers.Base;
    using global::Markers.Communication;
    using global::Markers.View.Charting;
    using global::Markers.View.Charting.Extensions;
    using global::Markers.View.Charting.UserControls;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// View model for the default settings dialog. SetData copies values out of
    /// DefaultSettings.Instance and SaveData writes them back, so edits stay local until SaveData
    /// runs. Collections are copied item by item in both directions. Setters raise PropertyChanged
    /// only when the value changes, except DefaultSeriesType and TradesOrder, which raise it on
    /// every assignment.
    /// </summary>
    public class DefaultSettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by the SelectedIndicatorDefaultSettings setter on every selection change,
        /// including the one made by SetData. For a null selection the argument's Type keeps its
        /// default value.
        /// </summary>
        public event EventHandler<SelectedIndicatorChangedEventArgs> SelectedIndicatorChanged;
        /// <summary>
        /// Raised the same way by the SelectedDefaultIndicator setter.
        /// </summary>
        public event EventHandler<SelectedIndicatorChangedEventArgs> SelectedDefaultIndicatorChanged;
        /// <summary>
        /// Raised the same way by the SelectedChartDrawingDefaultSettings setter.
        /// </summary>
        public event EventHandler<SelectedChartDrawingChangedEventArgs> SelectedChartDrawingChanged;

        #region [ Backing Fields ]

        private int defaultDataCount;
        private SolidColorBrush chartBackgroundColor;

        private bool isGradientBackgroundEnabled;
        private SolidColorBrush gradientBackgroundColorStart;
        private SolidColorBrush gradientBackgroundColorEnd;
        /// <summary>
        /// The model stores this value plus 90. A subclass writing the field directly skips
        /// UpdateGradient, so GradientBackgroundColor keeps the old rotation until another gradient
        /// input changes.
        /// </summary>
        protected int gradientBackgroundAngle;
        protected GradientBrush gradientBgColor;

        private bool isColorLanesEnabled;
        private SolidColorBrush lanesColor1;
        private SolidColorBrush lanesColor2;
        private bool isLanesTransitionEnabled;
        private double mainAxisPlanningAreaSize;
        private int mainAxisDefaultViewportSize;
        private int startHour;

        private SolidColorBrush lineDiagramColor;
        private int lineDiagramWidth;
        private SolidColorBrush candleUpColor;
        private bool isVisibleCandleFrame;
        private SolidColorBrush candleDownColor;
        private SeriesType defaultSeriesType;

        private bool isVisibleLastPrice;
        private SolidColorBrush lastPriceColor;
        private int lastPriceWidth;

        private bool isVisibleChartGrid;
        private SolidColorBrush chartGridColor;
        private float chartGridWidth;

        private bool isZoomAnimated;
        private double defaultHeightProportion;

        private SolidColorBrush badgeBgColor;
        private byte badgeTrancparency;
        private bool badgeIsVisibleFrame;
        private bool badgeIsVisibleLastPrice;

        private ObservableCollection<IndicatorDefaultSettingsViewModel> indicatorsDefaultSettings;
        private IndicatorDefaultSettingsViewModel selectedIndicatorDefaultSettings;

        private ObservableCollection<IndicatorDefaultSettingsViewModel> defaultIndicators;
        private IndicatorDefaultSettingsViewModel selectedDefaultIndicator;

        private ObservableCollection<ChartDrawingDefaultSettingsViewModel> chartDrawingsDefaultSettings;
        private ChartDrawingDefaultSettingsViewModel selectedchartDrawingDefaultSettings;

        private bool isEnabledMarkers;
        private bool isEnabledSendMarkerToEmail;
        private string emailAddress;

        private SolidColorBrush tradeListUpColor;
        private SolidColorBrush tradeListDownColor;
        private SolidColorBrush tradeListStagColor;

        private SolidColorBrush tradeListFontUpColor;
        private SolidColorBrush tradeListFontDownColor;
        private SolidColorBrush tradeListFontStagColor;

        private SolidColorBrush dataGridRowColor;
        private SolidColorBrush dataGridAlternetingRowColor;
        private FontFamily tradeListFontFamily;
        private int tradeListFontSize;
        private bool tadeListIsVisibleGrid;
        private ListingOrder tradesOrder;

        private SolidColorBrush summaryUpColor;
        private SolidColorBrush summaryDownColor;
        private SolidColorBrush summaryStagColor;
        private FontFamily summaryFontfamily;
        private int summaryFontSize;
        private bool summaryIsVisibleGrid;
        private ObservableCollection<SummaryColumnDefaultSettings> summaryColumnsDefaultSettings;

        private SolidColorBrush offersBidsBackgroundColor;
        private SolidColorBrush offersAsksBackgroundColor;
        private FontFamily offersFontFamily;
        private int offersFontSize;
        private bool offersIsVisibleGrid;

        private int streamerPort;
        private List<int> proxyPortList;

        private DashStyle lastPriceDashStyle;
        private DashStyle chartGridDashStyle;

        #endregion

        public int DefaultDataCount
        {
            get
            {
                return defaultDataCount;
            }

            set
            {
                if (defaultDataCount != value)
                {
                    defaultDataCount = value;
                    OnPropertyChanged("DefaultDataCount");
                }
            }
        }

        public SolidColorBrush ChartBackgroundColor
        {
            get
            {
                return chartBackgroundColor;
            }

            set
            {
                // Brushes are compared by reference, so a new brush with the same colour still
                // counts as a change and raises PropertyChanged. The same holds for every brush
                // and dash style setter in this class.
                if (chartBackgroundColor != value)
                {
                    chartBackgroundColor = value;
                    OnPropertyChanged("ChartBackgroundColor");
                }
            }
        }

        public bool IsGradientBackgroundEnabled
        {
            get
            {
                return isGradientBackgroundEnabled;
            }

            set
            {
                if (isGradientBackgroundEnabled != value)
                {
                    isGradientBackgroundEnabled = value;
                    OnPropertyChanged("IsGradientBackgroundEnabled");
                    // The enabled flag, both colours and the angle all rebuild the brush after
                    // their field is updated, so UpdateGradient always reads the new value.
                    UpdateGradient();
                }
            }
        }

        public SolidColorBrush GradientBackgroundColorStart
        {
            get
            {
                return gradientBackgroundColorStart;
            }

            set
            {
                if (gradientBackgroundColorStart != value)
                {
                    gradientBackgroundColorStart = value;
                    OnPropertyChanged("GradientBackgroundColorStart");
                    UpdateGradient();
                }
            }
        }

        public SolidColorBrush GradientBackgroundColorEnd
        {
            get
            {
                return gradientBackgroundColorEnd;
            }

            set
            {
                if (gradientBackgroundColorEnd != value)
                {
                    gradientBackgroundColorEnd = value;
                    OnPropertyChanged("GradientBackgroundColorEnd");
                    UpdateGradient();
                }
            }
        }

        public int GradientBackgroundAngle
        {
            get
            {
                return gradientBackgroundAngle;
            }
            set
            {
                if (gradientBackgroundAngle != value)
                {
                    gradientBackgroundAngle = value;
                    OnPropertyChanged("GradientBackgroundAngle");
                    // UpdateGradient reads the field, not the property, so the field must be
                    // assigned before this call.
                    UpdateGradient();
                }
            }
        }

        public GradientBrush GradientBackgroundColor
        {
            get
            {
                return gradientBgColor;
            }

            // Only UpdateGradient assigns this, so bindings see the brush but cannot replace it.
            internal set
            {
                if (gradientBgColor != value)
                {
                    gradientBgColor = value;
                    OnPropertyChanged("GradientBackgroundColor");
                }
            }
        }

        public bool IsColorLanesEnabled
        {
            get
            {
                return isColorLanesEnabled;
            }

            set
            {
                if (isColorLanesEnabled != value)
                {
                    isColorLanesEnabled = value;
                    OnPropertyChanged("IsColorLanesEnabled");
                }
            }
        }

        public SolidColorBrush LanesColor1
        {
            get
            {
                return lanesColor1;
            }

            set
            {
                if (lanesColor1 != value)
                {
                    lanesColor1 = value;
                    OnPropertyChanged("LanesColor1");
                }
            }
        }

        public SolidColorBrush LanesColor2
        {
            get
            {
                return lanesColor2;
            }

            set
            {
                if (lanesColor2 != value)
                {
                    lanesColor2 = value;
                    OnPropertyChanged("LanesColor2");
                }
            }
        }

        public bool IsLanesTransitionEnabled
        {
            get
            {
                return isLanesTransitionEnabled;
            }

            set
            {
                if (isLanesTransitionEnabled != value)
                {
                    isLanesTransitionEnabled = value;
                    OnPropertyChanged("IsLanesTransitionEnabled");
                }
            }
        }

        public double MainAxisPlanningAreaSize
        {
            get
            {
                return mainAxisPlanningAreaSize;
            }

            set
            {
                if (mainAxisPlanningAreaSize != value)
                {
                    mainAxisPlanningAreaSize = value;
                    OnPropertyChanged("MainAxisPlanningAreaSize");
                }
            }
        }

        public int MainAxisDefaultViewportSize
        {
            get
            {
                return mainAxisDefaultViewportSize;
            }

            set
            {
                if (mainAxisDefaultViewportSize != value)
                {
                    mainAxisDefaultViewportSize = value;
                    OnPropertyChanged("MainAxisDefaultViewportSize");
                }
            }
        }

        public int StartHour
        {
            get { return startHour; }
            set
            {
                if (startHour != value)
                {
                    startHour = value;
                    OnPropertyChanged("StartHour");
                }
            }
        }

        public SolidColorBrush LineDiagramColor
        {
            get
            {
                return lineDiagramColor;
            }
            set
            {
                if (lineDiagramColor != value)
                {
                    lineDiagramColor = value;
                    OnPropertyChanged("LineDiagramColor");
                }
            }
        }

        public int LineDiagramWidth
        {
            get
            {
                return lineDiagramWidth;
            }
            set
            {
                if (lineDiagramWidth != value)
                {
                    lineDiagramWidth = value;
                    OnPropertyChanged("LineDiagramWidth");
                }
            }
        }

        public SolidColorBrush CandleUpColor
        {
            get
            {
                return candleUpColor;
            }
            set
            {
                if (candleUpColor != value)
                {
                    candleUpColor = value;
                    OnPropertyChanged("CandleUpColor");
                }
            }
        }

        public bool IsVisibleCandleFrame
        {
            get
            {
                return isVisibleCandleFrame;
            }

            set
            {
                if (isVisibleCandleFrame != value)
                {
                    isVisibleCandleFrame = value;
                    OnPropertyChanged("IsVisibleCandleFrame");
                }
            }
        }

        public SolidColorBrush CandleDownColor
        {
            get
            {
                return candleDownColor;
            }
            set
            {
                if (candleDownColor != value)
                {
                    candleDownColor = value;
                    OnPropertyChanged("CandleDownColor");
                }
            }
        }

        public SeriesType DefaultSeriesType
        {
            get { return defaultSeriesType; }
            // There is no equality check, so every assignment raises PropertyChanged, even with
            // the same value.
            set
            {
                defaultSeriesType = value;
                OnPropertyChanged("DefaultSeriesType");
            }
        }

        public bool IsVisibleLastPrice
        {
            get
            {
                return isVisibleLastPrice;
            }
            set
            {
                if (isVisibleLastPrice != value)
                {
                    isVisibleLastPrice = value;
                    OnPropertyChanged("IsVisibleLastPrice");
                }
            }
        }

        public SolidColorBrush LastPriceColor
        {
            get
            {
                return lastPriceColor;
            }
            set
            {
                if (lastPriceColor != value)
                {
                    lastPriceColor = value;
                    OnPropertyChanged("LastPriceColor");
                }
            }
        }

        public int LastPriceWidth
        {
            get
            {
                return lastPriceWidth;
            }
            set
            {
                if (lastPriceWidth != value)
                {
                    lastPriceWidth = value;
                    OnPropertyChanged("LastPriceWidth");
                }
            }
        }

        public bool IsVisibleChartGrid
        {
            get
            {
                return isVisibleChartGrid;
            }
            set
            {
                if (isVisibleChartGrid != value)
                {
                    isVisibleChartGrid = value;
                    OnPropertyChanged("IsVisibleChartGrid");
                }
            }
        }

        public SolidColorBrush ChartGridColor
        {
            get
            {
                return chartGridColor;
            }
            set
            {
                if (chartGridColor != value)
                {
                    chartGridColor = value;
                    OnPropertyChanged("ChartGridColor");
                }
            }
        }

        public float ChartGridWidth
        {
            get
            {
                return chartGridWidth;
            }
            set
            {
                if (chartGridWidth != value)
                {
                    chartGridWidth = value;
                    OnPropertyChanged("ChartGridWidth");
                }
            }
        }

        /// <summary>
        /// The property and its notification are spelled IsZomAnimated, while the model member is
        /// IsZoomAnimated. Bindings must use this spelling.
        /// </summary>
        public bool IsZomAnimated
        {
            get
            {
                return isZoomAnimated;
            }
            set
            {
                if (isZoomAnimated != value)
                {
                    isZoomAnimated = value;
                    OnPropertyChanged("IsZomAnimated");
                }
            }
        }

        public double DefaultHeightProportion
        {
            get
            {
                return defaultHeightProportion;
            }
            set
            {
                if (defaultHeightProportion != value)
                {
                    defaultHeightProportion = value;
                    OnPropertyChanged("DefaultHeightProportion");
                }
            }
        }

        public SolidColorBrush BadgeBgColor
        {
            get
            {
                return badgeBgColor;
            }
            set
            {
                if (badgeBgColor != value)
                {
                    badgeBgColor = value;
                    OnPropertyChanged("BadgeBgColor");
                }
            }
        }

        /// <summary>
        /// Being a byte, any value from 0 to 255 is accepted with no further range check. SaveData
        /// stores it as BadgeTransparency.
        /// </summary>
        public byte BadgeTrancparency
        {
            get
            {
                return badgeTrancparency;
            }
            set
            {
                if (badgeTrancparency != value)
                {
                    badgeTrancparency = value;
                    OnPropertyChanged("BadgeTrancparency");
                }
            }
        }

        public bool BadgeIsVisibleFrame
        {
            get
            {
                return badgeIsVisibleFrame;
            }
            set
            {
                if (badgeIsVisibleFrame != value)
                {
                    badgeIsVisibleFrame = value;
                    OnPropertyChanged("BadgeIsVisibleFrame");
                }
            }
        }

        public bool BadgeIsVisibleLastPrice
        {
            get
            {
                return badgeIsVisibleLastPrice;
            }
            set
            {
                if (badgeIsVisibleLastPrice != value)
                {
                    badgeIsVisibleLastPrice = value;
                    OnPropertyChanged("BadgeIsVisibleLastPrice");
                }
            }
        }

        public ObservableCollection<IndicatorDefaultSettingsViewModel> IndicatorsDefaultSettings
        {
            get
            {
                return indicatorsDefaultSettings;
            }
            set
            {
                if (indicatorsDefaultSettings != value)
                {
                    indicatorsDefaultSettings = value;
                    OnPropertyChanged("IndicatorsDefaultSettings");
                }
            }
        }

        public IndicatorDefaultSettingsViewModel SelectedIndicatorDefaultSettings
        {
            get
            {
                return selectedIndicatorDefaultSettings;
            }
            set
            {
                if (selectedIndicatorDefaultSettings != value)
                {
                    selectedIndicatorDefaultSettings = value;
                    OnPropertyChanged("SelectedIndicatorDefaultSettings");

                    // Listeners get only the indicator type, not the item itself.
                    if (SelectedIndicatorChanged != null)
                    {
                        var eventArgs = new SelectedIndicatorChangedEventArgs();
                        if (value != null)
                            eventArgs.Type = value.Type;
                        SelectedIndicatorChanged(this, eventArgs);
                    }
                }
            }
        }

        public ObservableCollection<IndicatorDefaultSettingsViewModel> DefaultIndicators
        {
            get
            {
                return defaultIndicators;
            }
            set
            {
                if (defaultIndicators != value)
                {
                    defaultIndicators = value;
                    OnPropertyChanged("DefaultIndicators");
                }
            }
        }

        public IndicatorDefaultSettingsViewModel SelectedDefaultIndicator
        {
            get
            {
                return selectedDefaultIndicator;
            }
            set
            {
                if (selectedDefaultIndicator != value)
                {
                    selectedDefaultIndicator = value;
                    OnPropertyChanged("SelectedDefaultIndicator");

                    if (SelectedDefaultIndicatorChanged != null)
                    {
                        var eventArgs = new SelectedIndicatorChangedEventArgs();
                        if (value != null)
                            eventArgs.Type = value.Type;
                        SelectedDefaultIndicatorChanged(this, eventArgs);
                    }
                }
            }
        }

        public ObservableCollection<ChartDrawingDefaultSettingsViewModel> ChartDrawingsDefaultSettings
        {
            get
            {
                return chartDrawingsDefaultSettings;
            }
            set
            {
                if (chartDrawingsDefaultSettings != value)
                {
                    chartDrawingsDefaultSettings = value;
                    OnPropertyChanged("ChartDrawingsDefaultSettings");
                }
            }
        }

        public ChartDrawingDefaultSettingsViewModel SelectedChartDrawingDefaultSettings
        {
            get
            {
                return selectedchartDrawingDefaultSettings;
            }
            set
            {
                if (selectedchartDrawingDefaultSettings != value)
                {
                    selectedchartDrawingDefaultSettings = value;
                    OnPropertyChanged("SelectedChartDrawingDefaultSettings");

                    if (SelectedChartDrawingChanged != null)
                    {
                        var arg = new SelectedChartDrawingChangedEventArgs();
                        if (value != null)
                            arg.Type = value.Type;
                        SelectedChartDrawingChanged(this, arg);
                    }
                }
            }
        }

        public bool IsEnabledMarkers
        {
            get
            {
                return isEnabledMarkers;
            }
            set
            {
                if(isEnabledMarkers != value)
                {
                    isEnabledMarkers = value;
                    OnPropertyChanged("IsEnabledMarkers");
                }
            }
        }

        public bool IsEnabledSendMarkerToEmail
        {
            get
            {
                return isEnabledSendMarkerToEmail;
            }
            set
            {
                if (isEnabledSendMarkerToEmail != value)
                {
                    isEnabledSendMarkerToEmail = value;
                    OnPropertyChanged("IsEnabledSendMarkerToEmail");
                }
            }
        }

        public string EmailAddress
        {
            get
            {
                return emailAddress;
            }
            set
            {
                if (emailAddress != value)
                {
                    emailAddress = value;
                    OnPropertyChanged("EmailAddress");
                }
            }
        }

        public SolidColorBrush TradeListUpColor
        {
            get
            {
                return tradeListUpColor;
            }
            set
            {
                if (tradeListUpColor != value)
                {
                    tradeListUpColor = value;
                    OnPropertyChanged("TradeListUpColor");
                }
            }
        }

        public SolidColorBrush TradeListDownColor
        {
            get
            {
                return tradeListDownColor;
            }
            set
            {
                if (tradeListDownColor != value)
                {
                    tradeListDownColor = value;
                    OnPropertyChanged("TradeListDownColor");
                }
            }
        }

        public SolidColorBrush TradeListStagColor
        {
            get
            {
                return tradeListStagColor;
            }
            set
            {
                if (tradeListStagColor != value)
                {
                    tradeListStagColor = value;
                    OnPropertyChanged("TradeListStagColor");
                }
            }
        }

        public SolidColorBrush TradeListFontUpColor
        {
            get 
            { 
                return tradeListFontUpColor; 
            }
            set
            {
                if (tradeListFontUpColor != value)
                {
                    tradeListFontUpColor = value;
                    OnPropertyChanged("TradeListFontUpColor");
                }
            }
        }

        public SolidColorBrush TradeListFontDownColor
        {
            get 
            { 
                return tradeListFontDownColor;
            }
            set
            {
                if (tradeListFontDownColor != value)
                {
                    tradeListFontDownColor = value;
                    OnPropertyChanged("TradeListFontDownColor");
                }
            }
        }

        public SolidColorBrush TradeListFontStagColor
        {
            get 
            { 
                return tradeListFontStagColor;
            }
            set
            {
                if (tradeListFontStagColor != value)
                {
                    tradeListFontStagColor = value;
                    OnPropertyChanged("TradeListFontStagColor");
                }
            }
        }

        public SolidColorBrush DataGridRowColor
        {
            get
            {
                return dataGridRowColor;
            }
            set
            {
                if (dataGridRowColor != value)
                {
                    dataGridRowColor = value;
                    OnPropertyChanged("DataGridRowColor");
                }
            }
        }

        public SolidColorBrush DataGridAlternetingRowColor
        {
            get
            {
                return dataGridAlternetingRowColor;
            }
            set
            {
                if (dataGridAlternetingRowColor != value)
                {
                    dataGridAlternetingRowColor = value;
                    OnPropertyChanged("DataGridAlternetingRowColor");
                }
            }
        }

        public FontFamily TradeListFontFamily
        {
            get
            {
                return tradeListFontFamily;
            }
            set
            {
                if (tradeListFontFamily != value)
                {
                    tradeListFontFamily = value;
                    OnPropertyChanged("TradeListFontFamily");
                }
            }
        }

        public int TradeListFontSize
        {
            get
            {
                return tradeListFontSize;
            }
            set
            {
                if (tradeListFontSize != value)
                {
                    tradeListFontSize = value;
                    OnPropertyChanged("TradeListFontSize");
                }
            }
        }

        public bool TradeListIsVisibleGrid
        {
            get
            {
                return tadeListIsVisibleGrid;
            }
            set
            {
                if (tadeListIsVisibleGrid != value)
                {
                    tadeListIsVisibleGrid = value;
                    OnPropertyChanged("TradeListIsVisibleGrid");
                }
            }
        }

        public ListingOrder TradesOrder
        {
            get { return tradesOrder; }
            // There is no equality check, so every assignment raises PropertyChanged.
            set
            {
                tradesOrder = value;
                OnPropertyChanged("TradesOrder");
            }
        }

        public SolidColorBrush SummaryUpColor
        {
            get
            {
                return summaryUpColor;
            }
            set
            {
                if (summaryUpColor != value)
                {
                    summaryUpColor = value;
                    OnPropertyChanged("SummaryUpColor");
                }
            }
        }

        public SolidColorBrush SummaryDownColor
        {
            get
            {
                return summaryDownColor;
            }
            set
            {
                if (summaryDownColor != value)
                {
                    summaryDownColor = value;
                    OnPropertyChanged("SummaryDownColor");
                }
            }
        }

        public SolidColorBrush SummaryStagColor
        {
            get
            {
                return summaryStagColor;
            }
            set
            {
                if (summaryStagColor != value)
                {
                    summaryStagColor = value;
                    OnPropertyChanged("SummaryStagColor");
                }
            }
        }

        public FontFamily SummaryFontFamily
        {
            get
            {
                return summaryFontfamily;
            }
            set
            {
                if (summaryFontfamily != value)
                {
                    summaryFontfamily = value;
                    OnPropertyChanged("SummaryFontFamily");
                }
            }
        }

        public int SummaryFontSize
        {
            get
            {
                return summaryFontSize;
            }
            set
            {
                if (summaryFontSize != value)
                {
                    summaryFontSize = value;
                    OnPropertyChanged("SummaryFontSize");
                }
            }
        }

        public bool SummaryIsVisibleGrid
        {
            get
            {
                return summaryIsVisibleGrid;
            }
            set
            {
                if (summaryIsVisibleGrid != value)
                {
                    summaryIsVisibleGrid = value;
                    OnPropertyChanged("SummaryIsVisibleGrid");
                }
            }
        }

        public ObservableCollection<SummaryColumnDefaultSettings> SummaryColumnsDefaultSettings 
        {
            get 
            { 
                return summaryColumnsDefaultSettings; 
            }
            set
            {
                if (summaryColumnsDefaultSettings != value)
                {
                    summaryColumnsDefaultSettings = value;
                    OnPropertyChanged("SummaryColumnsDefaultSettings");
                }
            }
        }

        public SolidColorBrush OffersBidsBackgroundColor 
        {
            get 
            { 
                return offersBidsBackgroundColor; 
            }
            set
            {
                if (offersBidsBackgroundColor != value)
                {
                    offersBidsBackgroundColor = value;
                    OnPropertyChanged("OffersBidsBackgroundColor");
                }
            }
        }

        public SolidColorBrush OffersAsksBackgroundColor
        {
            get 
            { 
                return offersAsksBackgroundColor;
            }
            set
            {
                if (offersAsksBackgroundColor != value)
                {
                    offersAsksBackgroundColor = value;
                    OnPropertyChanged("OffersAsksBackgroundColor");
                }
            }
        }

        public FontFamily OffersFontFamily
        {
            get 
            { 
                return offersFontFamily; 
            }
            set
            {
                if (offersFontFamily != value)
                {
                    offersFontFamily = value;
                    OnPropertyChanged("OffersFontFamily");
                }
            }
        }

        public int OffersFontSize 
        { 
            get 
            { 
                return offersFontSize; 
            }
            set
            {
                if (offersFontSize != value)
                {
                    offersFontSize = value;
                    OnPropertyChanged("OffersFontSize");
                }
            }
        }

        public bool OffersIsVisibleGrid
        {
            get 
            { 
                return offersIsVisibleGrid; 
            }
            set
            {
                if (offersIsVisibleGrid != value)
                {
                    offersIsVisibleGrid = value;
                    OnPropertyChanged("OffersIsVisibleGrid");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name passed here must match the property name exactly, or bindings to that property
        /// do not refresh.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Writes every value into DefaultSettings.Instance. IndicatorsDefaultSettings,
        /// DefaultIndicators, ChartDrawingsDefaultSettings and SummaryColumnsDefaultSettings must
        /// be non-null, since each is enumerated with foreach. SetData always creates them, so
        /// SetData has to run before the first SaveData.
        /// </summary>
        internal void SaveData()
        {
            DefaultSettings.Instance.DefaultStartingDataCount = DefaultDataCount;
            DefaultSettings.Instance.CandleDownColor = CandleDownColor;
            DefaultSettings.Instance.CandleUpColor = CandleUpColor;
            DefaultSettings.Instance.ChartBackgroundColor = ChartBackgroundColor;
            DefaultSettings.Instance.ChartGridColor = ChartGridColor;
            DefaultSettings.Instance.ChartGridWidth = ChartGridWidth;
            DefaultSettings.Instance.ChartGridDashStyle = ChartGridDashStyle;
            DefaultSettings.Instance.LastPriceDashStyle = LastPriceDashStyle;
            DefaultSettings.Instance.DefaultSeriesType = DefaultSeriesType;
            DefaultSettings.Instance.IsColorLanesEnabled = IsColorLanesEnabled;
            DefaultSettings.Instance.IsGradientBackgroundEnabled = IsGradientBackgroundEnabled;
            DefaultSettings.Instance.IsLanesTransitionEnabled = IsLanesTransitionEnabled;
            DefaultSettings.Instance.IsVisibleCandleFrame = IsVisibleCandleFrame;
            DefaultSettings.Instance.IsVisibleChartGrid = IsVisibleChartGrid;
            DefaultSettings.Instance.IsVisibleLastPrice = IsVisibleLastPrice;
            DefaultSettings.Instance.IsZoomAnimated = IsZomAnimated;
            DefaultSettings.Instance.LanesColor1 = LanesColor1;
            DefaultSettings.Instance.LanesColor2 = LanesColor2;
            DefaultSettings.Instance.MainAxisPlanningAreaSize = MainAxisPlanningAreaSize;
            DefaultSettings.Instance.MainAxisDefaultViewportSize = MainAxisDefaultViewportSize;
            DefaultSettings.Instance.LastPriceColor = LastPriceColor;
            DefaultSettings.Instance.LastPriceWidth = LastPriceWidth;
            DefaultSettings.Instance.LineDiagramColor = LineDiagramColor;
            DefaultSettings.Instance.LineDiagramWidth = LineDiagramWidth;
            DefaultSettings.Instance.DefaultHeightProportion = DefaultHeightProportion;
            DefaultSettings.Instance.BadgeBgColor = BadgeBgColor;
            DefaultSettings.Instance.BadgeTransparency = BadgeTrancparency;
            DefaultSettings.Instance.BadgeIsVisibleFrame = BadgeIsVisibleFrame;
            DefaultSettings.Instance.BadgeIsVisibleLastPrice = BadgeIsVisibleLastPrice;
            DefaultSettings.Instance.IsEnabledMarkers = IsEnabledMarkers;
            DefaultSettings.Instance.IsEnabledSendMarkerToEmail = IsEnabledSendMarkerToEmail;
            DefaultSettings.Instance.EmailAddress = EmailAddress;
            DefaultSettings.Instance.OffersAsksBackgroundColor = OffersAsksBackgroundColor;
            DefaultSettings.Instance.OffersBidsBackgroundColor = OffersBidsBackgroundColor;
            DefaultSettings.Instance.OffersFontFamily = OffersFontFamily;
            DefaultSettings.Instance.OffersFontSize = OffersFontSize;
            DefaultSettings.Instance.OffersIsVisibleGrid = OffersIsVisibleGrid;
            DefaultSettings.Instance.SummaryDownColor = SummaryDownColor;
            DefaultSettings.Instance.SummaryFontFamily = SummaryFontFamily;
            DefaultSettings.Instance.SummaryFontSize = SummaryFontSize;
            DefaultSettings.Instance.SummaryIsVisibleGrid = SummaryIsVisibleGrid;
            DefaultSettings.Instance.SummaryStagColor = SummaryStagColor;
            DefaultSettings.Instance.SummaryUpColor = SummaryUpColor;
            DefaultSettings.Instance.TradeListDownColor = TradeListDownColor;
            DefaultSettings.Instance.TradeListFontFamily = TradeListFontFamily;
            DefaultSettings.Instance.TradeListFontSize = TradeListFontSize;
            DefaultSettings.Instance.TradeListIsVisibleGrid = TradeListIsVisibleGrid;
            DefaultSettings.Instance.TradeListStagColor = TradeListStagColor;
            DefaultSettings.Instance.TradeListUpColor = TradeListUpColor;
            DefaultSettings.Instance.TradeListFontDownColor = TradeListFontDownColor;
            DefaultSettings.Instance.TradeListFontStagColor = TradeListFontStagColor;
            DefaultSettings.Instance.TradeListFontUpColor = TradeListFontUpColor;
            DefaultSettings.Instance.DataGridAlternetingRowColor = DataGridAlternetingRowColor;
            DefaultSettings.Instance.DataGridRowColor = DataGridRowColor;
            DefaultSettings.Instance.GradientBackgroundColorStart = GradientBackgroundColorStart;
            DefaultSettings.Instance.GradientBackgroundColorEnd = GradientBackgroundColorEnd;
            // The stored angle is the view angle plus 90, and SetData subtracts 90 again. For
            // example, a view angle of 30 is stored as 120, and loading 120 shows 30 again. Change
            // both lines together or the angle drifts by 90 on every save and load.
            DefaultSettings.Instance.GradientBackgroundAngle = GradientBackgroundAngle + 90;
            DefaultSettings.Instance.TradesOrder = TradesOrder;

            // Each model list is replaced by a fresh instance rather than cleared. Code still
            // holding the previous list keeps its old contents.
            DefaultSettings.Instance.IndicatorsDefaultSettings = new List<IndicatorDefaultSettings>();
            foreach (var item in this.IndicatorsDefaultSettings)
            {
                DefaultSettings.Instance.IndicatorsDefaultSettings.Add(this.IndicatorSettingsToModel(item));
            }

            // The chosen default indicators are saved apart from the per-type templates above.
            // Both lists go through IndicatorSettingsToModel.
            DefaultSettings.Instance.DefaultIndicatorsDefaultSettings = new List<IndicatorDefaultSettings>();
            foreach (var item in this.DefaultIndicators)
            {
                DefaultSettings.Instance.DefaultIndicatorsDefaultSettings.Add(this.IndicatorSettingsToModel(item));
            }

            DefaultSettings.Instance.ChartDrawingsDefaultSettings = new List<ChartDrawingDefaultSettings>();
            foreach (var item in this.ChartDrawingsDefaultSettings)
            {
                // Each drawing gets a new model object, so later edits in the dialog do not reach
                // the saved settings until the next SaveData.
                var newItem = new ChartDrawingDefaultSettings(item.Type)
                {
                    BaseLineWidth = item.BaseLineWidth, 
                    Color = item.Color, 
                    FontFamily = item.FontFamily,
                    IsBold = item.IsBold, 
                    IsItalic = item.IsItalic, 
                    SquareRootLevel = item.SquareRootLevel, 
                    Type = item.Type, 
                    IsRightExtension = item.IsRightExtension, 
                    Alignment = item.Alignment
                };

                // Percent levels are copied only when present; a null list is not replaced by an
                // empty one here.
                if (item.PercentList != null)
                {
                    // The list is copied into a new List rather than shared, so removing a level
                    // in the dialog cannot change the saved model.
                    newItem.PercentList = new List<float>();
                    foreach (var percent in item.PercentList)
                    {
                        newItem.PercentList.Add(percent);
                    }
                }
                DefaultSettings.Instance.ChartDrawingsDefaultSettings.Add(newItem);
            }

            DefaultSettings.Instance.SummaryColumnsDefaultSettings = new List<SummaryColumnDefaultSettings>();
            // Summary columns use the model type directly in the view, so copying each entry is
            // what separates the dialog's copy from DefaultSettings.Instance.
            foreach (var item in this.SummaryColumnsDefaultSettings)
            {
                DefaultSettings.Instance.SummaryColumnsDefaultSettings.Add(new SummaryColumnDefaultSettings()
                {
                    Header = item.Header,
                    IsVisible = item.IsVisible
                });
            }
        }

        /// <summary>
        /// Loads every value from DefaultSettings.Instance through the public setters, so
        /// PropertyChanged fires for each value that differs. The enabled flag, both gradient
        /// colours and the angle each rebuild the brush when they change. Because the angle is set
        /// last, the final rebuild sees all loaded gradient values. If none of the four differ from
        /// the current values, UpdateGradient is not called and GradientBackgroundColor keeps its
        /// previous brush.
        /// </summary>
        internal void SetData()
        {
            DefaultDataCount = DefaultSettings.Instance.DefaultStartingDataCount;
            CandleDownColor = DefaultSettings.Instance.CandleDownColor;
            CandleUpColor = DefaultSettings.Instance.CandleUpColor;
            ChartBackgroundColor = DefaultSettings.Instance.ChartBackgroundColor;
            ChartGridColor = DefaultSettings.Instance.ChartGridColor;
            ChartGridWidth = DefaultSettings.Instance.ChartGridWidth;
            ChartGridDashStyle = DefaultSettings.Instance.ChartGridDashStyle;
            LastPriceDashStyle = DefaultSettings.Instance.LastPriceDashStyle;
            DefaultSeriesType = DefaultSettings.Instance.DefaultSeriesType;
            IsColorLanesEnabled = DefaultSettings.Instance.IsColorLanesEnabled;
            IsGradientBackgroundEnabled = DefaultSettings.Instance.IsGradientBackgroundEnabled;
            IsLanesTransitionEnabled = DefaultSettings.Instance.IsLanesTransitionEnabled;
            IsVisibleCandleFrame = DefaultSettings.Instance.IsVisibleCandleFrame;
            IsVisibleChartGrid = DefaultSettings.Instance.IsVisibleChartGrid;
            IsVisibleLastPrice = DefaultSettings.Instance.IsVisibleLastPrice;
            IsZomAnimated = DefaultSettings.Instance.IsZoomAnimated;
            LanesColor1 = DefaultSettings.Instance.LanesColor1;
            LanesColor2 = DefaultSettings.Instance.LanesColor2;
            MainAxisPlanningAreaSize = DefaultSettings.Instance.MainAxisPlanningAreaSize;
            MainAxisDefaultViewportSize = DefaultSettings.Instance.MainAxisDefaultViewportSize;
            LastPriceColor = DefaultSettings.Instance.LastPriceColor;
            LastPriceWidth = DefaultSettings.Instance.LastPriceWidth;
            LineDiagramColor = DefaultSettings.Instance.LineDiagramColor;
            LineDiagramWidth = DefaultSettings.Instance.LineDiagramWidth;
            DefaultHeightProportion = DefaultSettings.Instance.DefaultHeightProportion;
            BadgeBgColor = DefaultSettings.Instance.BadgeBgColor;
            BadgeTrancparency = DefaultSettings.Instance.BadgeTransparency;
            BadgeIsVisibleFrame = DefaultSettings.Instance.BadgeIsVisibleFrame;
            BadgeIsVisibleLastPrice = DefaultSettings.Instance.BadgeIsVisibleLastPrice;
            IsEnabledMarkers = DefaultSettings.Instance.IsEnabledMarkers;
            IsEnabledSendMarkerToEmail = DefaultSettings.Instance.IsEnabledSendMarkerToEmail;
            EmailAddress = DefaultSettings.Instance.EmailAddress;
            OffersAsksBackgroundColor = DefaultSettings.Instance.OffersAsksBackgroundColor;
            OffersBidsBackgroundColor = DefaultSettings.Instance.OffersBidsBackgroundColor;
            OffersFontFamily = DefaultSettings.Instance.OffersFontFamily;
            OffersFontSize = DefaultSettings.Instance.OffersFontSize;
            OffersIsVisibleGrid = DefaultSettings.Instance.OffersIsVisibleGrid;
            SummaryDownColor = DefaultSettings.Instance.SummaryDownColor;
            SummaryFontFamily = DefaultSettings.Instance.SummaryFontFamily;
            SummaryFontSize = DefaultSettings.Instance.SummaryFontSize;
            SummaryIsVisibleGrid = DefaultSettings.Instance.SummaryIsVisibleGrid;
            SummaryStagColor = DefaultSettings.Instance.SummaryStagColor;
            SummaryUpColor = DefaultSettings.Instance.SummaryUpColor;
            TradeListDownColor = DefaultSettings.Instance.TradeListDownColor;
            TradeListFontFamily = DefaultSettings.Instance.TradeListFontFamily;
            TradeListFontSize = DefaultSettings.Instance.TradeListFontSize;
            TradeListIsVisibleGrid = DefaultSettings.Instance.TradeListIsVisibleGrid;
            TradeListStagColor = DefaultSettings.Instance.TradeListStagColor;
            TradeListUpColor = DefaultSettings.Instance.TradeListUpColor;
            TradeListFontDownColor = DefaultSettings.Instance.TradeListFontDownColor;
            TradeListFontStagColor = DefaultSettings.Instance.TradeListFontStagColor;
            TradeListFontUpColor = DefaultSettings.Instance.TradeListFontUpColor;
            DataGridAlternetingRowColor = DefaultSettings.Instance.DataGridAlternetingRowColor;
            DataGridRowColor = DefaultSettings.Instance.DataGridRowColor;
            GradientBackgroundColorStart = DefaultSettings.Instance.GradientBackgroundColorStart;
            GradientBackgroundColorEnd = DefaultSettings.Instance.GradientBackgroundColorEnd;
            // This undoes the +90 added in SaveData. A stored 90 shows as 0, which is the
            // unrotated top-to-bottom gradient built in UpdateGradient.
            GradientBackgroundAngle = DefaultSettings.Instance.GradientBackgroundAngle - 90;
            TradesOrder = DefaultSettings.Instance.TradesOrder;

            /////////////////////////////////// SET INDICATORS SETTING PANEL ///////////////////////////////////////////       

            IndicatorsDefaultSettings = new ObservableCollection<IndicatorDefaultSettingsViewModel>();

            // A null model list gives an empty collection here, so after SetData these collections
            // are never null.
            if (DefaultSettings.Instance.IndicatorsDefaultSettings != null)
                foreach (var item in DefaultSettings.Instance.IndicatorsDefaultSettings)
                {
                    IndicatorsDefaultSettings.Add(this.IndicatorSettingsToViewModel(item));
                }

            DefaultIndicators = new ObservableCollection<IndicatorDefaultSettingsViewModel>();
            if (DefaultSettings.Instance.DefaultIndicatorsDefaultSettings != null)
                foreach (var item in DefaultSettings.Instance.DefaultIndicatorsDefaultSettings)
                {
                    DefaultIndicators.Add(IndicatorSettingsToViewModel(item));
                }

            ChartDrawingsDefaultSettings = new ObservableCollection<ChartDrawingDefaultSettingsViewModel>();
            if (DefaultSettings.Instance.ChartDrawingsDefaultSettings != null)
                foreach (var item in DefaultSettings.Instance.ChartDrawingsDefaultSettings)
                {
                    var newItem = new ChartDrawingDefaultSettingsViewModel()
                    {
                        BaseLineWidth = item.BaseLineWidth,
                        Color = item.Color,
                        FontFamily = item.FontFamily,
                        IsBold = item.IsBold,
                        IsItalic = item.IsItalic,
                        SquareRootLevel = item.SquareRootLevel,
                        Type = item.Type,
                        FriendlyName = item.Type.FriendlyName(),
                        IsRightExtension = item.IsRightExtension,
                        Alignment = item.Alignment,
                    };

                    // Copied into a new ObservableCollection, so AddPercent and RemovePercent
                    // change only the dialog's copy.
                    if (item.PercentList != null)
                    {
                        newItem.PercentList = new ObservableCollection<float>();
                        foreach (var percent in item.PercentList)
                        {
                            newItem.PercentList.Add(percent);
                        }
                    }

                    ChartDrawingsDefaultSettings.Add(newItem);
                }

            // Selections are set after the collections are filled, so the change events carry the
            // first item's type. An empty collection gives a null selection. The items are newly
            // created objects, so each event fires unless the old and new selection are both null.
            SelectedDefaultIndicator = DefaultIndicators.FirstOrDefault();
            SelectedIndicatorDefaultSettings = IndicatorsDefaultSettings.FirstOrDefault();
            SelectedChartDrawingDefaultSettings = ChartDrawingsDefaultSettings.FirstOrDefault();

            // Summary columns are loaded after the selections are set, since the selection events
            // do not depend on them.
            SummaryColumnsDefaultSettings = new ObservableCollection<SummaryColumnDefaultSettings>();

            if (DefaultSettings.Instance.SummaryColumnsDefaultSettings != null)
                foreach (var item in DefaultSettings.Instance.SummaryColumnsDefaultSettings)
                {
                    var newItem = new SummaryColumnDefaultSettings()
                    {
                        Header = item.Header,
                        IsVisible = item.IsVisible
                    };
                    SummaryColumnsDefaultSettings.Add(newItem);
                }
        }

        /// <summary>
        /// Field-by-field copy from the model; anything not listed keeps the view model's defaults.
        /// The field list must stay in step with IndicatorSettingsToModel, or a field is lost on a
        /// save and load round trip.
        /// </summary>
        private IndicatorDefaultSettingsViewModel IndicatorSettingsToViewModel(IndicatorDefaultSettings model)
        {
            var item = new IndicatorDefaultSettingsViewModel()
            {
                ATRType = model.ATRType,
                BaseLineWidth = model.BaseLineWidth,
                Color = model.Color,
                Color2 = model.Color2,
                Color3 = model.Color3,
                IsAverageVisible = model.IsAverageVisible,
                IsHistogramVisible = model.IsHistogramVisible,
                MACDType = model.MACDType,
                MVASource = model.MVASource,
                Period = model.Period,
                Period2 = model.Period2,
                Period3 = model.Period3,
                StochasticType = model.StochasticType,
                Type = model.Type,
                FriendlyName = model.Type.FriendlyName(),
            };
            return item;
        }

        /// <summary>
        /// The reverse of IndicatorSettingsToViewModel; keep both field lists the same.
        /// </summary>
        private IndicatorDefaultSettings IndicatorSettingsToModel(IndicatorDefaultSettingsViewModel item)
        {
            var newItem = new IndicatorDefaultSettings(item.Type)
            {
                ATRType = item.ATRType,
                BaseLineWidth = item.BaseLineWidth,
                Color = item.Color,
                Color2 = item.Color2,
                Color3 = item.Color3,
                IsAverageVisible = item.IsAverageVisible,
                IsHistogramVisible = item.IsHistogramVisible,
                MVASource = item.MVASource,
                MACDType = item.MACDType,
                Period = item.Period,
                Period2 = item.Period2,
                Period3 = item.Period3,
                StochasticType = item.StochasticType,
                Type = item.Type
            };

            return newItem;
        }

        /// <summary>
        /// Adds a copy of the selected template indicator to DefaultIndicators.
        /// SelectedIndicatorDefaultSettings must be non-null, since its fields are read without a
        /// check. The same type can be added more than once, and each copy has its own settings, so
        /// later edits to the template leave added defaults unchanged.
        /// </summary>
        internal void AddDefaultIndicator()
        {
            // DefaultIndicators is null only before SetData has run.
            if (DefaultIndicators == null)
            {
                DefaultIndicators = new ObservableCollection<IndicatorDefaultSettingsViewModel>();
            }

            var newItem = new IndicatorDefaultSettingsViewModel
            {
                ATRType = SelectedIndicatorDefaultSettings.ATRType,
                BaseLineWidth = SelectedIndicatorDefaultSettings.BaseLineWidth,
                Color = SelectedIndicatorDefaultSettings.Color,
                Color2 = SelectedIndicatorDefaultSettings.Color2,
                Color3 = SelectedIndicatorDefaultSettings.Color3,
                IsAverageVisible = SelectedIndicatorDefaultSettings.IsAverageVisible,
                IsHistogramVisible = SelectedIndicatorDefaultSettings.IsHistogramVisible,
                MVASource = SelectedIndicatorDefaultSettings.MVASource,
                MACDType = selectedIndicatorDefaultSettings.MACDType,
                Period = SelectedIndicatorDefaultSettings.Period,
                Period2 = SelectedIndicatorDefaultSettings.Period2,
                Period3 = SelectedIndicatorDefaultSettings.Period3,
                StochasticType = SelectedIndicatorDefaultSettings.StochasticType,
                Type = SelectedIndicatorDefaultSettings.Type,
                FriendlyName = SelectedIndicatorDefaultSettings.FriendlyName
            };

            DefaultIndicators.Add(newItem);
        }

        /// <summary>
        /// Collection.Remove returns false without throwing when the item is null or not in the
        /// list, so an empty selection does nothing. DefaultIndicators itself must be non-null. The
        /// selection is not cleared here.
        /// </summary>
        internal void RemoveDefaultIndicator()
        {
            DefaultIndicators.Remove(SelectedDefaultIndicator);
        }

        /// <summary>
        /// Adds a level, typed as a percentage, to the selected drawing; 38.2 is stored as 0.382.
        /// float.TryParse uses the current culture here, so the decimal separator follows the
        /// user's locale. Text that does not parse, or no selected drawing, changes nothing.
        /// </summary>
        internal void AddPercent(string p)
        {
            float num = 0;
            if (SelectedChartDrawingDefaultSettings != null && float.TryParse(p.Replace(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, NumberFormatInfo.InvariantInfo.NumberDecimalSeparator), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out num))
            {
                if (SelectedChartDrawingDefaultSettings.PercentList == null) SelectedChartDrawingDefaultSettings.PercentList = new ObservableCollection<float>();

                // The list is copied because ObservableCollection has no BinarySearch. The search
                // result only holds while PercentList is in ascending order. Inserting at the
                // complement of a negative result keeps that order.
                var index = SelectedChartDrawingDefaultSettings.PercentList.ToList().BinarySearch(num / 100);


                // A non-negative index means the value is already in the list, so duplicates are
                // skipped. The 0 and 1 checks test the number as typed, before the division by
                // 100. For example, with [0.236, 0.5] and input 38.2, BinarySearch returns -2, and
                // ~(-2) = 1 puts 0.382 between the two.
                if (index < 0 && num != 0 && num != 1)
                    SelectedChartDrawingDefaultSettings.PercentList.Insert(~index, num / 100);
            }
        }

        /// <summary>
        /// Removes by exact float equality, so p must be the stored fraction (0.382), not the typed
        /// percentage. Requires a selected drawing with a non-null PercentList, since neither is
        /// checked.
        /// </summary>
        internal void RemovePercent(float p)
        {
            SelectedChartDrawingDefaultSettings.PercentList.Remove(p);
        }

        /// <summary>
        /// Rebuilds the background brush from the current gradient fields. Without rotation the
        /// brush runs top to bottom, from (0.5, 0) to (0.5, 1). It is then rotated about its centre
        /// by the angle in degrees, positive being clockwise, so 90 turns it into a horizontal
        /// gradient. With the gradient disabled the brush has no stops and paints nothing. If one
        /// colour is null, only the other stop is added.
        /// </summary>
        private void UpdateGradient()
        {
            GradientStopCollection stops = new GradientStopCollection();
            if (IsGradientBackgroundEnabled)
            {
                if (GradientBackgroundColorStart != null)
                {
                    stops.Add(new GradientStop { Color = GradientBackgroundColorStart.Color, Offset = 0.0 });
                }
                if (GradientBackgroundColorEnd != null)
                {
                    stops.Add(new GradientStop { Color = GradientBackgroundColorEnd.Color, Offset = 1.0 });
                }

            }
            var brush = new LinearGradientBrush();
            brush.GradientStops = stops;
            brush.StartPoint = new Point(0.5, 0);
            brush.EndPoint = new Point(0.5, 1);
            // Relative coordinates run from 0 to 1, so a centre of (0.5, 0.5) rotates about the
            // middle of the painted area whatever its size.
            var rotateTransform = new RotateTransform();
            rotateTransform.CenterX = 0.5;
            rotateTransform.CenterY = 0.5;
            rotateTransform.Angle = gradientBackgroundAngle;
            brush.RelativeTransform = rotateTransform;

            // A new brush is made on every call, so the setter's reference check always sees a
            // change and PropertyChanged fires.
            this.GradientBackgroundColor = brush;
        }

        /// <summary>
        /// The collection is replaced by a new one sorted by FriendlyName rather than sorted in
        /// place, so bindings get the new order through the IndicatorsDefaultSettings notification.
        /// The items themselves are reused, so SelectedIndicatorDefaultSettings still refers to an
        /// item in the new list. OrderBy is stable, so equal names keep their relative order.
        /// </summary>
        internal void OrderByLists()
        {
            IndicatorsDefaultSettings = new ObservableCollection<IndicatorDefaultSettingsViewModel>(IndicatorsDefaultSettings.OrderBy(i => i.FriendlyName).ToList());
        }

        #region Network
        public int StreamerPort
        {
            // The getter reads CommunicationManager on every call and overwrites the field, so the
            // port really lives there. The setter's comparison is against the last value read or
            // written. SaveData and SetData do not touch this value.
            get
            {
                streamerPort = CommunicationManager.Instance.StreamerPort;
                return streamerPort;
            }
            set
            {
                if (streamerPort != value)
                {
                    streamerPort = value;
                    // The port is pushed to CommunicationManager at once, not held until SaveData
                    // like the other settings.
                    CommunicationManager.Instance.StreamerPort = value;
                    OnPropertyChanged("StreamerPort");
                }
            }
        }

        /// <summary>
        /// PropertyChanged fires only when the list reference is replaced; adding to or removing
        /// from the list does not notify.
        /// </summary>
        public List<int> ProxyPortList
        {
            get
            {
                return proxyPortList;
            }
            set
            {
                if (proxyPortList != value)
                {
                    proxyPortList = value;
                    OnPropertyChanged("ProxyPortList");
                }
            }
        }
        #endregion

        public DashStyle LastPriceDashStyle
        {
            get
            {
                return lastPriceDashStyle;
            }
            set
            {
                if (lastPriceDashStyle != value)
                {
                    lastPriceDashStyle = value;
                    OnPropertyChanged("LastPriceDashStyle");
                }
            }
        }

        public DashStyle ChartGridDashStyle
        {
            get
            {
                return chartGridDashStyle;
            }
            set
            {
                if (chartGridDashStyle != value)
                {
                    chartGridDashStyle = value;
                    OnPropertyChanged("ChartGridDashStyle");
                }
            }
        }
    }
}
