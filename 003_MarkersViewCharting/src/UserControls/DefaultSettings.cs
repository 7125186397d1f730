/*
 * Holds one shared set of defaults for charts, trade lists, summaries, offers and image export,
 * and converts them to and from a flat PersistencyAdapter whose properties carry
 * SerializationTarget. The private constructor gives every live property a starting value and
 * builds the indicator, drawing and summary-column lists, while Instance creates that object on
 * first read and returns it afterwards. UpdateAdapter copies the live values into Adapter, turning
 * brushes into color strings, font families into source names and dash styles into bytes, and has
 * each list item refresh its own adapter. RestoreFromAdapter goes the other way, so Adapter must
 * be filled before it runs, and it matches stored list entries onto the existing items instead of
 * rebuilding most lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Markers.Base;
using Markers.Persistency;
using Markers.View.Charting.Extensions;
using ChartSeriesType = Markers.View.Charting.SeriesType;
using DrawingDashStyle = System.Drawing.Drawing2D.DashStyle;

namespace Markers.View.Charting.UserControls
{
    /// <summary>
    /// Brushes, font families and dash styles are WPF media objects that the adapter does not hold
    /// directly. Each one therefore has a string or byte twin in PersistencyAdapter, and the two
    /// methods at the end of the class convert between the live value and its twin.
    /// </summary>
    public class DefaultSettings : IPersistencyAdapterProvider<DefaultSettings.PersistencyAdapter>
    {
        #region Singleton
        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        private static DefaultSettings instance;

        /// <summary>
        /// Every read after the first returns the same object, so a change made through one caller
        /// is seen by all other callers, and a restore applied to it affects everyone.
        /// </summary>
        public static DefaultSettings Instance
        {
            get
            {
                // The constructor is private, so this null check is the only place an object is
                // ever created.
                if (instance == null)
                    instance = new DefaultSettings();
                return instance;
            }
        }
        #endregion

        #region Nested Types
        /// <summary>
        /// Flat, storable copy of the settings. Colors are strings produced by
        /// ToSerializableString, dash styles are bytes, fonts are family source names, and the
        /// three kinds of child settings are lists of their own adapters. Values reach these
        /// properties through UpdateAdapter and are read back through RestoreFromAdapter.
        /// </summary>
        public class PersistencyAdapter : Persistency.PersistencyAdapter
        {
            #region Properties
            [SerializationTarget]
            public int DefaultStartingDataCount { get; set; }
            [SerializationTarget]
            public string ChartBackgroundColorString { get; set; }
            [SerializationTarget]
            public bool IsGradientBackgroundEnabled { get; set; }
            [SerializationTarget]
            public string GradientBackgroundColorStartString { get; set; }
            [SerializationTarget]
            public string GradientBackgroundColorEndString { get; set; }
            [SerializationTarget]
            public int GradientBackgroundAngle { get; set; }
            [SerializationTarget]
            public bool IsColorLanesEnabled { get; set; }
            [SerializationTarget]
            public string LanesColor1String { get; set; }
            [SerializationTarget]
            public string LanesColor2String { get; set; }
            [SerializationTarget]
            public bool IsLanesTransitionEnabled { get; set; }
            [SerializationTarget]
            public double MainAxisPlanningAreaSize { get; set; }
            [SerializationTarget]
            public int MainAxisDefaultViewportSize { get; set; }
            [SerializationTarget]
            public string LineDiagramColorString { get; set; }
            [SerializationTarget]
            public int LineDiagramWidth { get; set; }
            [SerializationTarget]
            public string CandleUpColorString { get; set; }
            [SerializationTarget]
            public bool IsVisibleCandleFrame { get; set; }
            [SerializationTarget]
            public string CandleDownColorString { get; set; }
            /// <summary>
            /// Same enum as the outer ChartSeriesType alias, so the value is copied across
            /// unchanged in both directions.
            /// </summary>
            [SerializationTarget]
            public SeriesType DefaultSeriesType { get; set; }
            [SerializationTarget]
            public bool IsVisibleLastPrice { get; set; }
            [SerializationTarget]
            public string LastPriceColorString { get; set; }
            [SerializationTarget]
            public int LastPriceWidth { get; set; }
            [SerializationTarget]
            public bool IsVisibleChartGrid { get; set; }
            [SerializationTarget]
            public string ChartGridColorString { get; set; }
            /// <summary>
            /// Copied as is in both directions; a stored zero is restored as zero and is not
            /// replaced by a default.
            /// </summary>
            [SerializationTarget]
            public float ChartGridWidth { get; set; }
            /// <summary>
            /// Holds the System.Drawing DashStyle produced by ToDrawingDashStyle, cast to byte. It
            /// is not the WPF DashStyle object, and RestoreFromAdapter casts it back before
            /// converting.
            /// </summary>
            [SerializationTarget]
            public byte ChartGridDashStyle { get; set; }
            [SerializationTarget]
            public byte LastPriceDashStyle { get; set; }
            [SerializationTarget]
            public bool IsZoomAnimated { get; set; }
            [SerializationTarget]
            public double DefaultHeightProportion { get; set; }
            [SerializationTarget]
            public string BadgeBgColorString { get; set; }
            [SerializationTarget]
            public byte BadgeTransparency { get; set; }
            /// <summary>
            /// Holds the negation of the live BadgeIsVisibleFrame. BadgeIsVisibleLastPrice below is
            /// stored the same way.
            /// </summary>
            [SerializationTarget]
            public bool BadgeIsVisibleFrame { get; set; }
            [SerializationTarget]
            public bool BadgeIsVisibleLastPrice { get; set; }
            /// <summary>
            /// Restored by matching each stored entry's Type against the indicators the constructor
            /// created. Entries whose type is not in that live list are not restored.
            /// </summary>
            [SerializationTarget]
            public List<IndicatorDefaultSettings.PersistencyAdapter> IndicatorsDefaultSettings { get; set; }
            /// <summary>
            /// Unlike the list above, this one is cleared and rebuilt from its stored entries on
            /// restore. Every stored entry therefore comes back, whatever its type.
            /// </summary>
            [SerializationTarget]
            public List<IndicatorDefaultSettings.PersistencyAdapter> DefaultIndicatorsDefaultSettings { get; set; }
            [SerializationTarget]
            public List<ChartDrawingDefaultSettings.PersistencyAdapter> ChartDrawingsDefaultSettings { get; set; }
            /// <summary>
            /// Holds the negation of the live IsEnabledMarkers, like the two badge flags.
            /// </summary>
            [SerializationTarget]
            public bool IsEnabledMarkers { get; set; }
            [SerializationTarget]
            public bool IsEnabledSendMarkerToEmail { get; set; }
            [SerializationTarget]
            public string EmailAddress { get; set; }
            [SerializationTarget]
            public string TradeListUpColorString { get; set; }
            [SerializationTarget]
            public string TradeListDownColorString { get; set; }
            [SerializationTarget]
            public string TradeListStagColorString { get; set; }
            [SerializationTarget]
            public string TradeListFontUpColorString { get; set; }
            [SerializationTarget]
            public string TradeListFontDownColorString { get; set; }
            [SerializationTarget]
            public string TradeListFontStagColorString { get; set; }
            [SerializationTarget]
            public string DataGridAlternetingRowColorString { get; set; }
            [SerializationTarget]
            public string DataGridRowColorString { get; set; }
            [SerializationTarget]
            public string TradeListFontFamily { get; set; }
            [SerializationTarget]
            public int TradeListFontSize { get; set; }
            [SerializationTarget]
            public bool TradeListIsVisibleGrid { get; set; }
            [SerializationTarget]
            public ListingOrder TradesOrder { get; set; }
            [SerializationTarget]
            public string SummaryUpColorString { get; set; }
            [SerializationTarget]
            public string SummaryDownColorString { get; set; }
            [SerializationTarget]
            public string SummaryStagColorString { get; set; }
            [SerializationTarget]
            public string SummaryFontFamily { get; set; }
            [SerializationTarget]
            public int SummaryFontSize { get; set; }
            [SerializationTarget]
            public bool SummaryIsVisibleGrid { get; set; }
            /// <summary>
            /// Each entry is matched back to a live column by its Header text, not by position.
            /// </summary>
            [SerializationTarget]
            public List<SummaryColumnDefaultSettings.PersistencyAdapter> SummaryColumnsDefaultSettings { get; set; }
            [SerializationTarget]
            public string OffersBidsBackgroundColorString { get; set; }
            [SerializationTarget]
            public string OffersAsksBackgroundColorString { get; set; }
            [SerializationTarget]
            public string OffersFontFamily { get; set; }
            [SerializationTarget]
            public int OffersFontSize { get; set; }
            [SerializationTarget]
            public bool OffersIsVisibleGrid { get; set; }
            [SerializationTarget]
            public string ImagePath { get; set; }
            [SerializationTarget]
            public int ImageWidth { get; set; }
            [SerializationTarget]
            public int ImageHeight { get; set; }
            [SerializationTarget]
            public bool IsAspectRatioFixed { get; set; }
            [SerializationTarget]
            public bool KeepSettings { get; set; }
            [SerializationTarget]
            public string ImageExtension { get; set; }
            #endregion

            #region Constructor
            #endregion
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Sets the values a first run starts with. RestoreFromAdapter later overwrites most of
        /// them. Where a stored number is zero it keeps several of them: the starting data count,
        /// the height proportion, the badge transparency and the two main-axis sizes.
        /// </summary>
        private DefaultSettings()
        {
            // The adapter starts empty. It gets values only when UpdateAdapter runs or when a
            // caller assigns an adapter that is already filled.
            Adapter = new PersistencyAdapter();
            DefaultStartingDataCount = 200;
            // DefaultPlusDataCount and StartHour have no adapter counterpart. A save followed by a
            // restore therefore leaves them at whatever the live object holds, which starts as
            // these values.
            DefaultPlusDataCount = 200;
            StartHour = 0;
            ChartBackgroundColor = new SolidColorBrush(Colors.White);
            IsGradientBackgroundEnabled = false;
            GradientBackgroundColorStart = new SolidColorBrush(Colors.Gray);
            // The Color initializers set A = 255 explicitly. A default Color has all four channels
            // at zero, so leaving A out would give a fully transparent color.
            GradientBackgroundColorEnd = new SolidColorBrush(new Color { A = 255, R = 250, G = 235, B = 215 });
            GradientBackgroundAngle = 0;
            IsColorLanesEnabled = true;
            IsLanesTransitionEnabled = true;
            LanesColor1 = new SolidColorBrush(new Color { A = 255, R = 220, G = 220, B = 220 });
            LanesColor2 = new SolidColorBrush(Colors.White);
            // A stored zero for either main-axis value leaves the live value in place on restore.
            // For a fresh object that means 1.1 and 200 act as fallbacks.
            MainAxisPlanningAreaSize = 1.1;
            MainAxisDefaultViewportSize = 200;

            LineDiagramColor = new SolidColorBrush(Colors.Black);
            LineDiagramWidth = 1;
            CandleUpColor = new SolidColorBrush(Colors.Green);
            CandleDownColor = new SolidColorBrush(Colors.Red);
            IsVisibleCandleFrame = false;
            DefaultSeriesType = ChartSeriesType.Line;

            IsVisibleChartGrid = true;
            ChartGridColor = new SolidColorBrush(Colors.LightGray);
            ChartGridWidth = 1;
            // DashStyles.Solid and DashStyles.Dot are WPF's predefined dash styles. They are
            // persisted only as the byte of the matching System.Drawing enum value.
            ChartGridDashStyle = DashStyles.Solid;
            LastPriceDashStyle = DashStyles.Dot;

            IsVisibleLastPrice = true;
            LastPriceWidth = 2;
            // If a stored last-price color string is missing, restore sets this brush to null
            // rather than back to red.
            LastPriceColor = new SolidColorBrush(Colors.Red);

            // Also the fallback on restore: a stored proportion of zero leaves 0.60 in place.
            DefaultHeightProportion = 0.60;
            IsZoomAnimated = true;

            BadgeBgColor = new SolidColorBrush(new Color { A = 255, R = 94, G = 155, B = 180 });
            // A byte, so the range is 0 to 255. A stored 0 is treated as not stored, and 70 (or
            // the current value) remains.
            BadgeTransparency = 70;
            BadgeIsVisibleFrame = true;
            BadgeIsVisibleLastPrice = true;

            // Persisted negated. For that reason an adapter whose flag was never written (false)
            // restores this as true.
            IsEnabledMarkers = true;

            TradeListFontUpColor = new SolidColorBrush(Colors.Green);
            TradeListFontStagColor = new SolidColorBrush(Colors.Black);
            TradeListFontDownColor = new SolidColorBrush(Colors.Red);

            TradeListUpColor = new SolidColorBrush(new Color { A = 255, R = 144, G = 238, B = 144 });
            TradeListStagColor = new SolidColorBrush(new Color { A = 255, R = 255, G = 255, B = 224 });
            TradeListDownColor = new SolidColorBrush(new Color { A = 255, R = 240, G = 128, B = 128 });
            TradeListIsVisibleGrid = true;
            // Only the family's Source name is stored. On restore a new FontFamily is built from
            // that name, so the object is not the same but it has the same source.
            TradeListFontFamily = new System.Windows.Media.FontFamily("Segoe UI");
            TradeListFontSize = 12;
            // Copied across as the ListingOrder enum without conversion.
            TradesOrder = ListingOrder.Reversed;


            SummaryUpColor = new SolidColorBrush(new Color { A = 255, R = 144, G = 238, B = 144 });
            SummaryStagColor = new SolidColorBrush(new Color { A = 255, R = 255, G = 255, B = 224 });
            SummaryDownColor = new SolidColorBrush(new Color { A = 255, R = 240, G = 128, B = 128 });
            SummaryIsVisibleGrid = true;
            SummaryFontFamily = new System.Windows.Media.FontFamily("Segoe UI");
            SummaryFontSize = 12;

            OffersAsksBackgroundColor = new SolidColorBrush(new Color { A = 255, B = 205, G = 239, R = 196 });
            OffersBidsBackgroundColor = new SolidColorBrush(new Color { A = 255, R = 201, B = 239, G = 219 });
            OffersIsVisibleGrid = true;
            OffersFontFamily = new System.Windows.Media.FontFamily("Segoe UI");
            OffersFontSize = 12;

            // All four lists are created here, and RestoreFromAdapter never replaces them with
            // null. Its matching loops walk these lists, and only their existing items can receive
            // stored settings.
            IndicatorsDefaultSettings = new List<IndicatorDefaultSettings>();
            // Left empty on purpose. It gets entries only when RestoreFromAdapter rebuilds it from
            // stored data or a caller adds to it.
            DefaultIndicatorsDefaultSettings = new List<IndicatorDefaultSettings>();
            ChartDrawingsDefaultSettings = new List<ChartDrawingDefaultSettings>();
            SummaryColumnsDefaultSettings = new List<SummaryColumnDefaultSettings>();

            // Creates one entry for each of 24 indicator types, in this order. On restore, each of
            // these entries looks up a stored adapter with the same Type, so a type that is not
            // created here is not restored into this list.
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.MVA));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.EMA));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.WMA));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.Bollinger));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.SAR));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.HighestHigh));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.Pivot));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.ZigZag));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.LowestLow));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.RSI));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.Stochastic));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.MACD));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.Volume));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.TRIX));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.PPO));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.Momentum));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.OBV));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.AccumlationDistribution));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.CMF));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.PVO));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.ATR));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.CCI));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.ADX));
            IndicatorsDefaultSettings.Add(new IndicatorDefaultSettings(IndicatorType.ROC));

            // Creates one entry for each of 31 drawing types. These are matched to stored entries
            // by Type, in the same way as the indicators.
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.Line));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.VerticalLine));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.HorizontalLine));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.HorizontalLines));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.HorizontalParallel));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.VerticalParallel));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.Fibonacci));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.FibonacciVertical));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.BaseLine));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.Channel));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.FibonacciFan));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.FibonacciArcs));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.FibonacciTimes));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.FibonacciExtension));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.APitchfork));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.RectangleM));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.Ellipse));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.SemiEllipse));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.Text));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.Triangle));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.GannSquare));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.GannFan));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.GannForecaster));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.GannTimer));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.GannCenter));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.Cycles));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.TrueTrendline));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.FastTrendlines));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.TargetPrice));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.HVEA));
            ChartDrawingsDefaultSettings.Add(new ChartDrawingDefaultSettings(DrawingType.HVTA));

            // Creates 16 columns, all visible. A column is identified on restore only by its
            // Header string. If one of these texts changes, a previously saved entry for it no
            // longer matches, and the column keeps IsVisible = true from here.
            SummaryColumnsDefaultSettings.Add(new SummaryColumnDefaultSettings { Header = "Név", IsVisible = true });
            SummaryColumnsDefaultSettings.Add(new SummaryColumnDefaultSettings { Header = "Idő", IsVisible = true });
            SummaryColumnsDefaultSettings.Add(new SummaryColumnDefaultSettings { Header = "Utolsó ár", IsVisible = true });
            SummaryColumnsDefaultSettings.Add(new SummaryColumnDefaultSettings { Header = "Indikatív ár", IsVisible = true });
            SummaryColumnsDefaultSettings.Add(new SummaryColumnDefaultSettings { Header = "Vált. Ft.", IsVisible = true });
            SummaryColumnsDefaultSettings.Add(new SummaryColumnDefaultSettings { Header = "Vált. %", IsVisible = true });
            SummaryColumnsDefaultSettings.Add(new SummaryColumnDefaultSettings { Header = "Forg. db", IsVisible = true });
            SummaryColumnsDefaultSettings.Add(new SummaryColumnDefaultSettings { Header = "Vétel ár", IsVisible = true });
            SummaryColumnsDefaultSettings.Add(new SummaryColumnDefaultSettings { Header = "Vétel db", IsVisible = true });
            SummaryColumnsDefaultSettings.Add(new SummaryColumnDefaultSettings { Header = "Eladási ár", IsVisible = true });
            SummaryColumnsDefaultSettings.Add(new SummaryColumnDefaultSettings { Header = "Eladási db", IsVisible = true });
            SummaryColumnsDefaultSettings.Add(new SummaryColumnDefaultSettings { Header = "Nyitó ár", IsVisible = true });
            SummaryColumnsDefaultSettings.Add(new SummaryColumnDefaultSettings { Header = "Előző záró", IsVisible = true });
            SummaryColumnsDefaultSettings.Add(new SummaryColumnDefaultSettings { Header = "Min", IsVisible = true });
            SummaryColumnsDefaultSettings.Add(new SummaryColumnDefaultSettings { Header = "Max", IsVisible = true });
            SummaryColumnsDefaultSettings.Add(new SummaryColumnDefaultSettings { Header = "P/E", IsVisible = true });
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Both conversion methods read and write this object. A caller that loads stored settings
        /// has to assign the loaded adapter here before calling RestoreFromAdapter, and has to call
        /// UpdateAdapter before saving it.
        /// </summary>
        public PersistencyAdapter Adapter { get; set; }

        /// <summary>
        /// Diagram background color property
        /// </summary>
        public SolidColorBrush ChartBackgroundColor { get; set; }

        /// <summary>
        /// Property that represents if gradient background is enabled
        /// </summary>
        public bool IsGradientBackgroundEnabled { get; set; }

        /// <summary>
        /// Color of start of gradient background
        /// </summary>
        public SolidColorBrush GradientBackgroundColorStart { get; set; }

        /// <summary>
        /// Color of end of gradient background
        /// </summary>
        public SolidColorBrush GradientBackgroundColorEnd { get; set; }

        /// <summary>
        /// Angle of gradient background
        /// </summary>
        public int GradientBackgroundAngle { get; set; }

        /// <summary>
        /// Property that determines that lanes are colored
        /// </summary>
        public bool IsColorLanesEnabled { get; set; }

        /// <summary>
        /// Property that determines the color of first lane
        /// </summary>
        public SolidColorBrush LanesColor1 { get; set; }

        /// <summary>
        /// Property that determines the color of second lane
        /// </summary>
        public SolidColorBrush LanesColor2 { get; set; }


        /// <summary>
        /// A plain flag copied directly in both directions.
        /// </summary>
        public bool IsLanesTransitionEnabled { get; set; }

        /// <summary>
        /// A double. On restore, zero counts as missing and keeps the current value. For example, a
        /// stored 0 leaves 1.1 on a fresh object, and a stored 1.25 sets 1.25.
        /// </summary>
        public double MainAxisPlanningAreaSize { get; set; }

        /// <summary>
        /// Zero-guarded on restore in the same way as MainAxisPlanningAreaSize.
        /// </summary>
        public int MainAxisDefaultViewportSize { get; set; }

        /// <summary>
        /// Not part of the adapter. The constructor sets it to 0, and neither conversion method
        /// reads or writes it.
        /// </summary>
        public int StartHour { get; set; }

        #region Series Type Line Chart

        /// <summary>
        /// Property that determines color of line diagram
        /// </summary>
        public SolidColorBrush LineDiagramColor { get; set; }

        /// <summary>
        /// Property that determines width of line diagram
        /// </summary>
        public int LineDiagramWidth { get; set; }
        #endregion

        #region Series Type Candle
        /// <summary>
        /// Property that determines color of up candle
        /// </summary>
        public SolidColorBrush CandleUpColor { get; set; }
        /// <summary>
        /// Property that determines color of down candle
        /// </summary>
        public SolidColorBrush CandleDownColor { get; set; }

        /// <summary>
        /// A plain flag copied directly in both directions; it defaults to false.
        /// </summary>
        public bool IsVisibleCandleFrame { get; set; }

        /// <summary>
        /// Property that determines the type of series type (line, candle, etc)
        /// </summary>
        public ChartSeriesType DefaultSeriesType { get; set; }

        /// <summary>
        /// Number of starting data 
        /// </summary>
        public int DefaultStartingDataCount { get; set; }

        /// <summary>
        /// Number of increase/decrease number of data when user scroll
        /// </summary>
        public int DefaultPlusDataCount { get; set; }

        #endregion

        #region Last Price
        /// <summary>
        /// Propery that determines that last price is visible
        /// </summary>
        public bool IsVisibleLastPrice { get; set; }
        /// <summary>
        /// Property that determines the color of last price diagram line
        /// </summary>
        public SolidColorBrush LastPriceColor { get; set; }
        /// <summary>
        /// Property that determines the width of last price diagram line
        /// </summary>
        public int LastPriceWidth { get; set; }
        #endregion

        #region Chart grid
        /// <summary>
        /// Copied as is in both directions.
        /// </summary>
        public bool IsVisibleChartGrid { get; set; }

        /// <summary>
        /// If the stored grid color string is null, restore sets this to null.
        /// </summary>
        public SolidColorBrush ChartGridColor { get; set; }

        /// <summary>
        /// A float that goes to the adapter unchanged. Zero is restored as zero.
        /// </summary>
        public float ChartGridWidth { get; set; }

        /// <summary>
        /// A WPF DashStyle object. The adapter keeps only the byte of the System.Drawing enum that
        /// ToDrawingDashStyle returns, so only what survives that enum conversion comes back
        /// through ToMediaDashStyle.
        /// </summary>
        public DashStyle ChartGridDashStyle { get; set; }

        /// <summary>
        /// Persisted through the same byte conversion as ChartGridDashStyle.
        /// </summary>
        public DashStyle LastPriceDashStyle { get; set; }

        /// <summary>
        /// A plain flag copied directly in both directions.
        /// </summary>
        public bool IsZoomAnimated { get; set; }
        #endregion

        /// <summary>
        /// The starting value is 0.60. On restore, a stored 0 is treated as missing and leaves the
        /// current value.
        /// </summary>
        public double DefaultHeightProportion { get; set; }

        #region Badge settings
        /// <summary>
        /// On restore, a null color string leaves this brush unchanged, unlike most other colors,
        /// which become null. A parsed color with alpha 0 is raised to alpha 255.
        /// </summary>
        public SolidColorBrush BadgeBgColor { get; set; }

        /// <summary>
        /// A stored 0 is ignored on restore, so a transparency of 0 written by UpdateAdapter comes
        /// back as the current value, which is 70 on a fresh object.
        /// </summary>
        public byte BadgeTransparency { get; set; }

        /// <summary>
        /// Stored negated; RestoreFromAdapter negates it again, so the value survives a round trip.
        /// </summary>
        public bool BadgeIsVisibleFrame { get; set; }

        /// <summary>
        /// Stored negated, like BadgeIsVisibleFrame.
        /// </summary>
        public bool BadgeIsVisibleLastPrice { get; set; }
        #endregion

        #region Indicators Settings
        /// <summary>
        /// Its contents are fixed by the constructor. A restore updates the settings of each
        /// existing entry but never adds or removes entries.
        /// </summary>
        public List<IndicatorDefaultSettings> IndicatorsDefaultSettings { get; set; }
        #endregion

        #region Default Indicators Settings
        /// <summary>
        /// Its contents come entirely from stored data. A restore clears it and adds one entry for
        /// each stored adapter.
        /// </summary>
        public List<IndicatorDefaultSettings> DefaultIndicatorsDefaultSettings { get; set; }
        #endregion

        #region Chart Drawings Settings
        /// <summary>
        /// Like IndicatorsDefaultSettings: the constructor fixes the entries, and a restore updates
        /// only matching types.
        /// </summary>
        public List<ChartDrawingDefaultSettings> ChartDrawingsDefaultSettings { get; set; }
        #endregion
        #region Marker settings

        /// <summary>
        /// Ha igaz akkor a jelzések kirajzolódnak a chart-ra
        /// </summary>
        public bool IsEnabledMarkers { get; set; }

        /// <summary>
        /// Ha igaz akkor a kirajzolodás utan email-re is elkuldi a jelzest
        /// </summary>
        public bool IsEnabledSendMarkerToEmail { get; set; }

        /// <summary>
        /// A Marker email cime erre az email cimre kuldi
        /// </summary>
        public string EmailAddress { get; set; }
        #endregion

        #region Trade list settings
        /// <summary>
        /// A trade-list background brush. A null brush round-trips as a null string and comes back
        /// as null.
        /// </summary>
        public SolidColorBrush TradeListUpColor { get; set; }

        public SolidColorBrush TradeListDownColor { get; set; }

        public SolidColorBrush TradeListStagColor { get; set; }

        /// <summary>
        /// A trade-list font brush. It is persisted through the same color-string conversion as the
        /// background brushes.
        /// </summary>
        public SolidColorBrush TradeListFontDownColor { get; set; }

        public SolidColorBrush TradeListFontStagColor { get; set; }

        public SolidColorBrush TradeListFontUpColor { get; set; }

        /// <summary>
        /// Not set by the constructor, so it stays null until something assigns it. A null brush is
        /// stored as a null string and restored as null.
        /// </summary>
        public SolidColorBrush DataGridAlternetingRowColor { get; set; }

        /// <summary>
        /// Also never set by the constructor, and it round-trips as null in the same way.
        /// </summary>
        public SolidColorBrush DataGridRowColor { get; set; }

        /// <summary>
        /// Persisted as its Source name. A null family is stored as a null name and restored as
        /// null.
        /// </summary>
        public FontFamily TradeListFontFamily { get; set; }

        /// <summary>
        /// Copied as is. A stored 0 is restored as 0; there is no fallback to 12.
        /// </summary>
        public int TradeListFontSize { get; set; }

        public bool TradeListIsVisibleGrid { get; set; }

        /// <summary>
        /// An enum that is copied directly. The constructor starts it at ListingOrder.Reversed.
        /// </summary>
        public ListingOrder TradesOrder { get; set; }

        #region Summary settings
        /// <summary>
        /// The three summary brushes are stored as color strings. Each one becomes null on restore
        /// when its string is null.
        /// </summary>
        public SolidColorBrush SummaryUpColor { get; set; }
        public SolidColorBrush SummaryDownColor { get; set; }
        public SolidColorBrush SummaryStagColor { get; set; }

        /// <summary>
        /// Persisted as a Source name, like TradeListFontFamily.
        /// </summary>
        public FontFamily SummaryFontFamily { get; set; }
        public int SummaryFontSize { get; set; }
        public bool SummaryIsVisibleGrid { get; set; }
        #endregion

        #region Summary Columns Settings
        /// <summary>
        /// The constructor fills it with 16 columns. A restore updates only the columns whose
        /// Header matches a stored entry.
        /// </summary>
        public List<SummaryColumnDefaultSettings> SummaryColumnsDefaultSettings { get; set; }
        #endregion

        /// <summary>
        /// The offers background brushes are not zero- or null-guarded on restore. A missing string
        /// gives a null brush.
        /// </summary>
        public SolidColorBrush OffersBidsBackgroundColor { get; set; }

        public SolidColorBrush OffersAsksBackgroundColor { get; set; }

        /// <summary>
        /// Persisted as a Source name. The size and grid flag below are copied directly.
        /// </summary>
        public FontFamily OffersFontFamily { get; set; }

        public int OffersFontSize { get; set; }

        public bool OffersIsVisibleGrid { get; set; }
        #endregion

        #region Image settings
        /// <summary>
        /// The image properties are not set by the constructor. They start as null, 0 or false and
        /// are copied to and from the adapter unchanged.
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// Width of image
        /// </summary>
        public int ImageWidth { get; set; }

        /// <summary>
        /// Height of image
        /// </summary>
        public int ImageHeight { get; set; }

        /// <summary>
        /// Copied directly in both directions.
        /// </summary>
        public bool IsAspectRatioFixed { get; set; }

        /// <summary>
        /// Copied directly in both directions.
        /// </summary>
        public bool KeepSettings { get; set; }

        /// <summary>
        /// Stored as given; neither method checks or normalizes it.
        /// </summary>
        public string ImageExtension { get; set; }
        #endregion
        #endregion


        /// <summary>
        /// Brings Adapter up to date with every live value, so it must run before the adapter is
        /// saved. Brushes are read with ?., so a null brush gives a null string, which
        /// RestoreFromAdapter turns back into a null brush. DefaultPlusDataCount and StartHour are
        /// not written.
        /// </summary>
        public void UpdateAdapter()
        {
            Adapter.DefaultStartingDataCount = DefaultStartingDataCount;
            Adapter.CandleDownColorString = CandleDownColor?.Color.ToSerializableString();
            Adapter.CandleUpColorString = CandleUpColor?.Color.ToSerializableString();
            Adapter.ChartBackgroundColorString = ChartBackgroundColor?.Color.ToSerializableString();
            Adapter.ChartGridColorString = ChartGridColor?.Color.ToSerializableString();
            Adapter.ChartGridWidth = ChartGridWidth;
            // The WPF dash style is first mapped to the System.Drawing enum, and that enum value
            // is then cast to byte. RestoreFromAdapter reverses both steps in the opposite order.
            Adapter.ChartGridDashStyle = (byte)ChartGridDashStyle.ToDrawingDashStyle();
            Adapter.LastPriceDashStyle = (byte)LastPriceDashStyle.ToDrawingDashStyle();
            Adapter.DefaultSeriesType = DefaultSeriesType;
            Adapter.IsColorLanesEnabled = IsColorLanesEnabled;
            Adapter.IsGradientBackgroundEnabled = IsGradientBackgroundEnabled;
            Adapter.IsLanesTransitionEnabled = IsLanesTransitionEnabled;
            Adapter.IsVisibleCandleFrame = IsVisibleCandleFrame;
            Adapter.IsVisibleChartGrid = IsVisibleChartGrid;
            Adapter.IsVisibleLastPrice = IsVisibleLastPrice;
            Adapter.IsZoomAnimated = IsZoomAnimated;
            Adapter.DefaultHeightProportion = DefaultHeightProportion;
            Adapter.BadgeBgColorString = BadgeBgColor?.Color.ToSerializableString();
            Adapter.BadgeTransparency = BadgeTransparency;
            // These three flags are written negated, and RestoreFromAdapter negates them again, so
            // a round trip keeps the value. For example, BadgeIsVisibleFrame true is stored as
            // false and read back as true.
            Adapter.BadgeIsVisibleFrame = !BadgeIsVisibleFrame;
            Adapter.BadgeIsVisibleLastPrice = !BadgeIsVisibleLastPrice;
            Adapter.IsEnabledMarkers = !IsEnabledMarkers;
            Adapter.IsEnabledSendMarkerToEmail = IsEnabledSendMarkerToEmail;
            Adapter.EmailAddress = EmailAddress;
            Adapter.LanesColor1String = LanesColor1?.Color.ToSerializableString();
            Adapter.LanesColor2String = LanesColor2?.Color.ToSerializableString();
            Adapter.MainAxisPlanningAreaSize = MainAxisPlanningAreaSize;
            Adapter.MainAxisDefaultViewportSize = MainAxisDefaultViewportSize;
            Adapter.LastPriceColorString = LastPriceColor?.Color.ToSerializableString();
            Adapter.LastPriceWidth = LastPriceWidth;
            Adapter.LineDiagramColorString = LineDiagramColor?.Color.ToSerializableString();
            Adapter.LineDiagramWidth = LineDiagramWidth;
            Adapter.OffersAsksBackgroundColorString = OffersAsksBackgroundColor?.Color.ToSerializableString();
            Adapter.OffersBidsBackgroundColorString = OffersBidsBackgroundColor?.Color.ToSerializableString();
            // FontFamily.Source is the name that the FontFamily constructor in RestoreFromAdapter
            // takes back.
            Adapter.OffersFontFamily = OffersFontFamily?.Source;
            Adapter.OffersFontSize = OffersFontSize;
            Adapter.OffersIsVisibleGrid = OffersIsVisibleGrid;
            Adapter.SummaryDownColorString = SummaryDownColor?.Color.ToSerializableString();
            Adapter.SummaryFontFamily = SummaryFontFamily?.Source;
            Adapter.SummaryFontSize = SummaryFontSize;
            Adapter.SummaryIsVisibleGrid = SummaryIsVisibleGrid;
            Adapter.SummaryStagColorString = SummaryStagColor?.Color.ToSerializableString();
            Adapter.SummaryUpColorString = SummaryUpColor?.Color.ToSerializableString();
            Adapter.TradeListDownColorString = TradeListDownColor?.Color.ToSerializableString();
            Adapter.TradeListFontFamily = TradeListFontFamily?.Source;
            Adapter.TradeListFontSize = TradeListFontSize;
            Adapter.TradeListIsVisibleGrid = TradeListIsVisibleGrid;
            Adapter.TradeListStagColorString = TradeListStagColor?.Color.ToSerializableString();
            Adapter.TradeListUpColorString = TradeListUpColor?.Color.ToSerializableString();
            Adapter.TradeListFontUpColorString = TradeListFontUpColor?.Color.ToSerializableString();
            Adapter.TradeListFontDownColorString = TradeListFontDownColor?.Color.ToSerializableString();
            Adapter.TradeListFontStagColorString = TradeListFontStagColor?.Color.ToSerializableString();
            Adapter.DataGridAlternetingRowColorString = DataGridAlternetingRowColor?.Color.ToSerializableString();
            Adapter.DataGridRowColorString = DataGridRowColor?.Color.ToSerializableString();

            Adapter.GradientBackgroundColorStartString = GradientBackgroundColorStart?.Color.ToSerializableString();
            Adapter.GradientBackgroundColorEndString = GradientBackgroundColorEnd?.Color.ToSerializableString();
            Adapter.GradientBackgroundAngle = GradientBackgroundAngle;
            Adapter.ImagePath = ImagePath;
            Adapter.ImageWidth = ImageWidth;
            Adapter.ImageHeight = ImageHeight;
            Adapter.IsAspectRatioFixed = IsAspectRatioFixed;
            Adapter.KeepSettings = KeepSettings;
            Adapter.ImageExtension = ImageExtension;
            Adapter.TradesOrder = TradesOrder;


            // Each list is replaced with a new one on every call, so entries removed from the live
            // list do not linger. Each child refreshes its own Adapter first, and that same
            // adapter object is then referenced both by the child and by this list.
            Adapter.IndicatorsDefaultSettings = new List<IndicatorDefaultSettings.PersistencyAdapter>();
            foreach (IndicatorDefaultSettings item in IndicatorsDefaultSettings)
            {
                item.UpdateAdapter();
                Adapter.IndicatorsDefaultSettings.Add(item.Adapter);
            }

            // Built the same way from whatever the live default-indicator list holds at the
            // moment, which may be empty.
            Adapter.DefaultIndicatorsDefaultSettings = new List<IndicatorDefaultSettings.PersistencyAdapter>();
            foreach (IndicatorDefaultSettings item in DefaultIndicatorsDefaultSettings)
            {
                item.UpdateAdapter();
                Adapter.DefaultIndicatorsDefaultSettings.Add(item.Adapter);
            }

            Adapter.ChartDrawingsDefaultSettings = new List<ChartDrawingDefaultSettings.PersistencyAdapter>();
            foreach (ChartDrawingDefaultSettings item in ChartDrawingsDefaultSettings)
            {
                item.UpdateAdapter();
                Adapter.ChartDrawingsDefaultSettings.Add(item.Adapter);
            }


            // Each column's adapter carries its Header, which is the key RestoreFromAdapter
            // matches on.
            Adapter.SummaryColumnsDefaultSettings = new List<SummaryColumnDefaultSettings.PersistencyAdapter>();
            foreach (SummaryColumnDefaultSettings item in SummaryColumnsDefaultSettings)
            {
                item.UpdateAdapter();
                Adapter.SummaryColumnsDefaultSettings.Add(item.Adapter);
            }
        }

        /// <summary>
        /// Reads Adapter back into the live properties, so Adapter must already hold stored data.
        /// Null color and font strings become null objects rather than constructor defaults. Some
        /// numbers treat zero as not stored and keep the current value, and others take zero as it
        /// is.
        /// </summary>
        public void RestoreFromAdapter()
        {
            // A stored 0 means no count: a stored 0 gives 200, and a stored 350 gives 350. The
            // inner assignment only writes the same 200 a moment earlier.
            DefaultStartingDataCount = Adapter.DefaultStartingDataCount == 0 ? DefaultStartingDataCount = 200 : Adapter.DefaultStartingDataCount;
            // DrawingExtension.ToColor parses the string that ToSerializableString wrote. The
            // brush is built new, so it is not the brush that was saved.
            CandleDownColor = Adapter.CandleDownColorString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.CandleDownColorString)) : null;
            CandleUpColor = Adapter.CandleUpColorString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.CandleUpColorString)) : null;
            ChartBackgroundColor = Adapter.ChartBackgroundColorString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.ChartBackgroundColorString)) : null;
            ChartGridColor = Adapter.ChartGridColorString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.ChartGridColorString)) : null;
            // Unlike the zero-guarded fields, the widths and font sizes are taken as stored, zero
            // included.
            ChartGridWidth = Adapter.ChartGridWidth;
            // The byte is cast back to the System.Drawing DashStyle and then converted into a WPF
            // DashStyle by ToMediaDashStyle.
            ChartGridDashStyle = ((DrawingDashStyle)Adapter.ChartGridDashStyle).ToMediaDashStyle();
            LastPriceDashStyle = ((DrawingDashStyle)Adapter.LastPriceDashStyle).ToMediaDashStyle();
            DefaultSeriesType = Adapter.DefaultSeriesType;
            IsColorLanesEnabled = Adapter.IsColorLanesEnabled;
            IsGradientBackgroundEnabled = Adapter.IsGradientBackgroundEnabled;
            IsLanesTransitionEnabled = Adapter.IsLanesTransitionEnabled;
            IsVisibleCandleFrame = Adapter.IsVisibleCandleFrame;
            IsVisibleChartGrid = Adapter.IsVisibleChartGrid;
            IsVisibleLastPrice = Adapter.IsVisibleLastPrice;
            IsZoomAnimated = Adapter.IsZoomAnimated;
            // A stored 0 is treated as missing. On a fresh object the proportion stays 0.60, and a
            // stored 0.45 would set 0.45.
            if (Adapter.DefaultHeightProportion != 0)
                DefaultHeightProportion = Adapter.DefaultHeightProportion;
            // When the string is null the badge color keeps its current value, unlike most colors
            // here, which become null.
            if (Adapter.BadgeBgColorString != null)
            {
                BadgeBgColor = new SolidColorBrush(DrawingExtension.ToColor(Adapter.BadgeBgColorString));
                // A parsed color with alpha 0 is rebuilt with alpha 255 and the same R, G and B.
                // For example, A=0, R=94, G=155, B=180 becomes A=255, R=94, G=155, B=180.
                if (BadgeBgColor.Color.A == 0)
                {
                    var argb = BadgeBgColor.Color;
                    BadgeBgColor.Color = Color.FromArgb(255, argb.R, argb.G, argb.B);
                }

            }

            // A stored 0 leaves the current transparency, which is 70 on a fresh object.
            if (Adapter.BadgeTransparency != 0)
                BadgeTransparency = Adapter.BadgeTransparency;

            // Undoes the negation applied in UpdateAdapter. An adapter whose three flags were
            // never written restores all three as true.
            BadgeIsVisibleFrame = !Adapter.BadgeIsVisibleFrame;
            BadgeIsVisibleLastPrice = !Adapter.BadgeIsVisibleLastPrice;
            IsEnabledMarkers = !Adapter.IsEnabledMarkers;
            IsEnabledSendMarkerToEmail = Adapter.IsEnabledSendMarkerToEmail;
            EmailAddress = Adapter.EmailAddress;
            LanesColor1 = Adapter.LanesColor1String != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.LanesColor1String)) : null;
            LanesColor2 = Adapter.LanesColor2String != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.LanesColor2String)) : null;
            // Both main-axis values keep their current value when the stored value is 0.
            if (Adapter.MainAxisPlanningAreaSize != 0)
                MainAxisPlanningAreaSize = Adapter.MainAxisPlanningAreaSize;

            if (Adapter.MainAxisDefaultViewportSize != 0)
                MainAxisDefaultViewportSize = Adapter.MainAxisDefaultViewportSize;
            LastPriceColor = Adapter.LastPriceColorString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.LastPriceColorString)) : null;
            LastPriceWidth = Adapter.LastPriceWidth;
            LineDiagramColor = Adapter.LineDiagramColorString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.LineDiagramColorString)) : null;
            LineDiagramWidth = Adapter.LineDiagramWidth;
            OffersAsksBackgroundColor = Adapter.OffersAsksBackgroundColorString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.OffersAsksBackgroundColorString)) : null;
            OffersBidsBackgroundColor = Adapter.OffersBidsBackgroundColorString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.OffersBidsBackgroundColorString)) : null;
            // Builds a family from the stored source name. A null name gives a null FontFamily.
            OffersFontFamily = Adapter.OffersFontFamily != null ? new FontFamily(Adapter.OffersFontFamily) : null;
            OffersFontSize = Adapter.OffersFontSize;
            OffersIsVisibleGrid = Adapter.OffersIsVisibleGrid;
            SummaryDownColor = Adapter.SummaryDownColorString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.SummaryDownColorString)) : null;
            SummaryFontFamily = Adapter.SummaryFontFamily != null ? new FontFamily(Adapter.SummaryFontFamily) : null;
            SummaryFontSize = Adapter.SummaryFontSize;
            SummaryIsVisibleGrid = Adapter.SummaryIsVisibleGrid;
            SummaryStagColor = Adapter.SummaryStagColorString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.SummaryStagColorString)) : null;
            SummaryUpColor = Adapter.SummaryUpColorString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.SummaryUpColorString)) : null;
            TradeListDownColor = Adapter.TradeListDownColorString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.TradeListDownColorString)) : null;
            TradeListFontFamily = Adapter.TradeListFontFamily != null ? new FontFamily(Adapter.TradeListFontFamily) : null;
            TradeListFontSize = Adapter.TradeListFontSize;
            TradeListIsVisibleGrid = Adapter.TradeListIsVisibleGrid;
            TradeListStagColor = Adapter.TradeListStagColorString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.TradeListStagColorString)) : null;
            TradeListUpColor = Adapter.TradeListUpColorString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.TradeListUpColorString)) : null;
            TradeListFontUpColor = Adapter.TradeListFontUpColorString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.TradeListFontUpColorString)) : null;
            TradeListFontDownColor = Adapter.TradeListFontDownColorString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.TradeListFontDownColorString)) : null;
            TradeListFontStagColor = Adapter.TradeListFontStagColorString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.TradeListFontStagColorString)) : null;
            DataGridAlternetingRowColor = Adapter.DataGridAlternetingRowColorString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.DataGridAlternetingRowColorString)) : null;
            DataGridRowColor = Adapter.DataGridRowColorString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.DataGridRowColorString)) : null;

            // The gradient brushes follow the same null-to-null rule. The angle is copied as is,
            // zero included.
            GradientBackgroundColorStart = Adapter.GradientBackgroundColorStartString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.GradientBackgroundColorStartString)) : null;
            GradientBackgroundColorEnd = Adapter.GradientBackgroundColorEndString != null ? new SolidColorBrush(DrawingExtension.ToColor(Adapter.GradientBackgroundColorEndString)) : null;
            GradientBackgroundAngle = Adapter.GradientBackgroundAngle;
            ImagePath = Adapter.ImagePath;
            ImageWidth = Adapter.ImageWidth;
            ImageHeight = Adapter.ImageHeight;
            IsAspectRatioFixed = Adapter.IsAspectRatioFixed;
            KeepSettings = Adapter.KeepSettings;
            ImageExtension = Adapter.ImageExtension;
            TradesOrder = Adapter.TradesOrder;

            // Only the existing items are updated. Each live indicator takes the first stored
            // adapter with the same Type, adopts that adapter as its own, and restores from it.
            // Stored entries for types that are not live are ignored, and live items with no match
            // keep their current settings.
            if (Adapter.IndicatorsDefaultSettings != null)
            {
                foreach (IndicatorDefaultSettings item in IndicatorsDefaultSettings)
                {
                    IndicatorDefaultSettings.PersistencyAdapter ada = Adapter.IndicatorsDefaultSettings.FirstOrDefault(i => i.Type == item.Type);
                    if (ada != null)
                    {
                        item.Adapter = ada;
                        item.RestoreFromAdapter();
                    }
                }
            }

            // Cleared first and fully rebuilt in stored order. After the restore it holds exactly
            // the stored entries, or nothing if the stored list is null.
            DefaultIndicatorsDefaultSettings.Clear();
            if (Adapter.DefaultIndicatorsDefaultSettings != null)
            {
                foreach (IndicatorDefaultSettings.PersistencyAdapter item in Adapter.DefaultIndicatorsDefaultSettings)
                {
                    // The child is created for the stored Type and given the stored adapter before
                    // its RestoreFromAdapter, which reads from that adapter.
                    var setting = new IndicatorDefaultSettings(item.Type) { Adapter = item };
                    setting.RestoreFromAdapter();
                    DefaultIndicatorsDefaultSettings.Add(setting);
                }
            }

            // Matched by Type in the same way as the indicators. Drawings without a stored entry
            // keep their current settings.
            if (Adapter.ChartDrawingsDefaultSettings != null)
            {
                foreach (ChartDrawingDefaultSettings item in ChartDrawingsDefaultSettings)
                {
                    ChartDrawingDefaultSettings.PersistencyAdapter ada = Adapter.ChartDrawingsDefaultSettings.FirstOrDefault(i => i.Type == item.Type);
                    if (ada != null)
                    {
                        item.Adapter = ada;
                        item.RestoreFromAdapter();
                    }
                }
            }

            // Columns are matched on their exact Header text. A live column whose header equals a
            // stored entry's Header takes that entry's settings, and a stored header that matches
            // no live column is ignored.
            if (Adapter.SummaryColumnsDefaultSettings != null)
            {
                foreach (SummaryColumnDefaultSettings item in SummaryColumnsDefaultSettings)
                {
                    SummaryColumnDefaultSettings.PersistencyAdapter ada = Adapter.SummaryColumnsDefaultSettings.FirstOrDefault(i => i.Header == item.Header);
                    if (ada != null)
                    {
                        item.Adapter = ada;
                        item.RestoreFromAdapter();
                    }
                }
            }
        }
    }
}
