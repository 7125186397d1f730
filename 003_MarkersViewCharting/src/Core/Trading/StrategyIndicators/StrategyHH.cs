/*
 * Tracks the highest high over Period bars, with Period taken from the stored defaults. The series
 * is recomputed in full on a historical update and extended or corrected by one value on a live
 * update.
 */
using System.Linq;
using Markers.Compatibility.Charting;
using Markers.View.Charting.Indicators;
using Markers.View.Charting.UserControls;

namespace Markers.View.Charting.Core.Trading.StrategyIndicators
{
    public class StrategyHH : StrategyIndicator
    {
        public StrategyHH(OrderedStockDataCollection itemSource)
            : base(itemSource)
        {
            var settings = DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(c => c.Type == Base.IndicatorType.HighestHigh);
            if (settings != null)
            {
                Period = settings.Period;
            }
        }

        public override void Update(bool isHistoricalUpdate = true)
        {
            if (isHistoricalUpdate)
            {
                Values = HighestHigh.CalculateAll(ItemsSource, Period);
            }
            else
            {
                IndicatorData indicatorValue = HighestHigh.CalculateLast(ItemsSource, Period);
                // Nothing changes on null. If the new value shares the last entry's DateTime, it
                // overwrites that entry, and otherwise it becomes a new entry. Values must hold an
                // entry already.
                if (indicatorValue != null)
                {
                    if (indicatorValue.DateTime == this.Values[Values.Count - 1].DateTime)
                    {
                        this.Values[Values.Count - 1] = indicatorValue;
                    }
                    else
                    {
                        this.Values.Add(indicatorValue);
                    }
                }
            }
        }
    }
}
