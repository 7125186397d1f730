/*
 * Shared enumerations for drawings, indicators, instruments, intervals and trends, plus
 * ITrendProvider, an interface that exposes a Trend. Several enums mix implicit numbering with
 * explicit values, so each member's number depends on its position after the last explicit value.
 */
using System;

namespace Markers.Base
{
    public enum ATRType
    {
        Normal = 0,
        Percent
    }

    public enum DrawingType
    {
        // GROUPS
        GannGroup = -3,
        FibonacciGroup = -2,

        // UNKNOWN
        Unknown = -1,

        // BASIC
        Cursor = 0,

        // DEFAULTS
        Line,
        VerticalLine,
        HorizontalLine,
        HorizontalLines,
        HorizontalParallel,
        VerticalParallel,

        // FIBONACCI
        Fibonacci,
        FibonacciVertical,

        // ADVANCED
        BaseLine,
        Channel,
        FibonacciFan,
        FibonacciArcs,
        FibonacciTimes,
        /// <summary>
        /// Explicit values interleave groups without collisions. FibonacciTimes is 13,
        /// FibonacciExtension is 19 and APitchfork is 20, then RectangleM restarts at 14, so
        /// Ellipse through Triangle fill 15 to 18.
        /// </summary>
        FibonacciExtension = 19,
        APitchfork,

        RectangleM = 14,
        Ellipse,
        SemiEllipse,

        Text,
        Triangle,

        // GANN
        GannSquare = 21,
        GannFan,
        GannForecaster,
        GannTimer,
        GannCenter = 27,

        Cycles,

        /// <summary>
        /// TrueTrendline (25) and FastTrendlines (26) sit between GannTimer (24) and GannCenter
        /// (27). TargetPrice (29) follows Cycles (28), and HVEA and HVTA take 30 and 31.
        /// </summary>
        TrueTrendline = 25,
        FastTrendlines,
        TargetPrice = 29,

        HVEA,
        HVTA,

        // BULL SYMBOLS
        Bull = 100,
        Bear,

        // NUMBER SYMBOLS
        Num0,
        Num1,
        Num2,
        Num3,
        Num4,
        Num5,
        Num6,
        Num7,
        Num8,
        Num9,

        // ARROW SYMBOLS
        ArrowLeft = 200,
        ArrowLeftUp,
        ArrowUp,
        ArrowRightUp,
        ArrowRight,
        ArrowRightDown,
        ArrowDown,
        ArrowLeftDown
    }

    public interface ITrendProvider
    {
        Trend Trend { get; }
    }

    public enum IndicatorType
    {
        Unknown = -1,

        // Overlays
        MVA,  
        EMA,
        WMA,
        Bollinger,
        SAR,
        HighestHigh,
        Pivot,
        ZigZag,

        // Indicators
        LowestLow = 100,
        RSI,
        Stochastic,
        MACD,
        Volume,
        TRIX,
        PPO,
        Momentum,
        OBV,
        AccumlationDistribution,
        CMF,
        PVO,
        ATR,
        CCI,
        ADX,
        ROC
    }

    public enum InstrumentType
    {
        Unknown = -1,
        Share,
        Currency,
        Index,
        Certification,
        ShareFutures,
        IndexFutures,
        Minerals,
        Energy,
        LogicalGroup,
        BeTaMarket,
        Investment,
        Warrant
    }

    public enum Interval : ushort
    {
        [Obsolete] Intraday = 0,
        /// <summary>
        /// Members are ordinal codes, not minutes: Intra5 is 2, Intra60 is 6, Daily is 11 and
        /// Monthly is 13.
        /// </summary>
        Intra1 = 1,
        Intra5,
        Intra10,
        Intra15,
        Intra30,
        Intra60,
        Intra2H,
        Intra4H,
        Intra6H,
        Intra8H,
        Daily,
        Weekly,
        Monthly
    }

    public enum ListingOrder
    {
        Normal,
        Reversed
    }

    public enum MAType
    {
        Normal,
        Exponential,
        Weighted
    }

    public enum MVASource
    {
        Open = 0,
        Low,
        High,
        Close
    }

    public enum StochasticType
    {
        Slow,
        Fast,
        Full
    }

    /// <summary>
    /// Stored as a byte; Stagnating is 0, the default.
    /// </summary>
    public enum Trend : byte
    {
        Stagnating,
        Decreasing,
        Increasing
    }
}
