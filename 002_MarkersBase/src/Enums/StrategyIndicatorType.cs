/*
 * Indicator series a strategy can reference. Unknown is -1, so ADX is 0 and each later member
 * counts up, ending with WMA at 24. The default value 0 is therefore ADX, not Unknown.
 */
namespace Markers.Base.Enums
{
    public enum StrategyIndicatorType
    {
        Unknown = -1,

        ADX,
        DMIPlus,
        DMIMinus,
        ATR,
        Bollinger,
        BollUp,
        BollDown,
        CCI,
        EMA,
        HH,
        LL,
        MACD,
        MACDAverage,
        MACDHistogram,
        SMA,
        PPO,
        PPOAverage,
        RSI,
        RSIAverage,
        SAR,
        Stochastic,
        StochasticAverage,
        TRIX,
        TRIXAverage,
        WMA
    }
}
