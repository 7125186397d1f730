/*
 * Tracks the lowest low over Period bars, with Period taken from the stored LowestLow defaults. A
 * historical update rebuilds Values, and a live update merges just the newest value.
 */
using System.Linq;
using Markers.Base;
using Markers.View.Charting.Indicators;
using Markers.Compatibility.Charting;
using Markers.View.Charting.UserControls;

namespace Markers.View.Charting.Core.Trading.StrategyIndicators
{
    public class StrategyLL : StrategyIndicator
    {
        public StrategyLL(OrderedStockDataCollection itemSource)
            : base(itemSource)
        {
            var settings = DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(c => c.Type == IndicatorType.LowestLow);
            if (settings != null)
            {
                Period = settings.Period;
            }
        }

        public override void Update(bool isHistoricalUpdate = true)
        {
            if (isHistoricalUpdate)
            {
                Values = LowestLow.CalculateAll(ItemsSource, Period);
            }
            else
            {
                IndicatorData indicatorValue = LowestLow.CalculateLast(ItemsSource, Period);
                // A null result is ignored. A same-DateTime result replaces the final entry, which
                // keeps the series at one value per time, and a later result is appended. This
                // needs a non-empty Values from an earlier historical Update.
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
